/*
 * Combines a flat checkbox docked at the left with a transparent DotNetBar panel that fills the
 * rest of the control as its caption, so that clicking either the box or the caption toggles one
 * Checked state. Changes made on the box reach outside listeners through box_CheckedChanged. A
 * click on the caption flips the public Checked property, which writes through to the box. Checked
 * is persisted by the designer only when true, and the caption panel is never serialized.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


#region Stuff for visual designer

using SelneNia.Core.Drawing;
using SelneNia.UI.Screens.BaseForms;
using SelneNia.UI.Screens.MainScreen;
using SelneNiaCore;
using SelneNia.Core.Util.Fonts;
using Res = SelneNia.Core.Res;

#endregion


namespace SelneNia.UI.Controls
{
    [DefaultBindingProperty("Checked")]
    [DesignTimeVisible(true)]
    public partial class CheckBox_Button : SelneNiaOffice2007Control
    {
        #region Properties Visible In Form

        /// <summary>Returns/sets <see cref="Checked"/> value.</summary>
        public bool Checked 
        {
            // Reads straight from the inner checkbox; no separate field holds the state.
            get { return box.Checked; }
            set
            {
                box.Checked = value;
            }
        }

        /// <summary>Occurs when checkbox status has changed.</summary>
        public event System.EventHandler CheckedChanged;

        /// <summary>Occurs when Checked value changed.</summary>
        protected virtual void OnCheckedChanged(EventArgs e)
        {
            if (CheckedChanged != null)
            {
                CheckedChanged(this, e);
            }
        }

        /// <summary>Implements resetting of <see cref="Checked"/>.</summary>
        public void ResetChecked()
        {
            this.Checked = false;
        }

        //Following method conditions the persistence of the Checked property
        /// <summary>Implements conditional persisting of <see cref="Checked"/>.</summary>
        public bool ShouldSerializeChecked()
        {
            // The designer writes Checked into InitializeComponent only when it is true, which
            // matches ResetChecked restoring false as the default.
            return Checked;
        }
        #endregion

        #region Stuff for TextPanel

        /// <summary>Resets the <see cref="TextPanel"/>.</summary>
        public void ResetTextPanel()
        {
            this.textPanel = new DevComponents.DotNetBar.PanelEx();
        }

        /// <summary>Checks to see if <see cref="TextPanel"/> should be serialized.</summary>
        public bool ShouldSerializeTextPanel()
        {
            // The caption panel is built by InitializeComponent, so the designer never writes it
            // out as a property of this control.
            return false;
        }

        /// <summary>Gets/sets <see cref="TextPanel"/> object.</summary>
        public DevComponents.DotNetBar.PanelEx TextPanel
        {
            get { return this.textPanel; }
            set { this.textPanel = value; }
        }

        /// <summary>Gets/sets the textPanel.Text property.</summary>
        public string TextForButton
        {
            // Reads and writes the Text of whatever panel TextPanel currently holds.
            get { return TextPanel.Text; }
            set { TextPanel.Text = value; }
        }

        #endregion





        private void textPanel_Click(object sender, System.EventArgs e)
        {
            // Clicking the caption toggles the box through the public setter, so it takes the same
            // path as a change made in code.
            this.Checked = !this.Checked;
        }

        private void box_CheckedChanged(object sender, System.EventArgs e)
        {
            OnCheckedChanged(System.EventArgs.Empty);
        }

        #region INIT
        public CheckBox_Button()
        {
            InitializeComponent();

            #region Color and Layout

            // Runs after InitializeComponent because the caption panel must already exist; it
            // copies the panel's configured fore color onto the box.
            box.ForeColor = this.textPanel.Style.ForeColor.Color;
            #endregion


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



        #endregion




    }
}
