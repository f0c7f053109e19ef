/*
 * Base for the program's ribbon windows: it sets font scaling, a default size and the font taken
 * from Res.CacheMSSerif, then turns on the opaque style together with the program-wide default
 * window styles, so derived forms inherit this look through the base constructor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using SelneNia.Core;


namespace SelneNia.UI.Screens.BaseForms
{
	/// <summary>
	/// Summary description for SelneNiaOffice2007RibbonForm.
	/// </summary>
	public class SelneNiaOffice2007RibbonForm : Office2007RibbonForm
	{
		private System.ComponentModel.Container components = null;

		#region CONSTRUCTOR
		public SelneNiaOffice2007RibbonForm()
		{
			InitializeComponent();
			// With Opaque set, the form does not paint its own background, and UpdateStyles is
			// needed so the new styles apply to the window that already exists.
			SetStyle(ControlStyles.Opaque | Core.Util.Windowing.DefaultFormStyle, true);
			UpdateStyles();
		}
		#endregion


		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
			GC.SuppressFinalize(this);
		}
		#endregion


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();
			// 
			// SelneNiaBaseForm
			// 
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(350, 314);
			Font = Res.CacheMSSerif;
			Name = "SelneNiaBaseForm";
			Text = "SelneNiaBaseForm";
			ResumeLayout(false);

		}
		#endregion
	}
}
