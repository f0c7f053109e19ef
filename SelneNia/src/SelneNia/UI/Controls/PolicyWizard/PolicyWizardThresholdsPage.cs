/*
 * Thresholds of a policy: the analysis type, how often an analysis is renewed, and the
 * fragmentation and scan density limits beyond which an index is optimized.
 */
using Melretro.SQLsafe.Application.ManagementConsole;
using SelneNiaCore;
using SelneNiaCore.DAL;

namespace SelneNia.UI.Controls.PolicyWizard
{
    internal class PolicyWizardThresholdsPage : PolicyWizardPage
    {
        public PolicyWizardThresholdsPage(Policy policy, bool isOpenedForEdit)
            : base(policy, "Thresholds", isOpenedForEdit ? "Modify when an index needs optimizing." : "Define when an index needs optimizing.")
        {
            AddLabel(this, "Analysis type:", 10, 10, 150);
            // AnalyzeType values are offset by one from the item index; for example, "Thorough
            // (sampled)" at index 1 stores AnalyzeType 2, and a stored 1 selects index 0.
            AddCombo(this, 170, 10, 200, new object[] { "Fast", "Thorough (sampled)", "Thorough (detailed)" },
                (int)policy.AnalyzeType - 1, delegate(int i) { _policy.AnalyzeType = (AnalyzeType)(i + 1); });
            AddLabel(this, "Renew the analysis:", 10, 40, 150);
            // The item index maps directly to the AnalyzeFrequencyType value.
            AddCombo(this, 170, 40, 200, new object[] { "Always", "Every N minutes", "Every N hours", "Every N days" },
                (int)policy.AnalyzeFrequencyType, delegate(int i) { _policy.AnalyzeFrequencyType = (AnalyzeFrequencyType)i; });
            AddLabel(this, "N:", 380, 40, 25);
            // N is stored for every frequency type but is only checked in the validation when the
            // type is not Always.
            AddNumber(this, 410, 40, policy.AnalyzeFrequencyEvery, 10000, delegate(decimal v) { _policy.AnalyzeFrequencyEvery = (int)v; });

            AddCheck(this, "Fragmentation greater than (%):", 10, 80, 250, policy.IsFragmentation, delegate(bool v) { _policy.IsFragmentation = v; });
            // The threshold is held as a double in the policy and converted to decimal for the box
            // and back on change.
            AddNumber(this, 270, 80, (decimal)policy.FragmentationThreshold, 100, delegate(decimal v) { _policy.FragmentationThreshold = (double)v; });
            AddCheck(this, "Or scan density less than (%):", 10, 110, 250, policy.IsScanDensity, delegate(bool v) { _policy.IsScanDensity = v; });
            // Same double-to-decimal round trip as the fragmentation threshold.
            AddNumber(this, 270, 110, (decimal)policy.ScanDensityThreshold, 100, delegate(decimal v) { _policy.ScanDensityThreshold = (double)v; });

            PageValidating += delegate(object sender, PageValidatingEventArgs e)
            {
                // At least one of the two thresholds must be enabled; their values are not
                // range-checked here.
                if (!_policy.IsFragmentation && !_policy.IsScanDensity)
                    e.CriticalMessages.Add(new ValidationMessage("Select the fragmentation or the scan density threshold."));
                // For example, "Every N hours" with N of 0 is rejected, while Always accepts any
                // N.
                if (_policy.AnalyzeFrequencyType != AnalyzeFrequencyType.Always && _policy.AnalyzeFrequencyEvery <= 0)
                    e.CriticalMessages.Add(new ValidationMessage("The analysis renewal interval must be greater than 0."));
            };
        }
    }
}
