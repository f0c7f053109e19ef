// Stand-in for the DevComponents DotNetBar controls ButtonX, Controls.TextBoxX and Controls.ComboBoxEx
// (with watermark text) and for SuperTooltip / SuperTooltipInfo (shown through a ToolTip).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>A push button.</summary>
    public class ButtonX : Button
    {
        public bool AntiAlias { get; set; }
    }

    /// <summary>The text of a rich tooltip: header, body and footer lines with optional images.</summary>
    public class SuperTooltipInfo
    {
        public SuperTooltipInfo(string headerText, string footerText, string bodyText, Image bodyImage, Image footerImage, eTooltipColor color)
            : this(headerText, footerText, bodyText, bodyImage, footerImage, color, true, true, Size.Empty) { }

        public SuperTooltipInfo(string headerText, string footerText, string bodyText, Image bodyImage, Image footerImage, eTooltipColor color,
            bool headerVisible, bool footerVisible, Size customSize)
        {
            HeaderText = headerText; FooterText = footerText; BodyText = bodyText;
            BodyImage = bodyImage; FooterImage = footerImage; Color = color;
            HeaderVisible = headerVisible; FooterVisible = footerVisible; CustomSize = customSize;
        }

        public string HeaderText { get; set; }
        public string FooterText { get; set; }
        public string BodyText { get; set; }
        public Image BodyImage { get; set; }
        public Image FooterImage { get; set; }
        public eTooltipColor Color { get; set; }
        public bool HeaderVisible { get; set; }
        public bool FooterVisible { get; set; }
        public Size CustomSize { get; set; }

        /// <summary>
        /// The tooltip becomes plain text, with header, body and footer on separate lines.
        /// BodyImage, FooterImage, Color and CustomSize go unused, whereas DotNetBar's SuperTooltip
        /// draws them in its own window.
        /// </summary>
        internal string ToText()
        {
            var parts = new List<string>();
            if (HeaderVisible && !string.IsNullOrEmpty(HeaderText)) parts.Add(Markup.Strip(HeaderText));
            if (!string.IsNullOrEmpty(BodyText)) parts.Add(Markup.Strip(BodyText));
            if (FooterVisible && !string.IsNullOrEmpty(FooterText)) parts.Add(Markup.Strip(FooterText));
            return string.Join("\n", parts.ToArray());
        }
    }

    /// <summary>Gives controls and items tooltips; controls get a ToolTip, items their ToolStrip tooltip text.</summary>
    public class SuperTooltip : Component
    {
        private readonly ToolTip _tip = new ToolTip();
        private Control _shown;

        /// <summary>
        /// PositionBelowControl is only stored, so the ToolTip appears at its usual place.
        /// DotNetBar puts the tip below the control when this is true.
        /// </summary>
        public bool PositionBelowControl { get; set; }
        public string LicenseKey { get; set; }

        /// <summary>Sets (or with null removes) the tooltip of a Control or a BaseItem.</summary>
        public void SetSuperTooltip(object component, SuperTooltipInfo info)
        {
            string text = info == null ? null : info.ToText();
            var item = component as BaseItem;
            if (item != null) { item.SetTooltip(text); return; }
            var control = component as Control;
            if (control == null) return;
            if (_tip.GetToolTip(control) != (text ?? "")) _tip.SetToolTip(control, text);
            _shown = control;
        }

        /// <summary>
        /// This hides the tip of the control last passed to SetSuperTooltip, which need not be the
        /// one showing. DotNetBar's HideTooltip closes whatever tooltip is shown.
        /// </summary>
        public void HideTooltip()
        {
            if (_shown != null && !_shown.IsDisposed) _tip.Hide(_shown);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _tip.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace DevComponents.DotNetBar.Controls
{
    /// <summary>The border settings of a TextBoxX.</summary>
    public class TextBoxBorder
    {
        public string Class { get; set; }
    }

    /// <summary>Grey text shown over an empty, unfocused text control: a label placed above it in its parent.</summary>
    internal sealed class Watermark : Label
    {
        private readonly Control _owner;

        /// <summary>
        /// The watermark is an extra Label added to the owner's parent, so it appears in that
        /// parent's Controls. DotNetBar's TextBoxX draws its watermark inside its own area.
        /// </summary>
        public Watermark(Control owner)
        {
            _owner = owner;
            AutoSize = false;
            ForeColor = SystemColors.GrayText;
            BackColor = SystemColors.Window;
            TextAlign = ContentAlignment.MiddleLeft;
            Cursor = Cursors.IBeam;
            Visible = false;
            Click += delegate { _owner.Focus(); };
            owner.ParentChanged += delegate
            {
                if (Parent != null) Parent.Controls.Remove(this);
                if (_owner.Parent != null) _owner.Parent.Controls.Add(this);
                UpdateState();
            };
            EventHandler update = delegate { UpdateState(); };
            owner.TextChanged += update;
            owner.GotFocus += update;
            owner.LostFocus += update;
            owner.LocationChanged += update;
            owner.SizeChanged += update;
            owner.VisibleChanged += update;
        }

        public void UpdateState()
        {
            bool show = !string.IsNullOrEmpty(Text) && _owner.Parent != null && Parent == _owner.Parent
                && _owner.Visible && _owner.Text.Length == 0 && !_owner.Focused;
            if (show)
            {
                var comboBox = _owner as ComboBox;
                int button = comboBox != null ? SystemInformation.VerticalScrollBarWidth + 2 : 0;
                Rectangle r = _owner.Bounds;
                SetBounds(r.X + 3, r.Y + 3, Math.Max(0, r.Width - 6 - button), Math.Max(0, r.Height - 6));
                BackColor = _owner.Enabled ? SystemColors.Window : SystemColors.Control;
                BringToFront();
            }
            Visible = show;
        }
    }

    /// <summary>A text box with watermark text.</summary>
    public class TextBoxX : TextBox
    {
        private readonly Watermark _watermark;

        public TextBoxX()
        {
            Border = new TextBoxBorder();
            _watermark = new Watermark(this);
        }

        public TextBoxBorder Border { get; private set; }

        public string WatermarkText
        {
            get { return _watermark.Text; }
            set { _watermark.Text = value; _watermark.UpdateState(); }
        }

        public Font WatermarkFont
        {
            get { return _watermark.Font; }
            set { _watermark.Font = value; }
        }
    }

    /// <summary>A combo box with watermark text; in owner-draw mode it draws its items itself.</summary>
    public class ComboBoxEx : ComboBox
    {
        private readonly Watermark _watermark;

        public ComboBoxEx()
        {
            _watermark = new Watermark(this);
            SelectedIndexChanged += delegate { _watermark.UpdateState(); };
        }

        public string WatermarkText
        {
            get { return _watermark.Text; }
            set { _watermark.Text = value; _watermark.UpdateState(); }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            string text = e.Index >= 0 && e.Index < Items.Count ? GetItemText(Items[e.Index]) : (e.Index < 0 ? Text : "");
            TextRenderer.DrawText(e.Graphics, text, e.Font ?? Font, e.Bounds,
                (e.State & DrawItemState.Selected) != 0 ? SystemColors.HighlightText : ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }
}
