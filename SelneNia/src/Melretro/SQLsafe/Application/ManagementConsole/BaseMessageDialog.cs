/*
 * Shows a message with up to three buttons along the bottom and an icon on the left. Setting
 * Buttons or MessageBoxType stores the value and at once calls UpdateMessageBox, which decides
 * which buttons are visible, their captions and the icon. The Load handler calls it again, so the
 * constructor's defaults take effect. Each click handler maps the current Buttons value to the
 * DialogResult that matches the caption on that button and then closes the form, so a caller reads
 * DialogResult after the dialog ends.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.Text.RegularExpressions;

namespace Melretro.SQLsafe.Application.ManagementConsole
{
    /// <summary>
    /// Form for message dialog
    /// </summary>
    internal class BaseMessageDialog : BaseMessageForm
    {
        /// <summary>
        /// Not set in the constructor, so it starts as Information, the zero value, until
        /// MessageBoxType is assigned.
        /// </summary>
        private MessageBoxType type;
        /// <summary>
        /// The constructor writes OK here directly, skipping the setter, so the buttons are laid
        /// out only when Load runs or Buttons is assigned.
        /// </summary>
        private MessageBoxButtons buttons;

        private IContainer components;
        private Panel panel1;
        private PictureBox iconBox;
        private Panel dividerPanel;
        private Button button1;
        private Button button3;
        private Button button2;
        private Label label1;
        private Label messageLabel;

        /// <summary>
        /// Gets or set the buttons to display.
        /// </summary>
        /// <value>The buttons that will be displayed in the dialog.</value>
        public MessageBoxButtons Buttons
        {
            get { return buttons; }
            set
            {
                buttons = value;
                // Redraws at once, so changing Buttons on a visible dialog updates it; this relies
                // on the controls that the constructor creates.
                UpdateMessageBox();
            }
        }

        /// <summary>
        /// Gets or sets the title to display.
        /// </summary>
        /// <value>The full title of the dialog.</value>
        public string Title
        {
            // Window caption; the designer sets <Title> until a caller replaces it.
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="Melretro.SQLsafe.Application.ManagementConsole.MessageBoxType"/> which 
        /// determines which icon will be displayed on the form.
        /// </summary>
        /// <value>The <see cref="MessageBoxType"/>.</value>
        public MessageBoxType MessageBoxType
        {
            get { return type; }
            set
            {
                type = value;
                UpdateMessageBox();
            }
        }

        /// <summary>
        /// Shows an HTML message as text: line breaks and block ends start new lines, other tags are dropped.
        /// </summary>
        public string HtmlMessage
        {
            set
            {
                string text = Regex.Replace(value ?? string.Empty, @"\s*\n\s*", " ");
                text = Regex.Replace(text, @"<(br|/div|/p)[^>]*>", "\n", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, @"<title>.*?</title>|<[^>]*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                messageLabel.Text = WebUtility.HtmlDecode(text).Trim();
            }
        }

        public BaseMessageDialog()
        {
            // Must run before any use of Buttons or MessageBoxType, because their setters touch
            // the buttons and icon box created here.
            InitializeComponent();

            buttons = MessageBoxButtons.OK;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Events

        private void MessageDialog_Load(object sender, EventArgs e)
        {
            // Applies the current Buttons and type when the form loads, which covers the button
            // default the constructor set without the setter.
            UpdateMessageBox();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // button1 is the leftmost button, at x 155; UpdateMessageBox shows it only for
            // AbortRetryIgnore and YesNoCancel, where it reads Abort or Yes.
            switch (Buttons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    this.DialogResult = DialogResult.Abort;
                    break;
                case MessageBoxButtons.OK:
                    this.DialogResult = DialogResult.OK;
                    break;
                case MessageBoxButtons.OKCancel:
                    this.DialogResult = DialogResult.OK;
                    break;
                case MessageBoxButtons.RetryCancel:
                    this.DialogResult = DialogResult.Retry;
                    break;
                case MessageBoxButtons.YesNo:
                    this.DialogResult = DialogResult.Yes;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    this.DialogResult = DialogResult.Yes;
                    break;
                default:
                    this.DialogResult = DialogResult.OK;
                    break;
            }
            // DialogResult is set before closing, so the caller sees the choice once the dialog
            // returns.
            this.Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // The middle button, at x 235. For OKCancel, RetryCancel, YesNo and YesNoCancel, its
            // result matches the caption it was given: OK, Retry, Yes and No.
            switch (Buttons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    this.DialogResult = DialogResult.Retry;
                    break;
                case MessageBoxButtons.OK:
                    this.DialogResult = DialogResult.OK;
                    break;
                case MessageBoxButtons.OKCancel:
                    this.DialogResult = DialogResult.OK;
                    break;
                case MessageBoxButtons.RetryCancel:
                    this.DialogResult = DialogResult.Retry;
                    break;
                case MessageBoxButtons.YesNo:
                    this.DialogResult = DialogResult.Yes;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    this.DialogResult = DialogResult.No;
                    break;
                default:
                    this.DialogResult = DialogResult.Yes;
                    break;
            }
            this.Close();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            // The rightmost button, at x 315, is visible in each case where UpdateMessageBox sets
            // the buttons. It gives OK for OK; Cancel for OKCancel, RetryCancel and YesNoCancel;
            // and No for YesNo.
            switch (Buttons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    this.DialogResult = DialogResult.Ignore;
                    break;
                case MessageBoxButtons.OK:
                    this.DialogResult = DialogResult.OK;
                    break;
                case MessageBoxButtons.OKCancel:
                    this.DialogResult = DialogResult.Cancel;
                    break;
                case MessageBoxButtons.RetryCancel:
                    this.DialogResult = DialogResult.Cancel;
                    break;
                case MessageBoxButtons.YesNo:
                    this.DialogResult = DialogResult.No;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    this.DialogResult = DialogResult.Cancel;
                    break;
                default:
                    this.DialogResult = DialogResult.Cancel;
                    break;
            }
            this.Close();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fills the buttons from the right: one choice uses button3 only, two use button2 and
        /// button3, and three use all of them, with hidden buttons given empty captions. For
        /// example, YesNo shows Yes at x 235 and No at x 315, and a click on No sets
        /// DialogResult.No.
        /// </summary>
        private void UpdateMessageBox()
        {
            // Update the buttons
            switch (Buttons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    button1.Visible = true;
                    button2.Visible = true;
                    button3.Visible = true;
                    button1.Text = "Abort";
                    button2.Text = "Retry";
                    button3.Text = "Ignore";
                    break;
                case MessageBoxButtons.OK:
                    button1.Visible = false;
                    button2.Visible = false;
                    button3.Visible = true;
                    button1.Text = string.Empty;
                    button2.Text = string.Empty;
                    button3.Text = "OK";
                    break;
                case MessageBoxButtons.OKCancel:
                    button1.Visible = false;
                    button2.Visible = true;
                    button3.Visible = true;
                    button1.Text = string.Empty;
                    button2.Text = "OK";
                    button3.Text = "Cancel";
                    break;
                case MessageBoxButtons.RetryCancel:
                    button1.Visible = false;
                    button2.Visible = true;
                    button3.Visible = true;
                    button1.Text = string.Empty;
                    button2.Text = "Retry";
                    button3.Text = "Cancel";
                    break;
                case MessageBoxButtons.YesNo:
                    button1.Visible = false;
                    button2.Visible = true;
                    button3.Visible = true;
                    button1.Text = string.Empty;
                    button2.Text = "Yes";
                    button3.Text = "No";
                    break;
                case MessageBoxButtons.YesNoCancel:
                    // Shows button1 as well, giving Yes, No and Cancel from left to
                    // right.
                    button1.Visible = true;
                    button2.Visible = true;
                    button3.Visible = true;
                    button1.Text = "Yes";
                    button2.Text = "No";
                    button3.Text = "Cancel";
                    break;
                default:
                    button1.Visible = false;
                    button2.Visible = false;
                    button3.Visible = true;
                    button1.Text = string.Empty;
                    button2.Text = string.Empty;
                    button3.Text = "OK";
                    break;
            }

            // SelneNia Properties.Resources icons
            switch (type)
            {
                // Each of the four MessageBoxType values picks its own resource image; any other
                // value leaves the current image in place.
                case MessageBoxType.Information:
                    iconBox.Image = global::SelneNia.Properties.Resources._48_message_information;
                    break;
                case MessageBoxType.Warning:
                    iconBox.Image = global::SelneNia.Properties.Resources._48_message_warning;
                    break;
                case MessageBoxType.Error:
                    iconBox.Image = global::SelneNia.Properties.Resources._48_message_error;
                    break;
                case MessageBoxType.Question:
                    iconBox.Image = global::SelneNia.Properties.Resources._48_message_QandA;
                    break;
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Lays out a 400 by 300 fixed dialog. A 42-pixel panel docked at the bottom holds a
        /// 2-pixel 3D line at its top and the three 75 by 23 buttons anchored to the bottom right.
        /// A 1-pixel dark divider at x 68 separates the icon at (10, 10) from the message area. Tab
        /// order runs button2, button3, button1.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.label1 = new Label();
            this.button1 = new Button();
            this.button3 = new Button();
            this.button2 = new Button();
            this.iconBox = new PictureBox();
            this.dividerPanel = new Panel();
            this.messageLabel = new Label();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)(this.iconBox)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = SystemColors.Control;
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Controls.Add(this.button3);
            this.panel1.Controls.Add(this.button2);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 258);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(400, 42);
            this.panel1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.BorderStyle = BorderStyle.Fixed3D;
            this.label1.Dock = DockStyle.Top;
            this.label1.Location = new Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(400, 2);
            this.label1.TabIndex = 3;
            // 
            // button1
            // 
            this.button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button1.Location = new Point(155, 10);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "<btn1>";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // button3
            // 
            this.button3.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button3.Location = new Point(315, 10);
            this.button3.Name = "button3";
            this.button3.Size = new Size(75, 23);
            this.button3.TabIndex = 1;
            this.button3.Text = "<btn3>";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.button3_Click);
            // 
            // button2
            // 
            this.button2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button2.Location = new Point(235, 10);
            this.button2.Name = "button2";
            this.button2.Size = new Size(75, 23);
            this.button2.TabIndex = 0;
            this.button2.Text = "<btn2>";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // iconBox
            // 
            this.iconBox.BackColor = Color.Transparent;
            this.iconBox.Location = new Point(10, 10);
            this.iconBox.Name = "iconBox";
            this.iconBox.Size = new Size(48, 48);
            this.iconBox.TabIndex = 2;
            this.iconBox.TabStop = false;
            // 
            // dividerPanel
            // 
            this.dividerPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.dividerPanel.BackColor = SystemColors.ControlDark;
            this.dividerPanel.Location = new Point(68, 0);
            this.dividerPanel.Name = "dividerPanel";
            this.dividerPanel.Size = new Size(1, 258);
            this.dividerPanel.TabIndex = 3;
            // 
            // messageLabel
            // 
            this.messageLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.messageLabel.Location = new Point(78, 10);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new Size(312, 240);
            this.messageLabel.TabIndex = 4;
            // 
            // BaseMessageDialog
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.BackgroundImageLayout = ImageLayout.None;
            this.ClientSize = new Size(400, 300);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.dividerPanel);
            this.Controls.Add(this.iconBox);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimumSize = new Size(400, 300);
            this.Name = "BaseMessageDialog";
            this.Text = "<Title>";
            this.Load += new EventHandler(this.MessageDialog_Load);
            this.panel1.ResumeLayout(false);
            ((ISupportInitialize)(this.iconBox)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
