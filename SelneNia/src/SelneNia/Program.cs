/*
 * The console's start: a splash while the stored repository is checked, the Connect dialog when no repository is
 * stored or the stored one fails the schema-version check, then the main window. Cancelling Connect ends the program.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SelneNia.Core;
using SelneNia.UI.Screens;
using SelneNia.UI.Screens.ModalDlgs;
using SelneNiaCore;

namespace SelneNia
{
    public static class Program
    {
        private static readonly BBS.TracerX.Logger logX = Log.X(Log.LogSources.ClientStartup);

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            bool connect;
            using (Form splash = ShowSplash())
            {
                connect = NeedsConnect(Cfg.GetS(Cfg.Key.RepositoryInstance));
                if (!connect)
                    CoreGlobals.Configuration = SelneNiaCore.DAL.GeneralDal.SelectConfiguration(CoreGlobals.RepositoryConnectionString);
            }

            if (connect)
            {
                using (Connect dlg = new Connect())
                {
                    if (dlg.ShowDialog() != DialogResult.OK)
                        return;
                }
            }

            Application.Run(new Shell());
        }

        /// <summary>
        /// True when the console must ask for the repository: none is stored, or the stored instance fails the
        /// check Connect makes (reachable, repository present, schema version of this console).
        /// </summary>
        public static bool NeedsConnect(string repositoryInstance)
        {
            if (string.IsNullOrEmpty(repositoryInstance) || repositoryInstance.Trim().Length == 0)
                return true;
            if (SelneNiaCore.Sql.Validation.CheckSchemaVersion(repositoryInstance))
                return false;
            logX.Warn(string.Format("Stored repository '{0}' failed its check: {1}", repositoryInstance, SelneNiaCore.Sql.Validation.LastError));
            return true;
        }

        private static Form ShowSplash()
        {
            Form splash = new Form();
            splash.FormBorderStyle = FormBorderStyle.None;
            splash.StartPosition = FormStartPosition.CenterScreen;
            splash.ShowInTaskbar = false;
            splash.ClientSize = new Size(420, 160);
            splash.BackColor = Color.White;
            splash.BackgroundImage = Gfx_Splash.bgSDlogo;
            splash.BackgroundImageLayout = ImageLayout.Center;
            Label caption = new Label();
            caption.Text = "SelneNia\r\nStarting the management console...";
            caption.Font = new Font("Microsoft Sans Serif", 12F);
            caption.TextAlign = ContentAlignment.MiddleCenter;
            caption.BackColor = Color.Transparent;
            caption.Dock = DockStyle.Fill;
            splash.Controls.Add(caption);
            splash.Show();
            splash.Refresh();
            return splash;
        }
    }
}
