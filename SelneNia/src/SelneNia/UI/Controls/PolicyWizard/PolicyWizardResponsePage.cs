/*
 * Response of a policy: a to-do item or an automated reorganize/rebuild (online, sorted in
 * tempdb), what to do with partitions and where an online rebuild is not possible, and when and
 * how statistics are updated.
 */
using SelneNiaCore;
using SelneNiaCore.DAL;

namespace SelneNia.UI.Controls.PolicyWizard
{
    /// <summary>
    /// Each control writes its setting into the policy as soon as the user changes it, so the page
    /// needs no save step of its own.
    /// </summary>
    internal class PolicyWizardResponsePage : PolicyWizardPage
    {
        public PolicyWizardResponsePage(Policy policy, bool isOpenedForEdit)
            : base(policy, "Response", isOpenedForEdit ? "Modify how this Policy responds." : "Define how this Policy responds.")
        {
            var response = AddGroup(this, "When an index qualifies", 10, 5, 330, 75);
            // The two radios form one choice over IsToDo: a policy with IsToDo true opens with
            // "Add a To Do item" selected and otherwise with the automated response.
            AddRadio(response, "Add a To Do item", 10, 20, 300, policy.IsToDo, delegate { _policy.IsToDo = true; });
            AddRadio(response, "Use the automated response", 10, 45, 300, !policy.IsToDo, delegate { _policy.IsToDo = false; });

            var action = AddGroup(this, "Optimize by", 350, 5, 340, 75);
            AddRadio(action, "Reorganize", 10, 20, 120, policy.ResponseType == ResponseType.Reorg, delegate { _policy.ResponseType = ResponseType.Reorg; });
            // Any ResponseType other than Reorg opens with Rebuild selected, but choosing this
            // radio always stores Rebuild.
            AddRadio(action, "Rebuild", 10, 45, 120, policy.ResponseType != ResponseType.Reorg, delegate { _policy.ResponseType = ResponseType.Rebuild; });
            // Online and sort in tempdb are set independently of the Reorganize/Rebuild choice, so
            // a value set here is kept when Reorganize is chosen.
            AddCheck(action, "Online", 140, 45, 70, policy.IsRebuildOnline, delegate(bool v) { _policy.IsRebuildOnline = v; });
            AddCheck(action, "Sort in tempdb", 215, 45, 120, policy.IsRebuildSortInTemp, delegate(bool v) { _policy.IsRebuildSortInTemp = v; });

            AddLabel(this, "Partitioned index (online rebuild):", 10, 95, 220);
            // The item index is cast straight to PartitionResponse and back, so item i must stay
            // in the same position as enum value i; for example, "Skip" is index 2.
            AddCombo(this, 240, 95, 200, new object[] { "Rebuild offline", "Rebuild online", "Skip" },
                (int)policy.PartitionResponse, delegate(int i) { _policy.PartitionResponse = (PartitionResponse)i; });
            AddLabel(this, "Online rebuild not possible:", 10, 125, 220);
            // Same index-to-enum mapping as above, here for RevertResponse with four items.
            AddCombo(this, 240, 125, 200, new object[] { "Nothing", "Rebuild offline", "Reorganize", "Skip" },
                (int)policy.RevertResponse, delegate(int i) { _policy.RevertResponse = (RevertResponse)i; });

            var stats = AddGroup(this, "Update statistics", 10, 160, 680, 80);
            // The three items map by position to UpdateStatistics values 0 to 2.
            AddCombo(stats, 10, 20, 200, new object[] { "Never", "Before analysis", "Before optimization" },
                (int)policy.UpdateStatistics, delegate(int i) { _policy.UpdateStatistics = (UpdateStatistics)i; });
            AddLabel(stats, "With:", 220, 20, 40);
            // The five items map by position to UpdateStatisticsWith values.
            AddCombo(stats, 265, 20, 150, new object[] { "Default", "Full scan", "Sample percent", "Sample rows", "Resample" },
                (int)policy.UpdateStatisticsWith, delegate(int i) { _policy.UpdateStatisticsWith = (UpdateStatisticsWith)i; });
            AddLabel(stats, "Sample:", 425, 20, 50);
            // The box gives a decimal, and the cast to int drops any fraction before it is stored
            // in UpdateStatisticsNumber.
            AddNumber(stats, 480, 20, policy.UpdateStatisticsNumber, int.MaxValue, delegate(decimal v) { _policy.UpdateStatisticsNumber = (int)v; }).Width = 90;
            AddCheck(stats, "Automatic recompute", 10, 50, 200, policy.UpdateStatisticsAutoRecompute, delegate(bool v) { _policy.UpdateStatisticsAutoRecompute = v; });
        }
    }
}
