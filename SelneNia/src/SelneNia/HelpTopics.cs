/*
 * Opens a help page of the console: plain HTML files shipped in the help folder beside the program, shown by the
 * desktop's handler for .htm files. A missing page or a desktop without a handler is logged, nothing more.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SelneNia
{
    public static class HelpTopics
    {
        private static readonly BBS.TracerX.Logger logX = BBS.TracerX.Logger.GetLogger("SelneNia.HelpTopics");

        public static void ShowHelpTopic(string topicFile)
        {
            string path = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help"), topicFile);
            try
            {
                Process.Start(path);
            }
            catch (Exception ex)
            {
                logX.Error(string.Format("Help topic '{0}' could not be opened: {1}", path, ex.Message));
            }
        }
    }
}
