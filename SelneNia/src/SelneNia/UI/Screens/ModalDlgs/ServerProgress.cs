/*
 * Modal "please wait" window shown while a server object is removed or rediscovered on a worker
 * thread. The worker's completion handler calls Complete or Abort, which ends the modal wait with
 * OK or Abort.
 */
using System.Drawing;
using System.Windows.Forms;
using SelneNia.UI.Screens.BaseForms;

namespace SelneNia.UI.Screens.ModalDlgs
{
    public class ServerProgress : SelneNiaOffice2007Form
    {
        private readonly Label _text;
        private readonly ProgressBar _bar;

        public ServerProgress()
        {
            _text = new Label { Dock = DockStyle.Top, Height = 48, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(8, 0, 8, 0) };
            _bar = new ProgressBar { Dock = DockStyle.Top, Height = 18, Style = ProgressBarStyle.Marquee };
            Controls.Add(_bar);
            Controls.Add(_text);
            ClientSize = new Size(380, 76);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            Name = "ServerProgress";
        }

        public void DeleteText(string type, string name)
        {
            Text = "Remove " + type;
            _text.Text = string.Format("Removing {0} {1} and its history from the repository...", type.ToLower(), name);
        }

        public void AutoDiscoverText(string server)
        {
            Text = "Rediscover server objects";
            _text.Text = string.Format("Discovering the databases, tables and indexes of {0}...", server);
        }

        public void Complete()
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        public void Abort()
        {
            DialogResult = DialogResult.Abort;
            Close();
        }
    }
}
