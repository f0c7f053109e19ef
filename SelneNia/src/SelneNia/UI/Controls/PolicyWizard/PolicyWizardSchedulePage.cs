/*
 * Schedule of a policy: at an interval, daily on chosen days or once, from a start time; an
 * optional window of the day it may run in, with a forced stop at its end; and whether it is
 * scheduled at all. Times are kept in UTC and shown in local time.
 */
using System;
using Melretro.SQLsafe.Application.ManagementConsole;
using SelneNiaCore;
using SelneNiaCore.DAL;

namespace SelneNia.UI.Controls.PolicyWizard
{
    internal class PolicyWizardSchedulePage : PolicyWizardPage
    {
        public PolicyWizardSchedulePage(Policy policy, bool isOpenedForEdit)
            : base(policy, "Schedule", isOpenedForEdit ? "Modify when this Policy runs." : "Define when this Policy runs.")
        {
            // Subtracts the current seconds so the defaults fall on the minute; for example,
            // 14:37:25 gives 14:37:00 and a default window end of 18:37:00.
            DateTime now = DateTime.UtcNow.AddSeconds(-DateTime.UtcNow.Second);
            // DateTime.MinValue marks an unset time, and only then is a default written into the
            // policy. This happens before the time controls are made, so they show the default.
            if (policy.StartTime == DateTime.MinValue) policy.StartTime = now;
            if (policy.WindowStart == DateTime.MinValue) policy.WindowStart = now;
            if (policy.WindowEnd == DateTime.MinValue) policy.WindowEnd = now.AddHours(4);

            // Unchecking this only clears IsScheduled, and the rest of the schedule stays stored
            // and is still validated below.
            AddCheck(this, "Run this Policy on a schedule", 10, 5, 300, policy.IsScheduled, delegate(bool v) { _policy.IsScheduled = v; });
            var type = AddGroup(this, "Run", 10, 35, 680, 110);
            // The three radios share the group and each writes one ScheduleType. The number and
            // day boxes stay editable whichever type is chosen.
            AddRadio(type, "Every N minutes:", 10, 20, 150, policy.ScheduleType == ScheduleType.Interval, delegate { _policy.ScheduleType = ScheduleType.Interval; });
            // The value is cast to int when stored, so the interval is kept in whole minutes.
            AddNumber(type, 165, 20, policy.IntervalMinutes, 100000, delegate(decimal v) { _policy.IntervalMinutes = (int)v; });
            AddRadio(type, "Daily on:", 10, 50, 100, policy.ScheduleType == ScheduleType.Daily, delegate { _policy.ScheduleType = ScheduleType.Daily; });
            // Each day is a separate flag, and the validation below only reads them when the type
            // is Daily.
            AddCheck(type, "Sun", 115, 50, 55, policy.OnSunday, delegate(bool v) { _policy.OnSunday = v; });
            AddCheck(type, "Mon", 170, 50, 55, policy.OnMonday, delegate(bool v) { _policy.OnMonday = v; });
            AddCheck(type, "Tue", 225, 50, 55, policy.OnTuesday, delegate(bool v) { _policy.OnTuesday = v; });
            AddCheck(type, "Wed", 280, 50, 55, policy.OnWednesday, delegate(bool v) { _policy.OnWednesday = v; });
            AddCheck(type, "Thu", 335, 50, 55, policy.OnThursday, delegate(bool v) { _policy.OnThursday = v; });
            AddCheck(type, "Fri", 390, 50, 55, policy.OnFriday, delegate(bool v) { _policy.OnFriday = v; });
            AddCheck(type, "Sat", 445, 50, 55, policy.OnSaturday, delegate(bool v) { _policy.OnSaturday = v; });
            AddRadio(type, "Once", 10, 80, 100, policy.ScheduleType == ScheduleType.RunOnce, delegate { _policy.ScheduleType = ScheduleType.RunOnce; });
            AddLabel(this, "Start at:", 10, 155, 80);
            AddTime(this, 95, 155, false, policy.StartTime, delegate(DateTime v) { _policy.StartTime = v; });

            // The window times are kept whether or not the restriction is checked.
            AddCheck(this, "Run only between", 10, 190, 130, policy.IsRestrictedToWindow, delegate(bool v) { _policy.IsRestrictedToWindow = v; });
            AddTime(this, 145, 190, true, policy.WindowStart, delegate(DateTime v) { _policy.WindowStart = v; });
            AddLabel(this, "and", 225, 190, 30);
            AddTime(this, 260, 190, true, policy.WindowEnd, delegate(DateTime v) { _policy.WindowEnd = v; });
            // IsForceStop is stored independently of IsRestrictedToWindow.
            AddCheck(this, "Stop the Policy at the end of the window", 10, 220, 350, policy.IsForceStop, delegate(bool v) { _policy.IsForceStop = v; });

            // Both checks run on the policy's current values and each adds its own critical
            // message. RunOnce and the window times are not checked here.
            PageValidating += delegate(object sender, PageValidatingEventArgs e)
            {
                // An interval of 0 or less is rejected only for the interval type, so a leftover 0
                // does not block a Daily or Once schedule.
                if (_policy.ScheduleType == ScheduleType.Interval && _policy.IntervalMinutes <= 0)
                    e.CriticalMessages.Add(new ValidationMessage("The interval must be greater than 0 minutes."));
                // A Daily schedule with all seven day flags false is rejected.
                if (_policy.ScheduleType == ScheduleType.Daily && !(_policy.OnSunday || _policy.OnMonday || _policy.OnTuesday || _policy.OnWednesday || _policy.OnThursday || _policy.OnFriday || _policy.OnSaturday))
                    e.CriticalMessages.Add(new ValidationMessage("Select at least one day."));
            };
        }
    }
}
