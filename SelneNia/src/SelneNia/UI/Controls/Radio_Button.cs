/*
 * Combines a radio button and a clickable text panel into one option control, and keeps only one
 * Radio_Button selected among the controls on the same parent. Selection can come from the Checked
 * property, the inner button's own toggle, or a click on the text. Each of these ends in
 * button_CheckedChanged, which unchecks the siblings, and in OnCheckedChanged, which raises
 * CheckedChanged.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using SelneNia.UI.Screens.BaseForms;
using System.Drawing;
using DevComponents.DotNetBar;
using SelneNia.Core;


namespace SelneNia.UI.Controls
{
    /// <summary>
    /// Makes Checked the property that simple data binding targets by default.
    /// </summary>
    [DefaultBindingProperty("Checked")]
    [DesignTimeVisible(true)]
    public class Radio_Button : SelneNiaOffice2007Control
    {
        private IContainer components;
        public PanelEx textPanel;
        private RadioButton button;

        public Radio_Button()
            : base() 
        {
            // Must run first, because it creates button and textPanel, which are null until then.
            InitializeComponent();

            // Set forecolor of button same as the panel for display.
            button.ForeColor = textPanel.Style.ForeColor.Color;
        }

        #region Properties...

        /// <summary>
        /// ResetChecked and ShouldSerializeChecked follow the designer pattern: Checked is written
        /// to form code only when it is true, and resetting it clears the selection.
        /// </summary>
        public void ResetChecked()
        {
            Checked = false;
        }
        public bool ShouldSerializeChecked()
        {
            return Checked;
        }
        /// <summary>
        /// Checked of the button
        /// </summary>
        public bool Checked
        {
            get
            {
                return button.Checked;
            }
            set
            {
                // When the value changes, the inner RadioButton raises its CheckedChanged, so
                // button_CheckedChanged runs before the next line. Setting Checked from false to
                // true therefore raises CheckedChanged twice: once from that handler and once
                // here.
                button.Checked = value;
                // Fire the handler with someone else.
                OnCheckedChanged(EventArgs.Empty);
            }
        }

        protected virtual void OnCheckedChanged(EventArgs e) 
        {
            if (CheckedChanged != null) 
            {
                CheckedChanged(this, e);
            }
        }

        /// <summary>
        /// Raised when the checked state changes
        /// </summary>
        public event EventHandler CheckedChanged;

        public void ResetTextPanel()
        {
            textPanel = new PanelEx();
        }
        /// <summary>
        /// Returning false stops the designer from writing the panel (and the button below) into
        /// form code, so both always come from InitializeComponent.
        /// </summary>
        public bool ShouldSerializeTextPanel()
        {
            return false;
        }
        /// <summary>
        /// TextPanel which displays the help-text
        /// </summary>
        public PanelEx TextPanel
        {
            get
            {
                return textPanel;
            }
            set
            {
                textPanel = value;
            }
        }

        public void ResetButton()
        {
            button = new RadioButton();
        }
        public bool ShouldSerializeButton()
        {
            return false;
        }
        /// <summary>
        /// RadioButton
        /// </summary>
        public RadioButton Button
        {
            get
            {
                return button;
            }
            set
            {
                button = value;
            }
        }

        #endregion

        /// <summary>
        /// Each inner RadioButton is the only radio button in its own container, so WinForms'
        /// automatic grouping never reaches the sibling controls, and this handler does the
        /// grouping instead.
        /// </summary>
        private void button_CheckedChanged(object sender, EventArgs e)
        {
            if (Parent == null) 
            {
                return;
            }

            // If not checked then no need for further action
            if (!Checked) 
            {
                return;
            }

            // Go through each other control and uncheck all 
            // other Radio buttons.
            foreach (Control c in Parent.Controls) 
            {

                // Setting a sibling's Checked to false re-enters that sibling's handler, which
                // returns at the !Checked test, so the uncheck never spreads further.
                if ((c is Radio_Button) && c != this) 
                {
                    ((Radio_Button)c).Checked = false;
                }
            }

            // Fire the handler with someone else.
            OnCheckedChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Set/Get the Text for Panel Control
        /// </summary>
        public string  TextForButton
        {
            get
            {
                return textPanel.Text;
            }
            set
            {
                textPanel.Text = value;
            }
        }

        /// <summary>
        /// Clicking the text only ever selects this option; it never clears one that is already
        /// selected.
        /// </summary>
        private void textPanel_Click(object sender, EventArgs e)
        {
            if (!Checked) 
            {
                Checked = true;
            }
        }

    
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            GC.SuppressFinalize(this);
        }

        #region used to compile form in new windows forms vs.net 05

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textPanel = new DevComponents.DotNetBar.PanelEx();
            this.button = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // textPanel
            // 
            this.textPanel.AutoSize = true;
            // 
            // 
            // 
            this.textPanel.CanvasColor = System.Drawing.Color.Transparent;
            this.textPanel.ColorScheme.ItemDesignTimeBorder = System.Drawing.Color.Black;
            this.textPanel.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.textPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textPanel.Location = new System.Drawing.Point(18, 0);
            this.textPanel.Name = "textPanel";
            this.textPanel.Size = new System.Drawing.Size(360, 21);
            this.textPanel.Style.BackColor1.Alpha = ((byte)(0));
            this.textPanel.Style.BackColor1.Color = System.Drawing.Color.Transparent;
            this.textPanel.Style.BackColor2.Alpha = ((byte)(0));
            this.textPanel.Style.BackColor2.Color = System.Drawing.Color.Transparent;
            this.textPanel.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.textPanel.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.textPanel.Style.GradientAngle = 90;
            this.textPanel.Style.LineAlignment = System.Drawing.StringAlignment.Near;
            this.textPanel.Style.MarginTop = 1;
            this.textPanel.TabIndex = 1;
            this.textPanel.Click += new System.EventHandler(this.textPanel_Click);
            // 
            // button
            // 
            this.button.AutoSize = true;
            this.button.BackColor = System.Drawing.Color.Transparent;
            this.button.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.button.Dock = System.Windows.Forms.DockStyle.Left;
            this.button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.button.Location = new System.Drawing.Point(0, 0);
            this.button.Name = "button";
            this.button.Padding = new System.Windows.Forms.Padding(0, 2, 5, 0);
            this.button.Size = new System.Drawing.Size(18, 21);
            this.button.TabIndex = 0;
            this.button.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.button.UseVisualStyleBackColor = false;
            this.button.CheckedChanged += new System.EventHandler(this.button_CheckedChanged);
            // 
            // Radio_Button
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.textPanel);
            this.Controls.Add(this.button);
            this.Font = SelneNia.Core.Res.CacheMSSerif;
            this.Name = "Radio_Button";
            this.Size = new System.Drawing.Size(378, 21);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
