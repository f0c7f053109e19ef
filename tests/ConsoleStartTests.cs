/*
 * Holds Ui, the helper the console tests use to drive WinForms screens on the test thread, and the
 * startup tests. The startup tests cover whether the connect dialog is needed, storing the
 * repository chosen in Connect, and the Shell's filter lists and its dispatch to the active MDI
 * child. Ui points the core globals at the instance named by an environment variable and reaches
 * private members by reflection. It also answers message boxes with a timer that polls the open
 * forms. Each test class calls Ui.UseRepository in its constructor so every test starts from the
 * same repository settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Melretro.SQLsafe.Application.ManagementConsole;
using SelneNia.Core;
using SelneNia.UI.Controls.ConnectionStringManager;
using SelneNia.UI.Screens;
using SelneNia.UI.Screens.BaseForms;
using SelneNia.UI.Screens.ModalDlgs;
using SelneNiaCore;
using Xunit;

namespace SelneNia.Tests
{
    /// <summary>Drives console forms on the test thread: the repository of tests/run, private handlers, modal answers.</summary>
    internal static class Ui
    {
        /// <summary>
        /// Falls back to (local) when SELNENIA_TEST_INSTANCE is unset, and the console tests
        /// connect to and expect this value.
        /// </summary>
        public static readonly string Instance = Environment.GetEnvironmentVariable("SELNENIA_TEST_INSTANCE") ?? "(local)";

        static Ui()
        {
            // Mono ends every form on an exception in a message handler (e.g. a paint queued for a wizard closed
            // without a message loop); the tests judge the outcome instead.
            Application.ThreadException += (sender, e) => Console.Error.WriteLine("UI thread: " + e.Exception.Message);
        }

        /// <summary>
        /// Cfg is touched first so its static constructor copies into CoreGlobals before the
        /// instance is set, not after. If the order were reversed, that copy could overwrite the
        /// test instance. The configuration is then loaded from that repository.
        /// </summary>
        public static void UseRepository()
        {
            Cfg.GetS(Cfg.Key.RepositoryInstance);   // Cfg's static constructor copies the stored instance into CoreGlobals
            CoreGlobals.RepositoryInstance = Instance;
            CoreGlobals.Configuration = SelneNiaCore.DAL.GeneralDal.SelectConfiguration(CoreGlobals.RepositoryConnectionString);
        }

        public static object Call(object target, string method, params object[] args)
        {
            // Finds a public or private instance method by name and invokes it. An unknown name
            // makes GetMethod return null and this line throw, and an overloaded name throws
            // AmbiguousMatchException.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        public static T Field<T>(object target, string name)
        {
            // Reads a non-public instance field through the target's runtime type, so private
            // fields declared on a base class are not found. A wrong T gives InvalidCastException.
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>Runs action; every message box it raises is answered with answer and its text returned.</summary>
        public static List<string> Answering(DialogResult answer, System.Action action, Func<bool> done = null)
        {
            // The WinForms Timer ticks on this thread every 100 ms. Boxes shown by modal calls
            // inside action are therefore handled by the modal loop's own message pump.
            List<string> messages = new List<string>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // The open forms are copied to a list first, because clicking a button closes a
                // form and changes Application.OpenForms during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    if (form is BaseMessageDialog || form.GetType().Name.Contains("MessageBox"))
                    {
                        messages.Add(Text(form));
                        // A button whose DialogResult matches is preferred; otherwise one whose
                        // caption without the & mnemonic equals the enum name, e.g. &Yes for
                        // DialogResult.Yes. With neither, the form's DialogResult is set directly.
                        Button button = form.Controls.OfType<Button>().FirstOrDefault(b => b.DialogResult == answer || b.Text.Replace("&", "") == answer.ToString());
                        if (button != null) button.PerformClick(); else form.DialogResult = answer;
                    }
            };
            timer.Start();
            try
            {
                action();
                // After action returns, done is polled with DoEvents for up to 30 seconds while
                // the timer keeps answering. Without done the wait is skipped, and reaching the
                // limit is not reported, so callers assert the outcome themselves.
                DateTime end = DateTime.Now.AddSeconds(30);
                while (done != null && !done() && DateTime.Now < end)
                    Application.DoEvents();
            }
            finally
            {
                // Disposing stops the timer, so boxes shown after Answering returns are no longer
                // answered.
                timer.Dispose();
            }
            return messages;
        }

        private static string Text(Control control)
        {
            // Joins the text of the control and all of its descendants, depth-first and separated
            // by spaces, so a message is found whatever label holds it.
            string text = control.Text;
            foreach (Control child in control.Controls)
                text += " " + Text(child);
            return text;
        }
    }

    [Collection("Console")]
    public class ConsoleStartTests
    {
        public ConsoleStartTests()
        {
            Ui.UseRepository();
        }

        [Fact]
        public void ProgramConnectsOnlyWhenNoGoodRepositoryIsStored()
        {
            // An empty stored instance needs the connect dialog, while the test instance does not.
            Assert.True(Program.NeedsConnect(""));
            Assert.False(Program.NeedsConnect(Ui.Instance));
        }

        [Fact]
        public void ConnectChecksTheRepositoryAndStoresIt()
        {
            using (Connect dlg = new Connect())
            {
                dlg.Show();
                // The server is set on the dialog's private connection control, then the private
                // accept handler is invoked, waiting until the dialog's result becomes OK.
                ConnectionStringServerAndCredentials servers = Ui.Field<ConnectionStringServerAndCredentials>(dlg, "connStringMgr");
                servers.ServerName = Ui.Instance;
                Ui.Answering(DialogResult.OK, delegate { Ui.Call(dlg, "accept_Click", dlg, EventArgs.Empty); }, () => dlg.DialogResult == DialogResult.OK);
                Assert.Equal(DialogResult.OK, dlg.DialogResult);
                Assert.Equal(Ui.Instance, Cfg.GetS(Cfg.Key.RepositoryInstance));
                Assert.Equal(Ui.Instance, CoreGlobals.RepositoryInstance);
            }
        }

        /// <summary>
        /// A minimal MDI child that records each IClearAll and IExport call in Done, so the Shell's
        /// dispatch can be checked in order.
        /// </summary>
        private class ClearableChild : SelneNiaOffice2007MdiForm, IClearAll, IExport
        {
            public string Done = "";
            public void ClearAll() { Done += "clear;"; }
            public void Export(ExportFormat format) { Done += format + ";"; }
        }

        [Fact]
        public void ShellLoadsFiltersAndDispatchesToTheActiveChild()
        {
            using (Shell shell = new Shell())
            {
                Ui.Answering(DialogResult.OK, delegate { shell.Show(); Application.DoEvents(); });
                Assert.StartsWith("SelneNia - " + Ui.Instance, shell.Text);
                ComboBox results = Ui.Field<DevComponents.DotNetBar.ComboBoxItem>(shell, "cbResult").ComboBoxEx;
                ComboBox actions = Ui.Field<DevComponents.DotNetBar.ComboBoxItem>(shell, "cbAction").ComboBoxEx;
                Assert.Equal(new object[] { "All", "Success", "Failure" }, results.Items.Cast<object>().ToArray());
                // Seven action entries, with index 0 selected at start.
                Assert.Equal(7, actions.Items.Count);
                Assert.Equal(0, actions.SelectedIndex);

                ClearableChild child = new ClearableChild { MdiParent = shell };
                child.Show();
                child.Activate();
                Application.DoEvents();
                Assert.Same(child, shell.ActiveMdiChild);
                Assert.False(shell.IsFragExplorerActiveView());
                Ui.Call(shell, "btnClearAll_Click", shell, EventArgs.Empty);
                Ui.Call(shell, "btnClearSome_Click", shell, EventArgs.Empty);   // not supported by the child: nothing
                Ui.Call(shell, "ExportActive", ExportFormat.Xml);
                // Clear all and the XML export reach the child in that order, and the clear-some
                // call adds nothing.
                Assert.Equal("clear;Xml;", child.Done);
                shell.Close();
            }
        }
    }
}
