/*
 * A search text box that shows a grey prompt while it is empty and not focused; FocusSelect selects the whole text
 * when the box gets the focus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelneNia.UI.Controls
{
    public class WatermarkSearch : TextBox
    {
        private readonly Label prompt = new Label();
        private bool focusSelect;

        public WatermarkSearch()
        {
            prompt.AutoSize = true;
            prompt.Location = new Point(1, 1);
            prompt.Click += delegate { Focus(); };
            Controls.Add(prompt);
        }

        public bool FocusSelect { get { return focusSelect; } set { focusSelect = value; } }
        public string PromptText { get { return prompt.Text; } set { prompt.Text = value; } }
        public Font PromptFont { get { return prompt.Font; } set { prompt.Font = value; } }
        public Color PromptForeColor { get { return prompt.ForeColor; } set { prompt.ForeColor = value; } }

        private void ShowPrompt() { prompt.Visible = !Focused && TextLength == 0; }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            prompt.Visible = false;
            if (focusSelect) SelectAll();
        }

        protected override void OnLeave(EventArgs e) { base.OnLeave(e); ShowPrompt(); }
        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); ShowPrompt(); }
    }
}
