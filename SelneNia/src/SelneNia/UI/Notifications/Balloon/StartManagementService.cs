/*
 * Balloon offering to start the management service: a bold link label above body text loaded from
 * the form's resources. It stores the constructor's initiator object and exposes a public
 * LinkClicked flag.
 */
namespace SelneNia.UI.Notifications.Balloon
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Core;
    using DevComponents.DotNetBar;

    public class StartManagementService : SelneNiaOffice2007Notify
    {
        public bool LinkClicked = false;

        public LinkLabel linkStartService;
        public Label BodyText;

        private readonly object initiator;

        private readonly Container components;

        #region Ctor

        /// <summary>
        /// InitializeComponent runs first, so the controls exist before the initiator is stored.
        /// </summary>
        public StartManagementService(object initiator)
        {
            InitializeComponent();
            this.initiator = initiator;
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);

            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private
        /// <summary>
        /// The body text comes from the resource string "BodyText.Text". The balloon sizes itself,
        /// is drawn at 85% opacity, and places its tip at the bottom with offset 346 of the
        /// 370-pixel-wide client area.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(StartManagementService));
            linkStartService = new System.Windows.Forms.LinkLabel();
            BodyText = new System.Windows.Forms.Label();
            SuspendLayout();
            linkStartService.BackColor = System.Drawing.Color.Transparent;
            linkStartService.CausesValidation = false;
            linkStartService.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            linkStartService.Location = new System.Drawing.Point(37, 4);
            linkStartService.Name = "linkStartService";
            linkStartService.Size = new System.Drawing.Size(179, 15);
            linkStartService.TabIndex = 1;
            linkStartService.TabStop = true;
            linkStartService.Text = "Start Management Service";
            linkStartService.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            BodyText.BackColor = System.Drawing.Color.Transparent;
            BodyText.CausesValidation = false;
            BodyText.ForeColor = System.Drawing.Color.DarkSlateBlue;
            BodyText.Location = new System.Drawing.Point(37, 22);
            BodyText.Name = "BodyText";
            BodyText.Size = new System.Drawing.Size(317, 90);
            BodyText.TabIndex = 2;
            BodyText.Text = resources.GetString("BodyText.Text");
            AntiAlias = true;
            AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            AutoSize = true;
            BackColor = System.Drawing.Color.WhiteSmoke;
            BackColor2 = System.Drawing.Color.White;
            BackColorGradientAngle = 255;
            BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            BackgroundImagePosition = DevComponents.DotNetBar.eBackgroundImagePosition.TopRight;
            CaptionImage = SelneNia.Gfx_Shell._24_streak;
            CausesValidation = false;
            ClientSize = new System.Drawing.Size(370, 137);
            Controls.Add(BodyText);
            Controls.Add(linkStartService);
            ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(114)))), ((int)(((byte)(196)))));
            Name = "StartManagementService";
            Opacity = 0.85D;
            TipOffset = 346;
            TipPosition = DevComponents.DotNetBar.eTipPosition.Bottom;
            ResumeLayout(false);

        }
        #endregion
    }
}
