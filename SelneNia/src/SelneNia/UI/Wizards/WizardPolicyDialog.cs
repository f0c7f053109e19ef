/*
 * The policy wizard: targets, thresholds, filters, response, schedule, resource checks, alerts and
 * the general properties, all editing one Policy. Finish validates every page, then inserts the
 * policy (or, in edit mode, updates it) in the repository, tells the service the policy changed and
 * notifies the console's listeners. A failed save keeps the wizard open.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BBS.TracerX;
using Indispensable.Mvc;
using Melretro.SQLsafe.Application.ManagementConsole;
using Melretro.SQLsafe.Application.ManagementConsole.Wizards;
using SelneNia.UI.Controls.PolicyWizard;
using SelneNiaCore;
using SelneNiaCore.DAL;

namespace SelneNia.UI.Wizards
{
    internal class WizardPolicyDialog : WizardDialog
    {
        private static readonly Logger logX = Logger.GetLogger("SelneNia.UI.Wizards.WizardPolicyDialog");
        private readonly Policy _policy;
        private readonly bool _isEdit;
        private bool _isCanceled = true;

        public WizardPolicyDialog(Policy policy, bool isEdit)
        {
            _policy = policy;
            _isEdit = isEdit;
            if (_policy.PolicyRules == null)
                _policy.PolicyRules = new List<PolicyToSDTIRecord>();
            Text = isEdit ? "Edit Policy" : "Create Policy";
            ShowHelp = true;
            const string help = "Create a Policy.htm";
            AddPage("Targets", new PolicyWizardTargetsPage(policy, isEdit), help);
            AddPage("Thresholds", new PolicyWizardThresholdsPage(policy, isEdit), help);
            AddPage("Filters", new PolicyWizardFiltersPage(policy, isEdit), help);
            AddPage("Response", new PolicyWizardResponsePage(policy, isEdit), help);
            AddPage("Schedule", new PolicyWizardSchedulePage(policy, isEdit), help);
            AddPage("ResourceCheck", new PolicyWizardResourceCheckPage(policy, isEdit), help);
            AddPage("Alerts", new PolicyWizardAlertsPage(policy, isEdit), help);
            AddPage("Summary", new PolicyWizardSummaryPage(policy, isEdit), help);
            foreach (var page in Pages)
                page.ShowHelp += WizardPage_ShowHelp;
        }

        /// <summary>True unless the policy was saved.</summary>
        public bool IsCanceled
        {
            get { return _isCanceled; }
        }

        /// <summary>Finish saves the policy once every page validates; the wizard stays open when saving fails.</summary>
        public override bool Execute(DispatchCommand<string> command)
        {
            if (command.ID != Dispid_Finish)
                return base.Execute(command);
            if (CanFinish(true, true) && Save())
            {
                DialogResult = DialogResult.OK;
                if (!Modal)
                    Close();
            }
            return true;
        }

        /// <summary>Stores the policy and tells the service and the console; false (after a message) on failure.</summary>
        internal bool Save()
        {
            try
            {
                _policy.LastModified = DateTime.UtcNow;
                if (_isEdit)
                {
                    Policy stored = CentralDal.GetAllPolicies(CoreGlobals.RepositoryConnectionString).Find(delegate(Policy p) { return p.idPolicy == _policy.idPolicy; });
                    if (stored == null)
                        throw new ApplicationException(string.Format("The policy '{0}' no longer exists.", _policy.Name));
                    CentralDal.UpdatePolicy(stored, _policy);
                }
                else
                {
                    _policy.Created = DateTime.UtcNow;
                    CentralDal.InsertPolicy(_policy);
                }
                logX.Info(string.Format("Policy {0} Name:'{1}'", _isEdit ? "Updated" : "Created", _policy.Name));
                _isCanceled = false;
                SelneNia.Core.Remoting.PolicyChanged(_policy.idPolicy);
                SelneNia.Core.Evt.PolicyStateChange_Notify(this, _policy);
                return true;
            }
            catch (Exception ex)
            {
                logX.Error("Saving the policy failed", ex);
                MessageDialog.Show(this, new ExceptionHtmlMessageFormatter("The policy could not be saved.", ex), Text, MessageBoxType.Error);
                return false;
            }
        }
    }
}
