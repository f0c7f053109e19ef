/*
 * Keeps the ordered list of wizard pages and ties each added page to the owning Wizard by making
 * the Wizard its parent. Every insert, including those made through Add and Insert, selects the
 * new page through owner.SelectedIndex. Removing the selected page moves the selection to the page
 * that slid into its place, or to the last page.
 */
using System;
using System.Collections;
using System.Security.Permissions;
using System.Windows.Forms;

namespace SelneNia.UI.Wizards.Base
{
    public class WizardPagesCollection : CollectionBase
    {
        private readonly Wizard owner;

        internal WizardPagesCollection(Wizard owner)
        {
            this.owner = owner;
            if (List.Count > 0) List.Clear();
        }

        public WizardPage this[int index]
        {
            get { return (WizardPage) List[index]; }
            set { List[index] = value; value.Parent = owner; }
        }

        public int Add(WizardPage value)
        {
            // List.Add runs OnInsertComplete before returning, so the new page is already selected
            // when its Parent is set.
            int num = List.Add(value);
            value.Parent = owner;
            return num;
        }

        public void AddRange(WizardPage[] pages)
        {
            foreach (WizardPage page in pages)
                Add(page);
        }

        public int IndexOf(WizardPage value)
        {
            return List.IndexOf(value);
        }

        public void Insert(int index, WizardPage value)
        {
            List.Insert(index, value);
            value.Parent = owner;
        }

        public void Remove(WizardPage value)
        {
            List.Remove(value);
        }

        public bool Contains(WizardPage value)
        {
            return List.Contains(value);
        }

        #region Collection events

        protected override void OnInsertComplete(int index, object value)
        {
            base.OnInsertComplete(index, value);
            owner.SelectedIndex = index;
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            base.OnRemoveComplete(index, value);

            if (owner.SelectedIndex != index) return;

            // With three pages and index 2 selected, removing index 2 leaves a count of 2, so page
            // 1 is selected. Emptying the list selects -1.
            if (index < InnerList.Count)
                owner.SelectedIndex = index;
            else
                owner.SelectedIndex = InnerList.Count - 1;
        }

        #endregion
    }
}
