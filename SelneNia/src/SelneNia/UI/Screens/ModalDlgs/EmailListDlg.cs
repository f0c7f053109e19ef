/*
 * Lets the user pick recipients from the addresses stored in the repository and those of the
 * directory (ActiveDirectoryHelper, which loads them in the background and adds them when ready).
 * EmailAddresses joins the checked addresses with ';'.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;
using SelneNia.ActiveDirectory;
using SelneNia.UI.Screens.BaseForms;
using SelneNiaCore;

namespace SelneNia.UI.Screens.ModalDlgs
{
    /// <summary>
    /// Lists stored repository addresses first, then directory addresses not yet in the list; the
    /// user checks recipients and EmailAddresses reads the checks back.
    /// </summary>
    public class EmailListDlg : SelneNiaOffice2007Form
    {
        /// <summary>
        /// CheckOnClick makes one click toggle a check mark, instead of the first click only
        /// selecting the row.
        /// </summary>
        private readonly CheckedListBox listAddresses = new CheckedListBox { CheckOnClick = true };
        /// <summary>
        /// Holds the repository addresses, and is passed to the directory helper on each merge.
        /// </summary>
        private readonly List<string> _stored = new List<string>();

        public EmailListDlg()
        {
            Text = "Select E-mail Addresses";
            ClientSize = new System.Drawing.Size(360, 340);
            listAddresses.SetBounds(10, 10, 340, 285);
            listAddresses.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 190, Top = 305, Width = 75 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 275, Top = 305, Width = 75 };
            ok.Anchor = cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Controls.AddRange(new Control[] { listAddresses, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;

            // A failed repository read is logged, not thrown, so the dialog still opens and the
            // list can still fill from the directory.
            try
            {
                using (SqlConnection conn = Sql.Conn.New())
                    _stored.AddRange(EmailHelper.GetEmailAddressList(conn));
            }
            catch (Exception ex)
            {
                ExceptionLogger.Log("EmailListDlg", ex);
            }
            foreach (string address in _stored)
                listAddresses.Items.Add(address);
            // Subscribing before the direct call below means a directory load that finishes
            // afterwards still merges its addresses. The FormClosed handler removes the
            // subscription so the static event stops calling this closed dialog.
            ActiveDirectoryHelper.LoadEmailList_Complete += AddDirectoryAddresses;
            FormClosed += delegate { ActiveDirectoryHelper.LoadEmailList_Complete -= AddDirectoryAddresses; };
            AddDirectoryAddresses();
        }

        public string EmailAddresses
        {
            get
            {
                List<string> checkedAddresses = new List<string>();
                foreach (object item in listAddresses.CheckedItems)
                    checkedAddresses.Add(item.ToString());
                // Two checked rows "a@x" and "b@y" give "a@x;b@y"; no checked rows give an empty
                // string.
                return string.Join(";", checkedAddresses.ToArray());
            }
        }

        private void AddDirectoryAddresses()
        {
            // The Contains test is an exact string match, so repeated completion events, or
            // directory entries equal to stored ones, never add a row twice.
            foreach (string address in ActiveDirectoryHelper.GetEmailList(_stored))
                if (!listAddresses.Items.Contains(address))
                    listAddresses.Items.Add(address);
        }
    }
}
