/*
 * Filters of a policy: the page count range of the indexes it handles, how many of the qualified
 * indexes are optimized in one run, and the order they are taken in.
 */
using Melretro.SQLsafe.Application.ManagementConsole;
using SelneNiaCore;
using SelneNiaCore.DAL;

namespace SelneNia.UI.Controls.PolicyWizard
{
    /// <summary>
    /// Every control writes into the shared policy as soon as it changes; the two rules that span
    /// controls are checked only when the page is validated.
    /// </summary>
    internal class PolicyWizardFiltersPage : PolicyWizardPage
    {
        public PolicyWizardFiltersPage(Policy policy, bool isOpenedForEdit)
            : base(policy, "Filters", isOpenedForEdit ? "Modify which indexes qualify." : "Select which indexes qualify.")
        {
            // The check box only switches the bound on or off; the number beside it keeps its
            // value either way.
            AddCheck(this, "Page count at least:", 10, 10, 200, policy.IsMinPageCount, delegate(bool v) { _policy.IsMinPageCount = v; });
            // AddNumber clamps the start value to 0..int.MaxValue, so a stored long above
            // int.MaxValue is shown as int.MaxValue. It is written back only if the box changes.
            // Width 100 overrides the helper's 70.
            AddNumber(this, 220, 10, policy.MinPageCount, int.MaxValue, delegate(decimal v) { _policy.MinPageCount = (long)v; }).Width = 100;
            AddCheck(this, "Page count at most:", 10, 40, 200, policy.IsMaxPageCount, delegate(bool v) { _policy.IsMaxPageCount = v; });
            AddNumber(this, 220, 40, policy.MaxPageCount, int.MaxValue, delegate(decimal v) { _policy.MaxPageCount = (long)v; }).Width = 100;

            // The radios share this group box, so checking one unchecks the others. Only the radio
            // being checked writes OptimizeScope.
            var scope = AddGroup(this, "Optimize", 10, 75, 400, 100);
            AddRadio(scope, "All qualified indexes", 10, 20, 250, policy.OptimizeScope == OptimizeScope.All, delegate { _policy.OptimizeScope = OptimizeScope.All; });
            AddRadio(scope, "Top number of indexes:", 10, 45, 200, policy.OptimizeScope == OptimizeScope.TopX, delegate { _policy.OptimizeScope = OptimizeScope.TopX; });
            AddNumber(scope, 220, 45, policy.OptimizeTopX, int.MaxValue, delegate(decimal v) { _policy.OptimizeTopX = (int)v; });
            AddRadio(scope, "Top percent of indexes:", 10, 70, 200, policy.OptimizeScope == OptimizeScope.TopPercent, delegate { _policy.OptimizeScope = OptimizeScope.TopPercent; });
            AddNumber(scope, 220, 70, policy.OptimizeTopPercent, 100, delegate(decimal v) { _policy.OptimizeTopPercent = (int)v; });

            AddLabel(this, "Order by:", 10, 190, 80);
            // The item order must match the IndexPriorityType values 0, 1 and 2, since the
            // selected index is cast straight to the enum.
            AddCombo(this, 100, 190, 250, new object[] { "Fragmentation (descending)", "Scan density (ascending)", "Page count (descending)" },
                (int)policy.IndexPriorityType, delegate(int i) { _policy.IndexPriorityType = (IndexPriorityType)i; });

            PageValidating += delegate(object sender, PageValidatingEventArgs e)
            {
                // This applies only when both bounds are on. For example, min 500 and max 100 give
                // the message, but with max off they do not.
                if (_policy.IsMinPageCount && _policy.IsMaxPageCount && _policy.MinPageCount > _policy.MaxPageCount)
                    e.CriticalMessages.Add(new ValidationMessage("The minimum page count must not exceed the maximum."));
                // The boxes' Minimum is 0, so 0 is the only bad value left. It counts only for the
                // scope that is selected.
                if ((_policy.OptimizeScope == OptimizeScope.TopX && _policy.OptimizeTopX <= 0) || (_policy.OptimizeScope == OptimizeScope.TopPercent && _policy.OptimizeTopPercent <= 0))
                    e.CriticalMessages.Add(new ValidationMessage("The number of indexes to optimize must be greater than 0."));
            };
        }
    }
}
