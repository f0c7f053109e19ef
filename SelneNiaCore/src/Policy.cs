/*
 * Extends the stored policy record with the state of one run and the decisions made from its
 * settings. CalcRunTimeNext turns the schedule into NextAutoRun and passes it through
 * InsureIsLegalTimeToExecute. That method and TimeUntilForceStop read the window and weekday flags
 * in local time through IsInWindow and IsDayEnabled, while every stored and returned time stays
 * UTC. IsCovered resolves the target rules against an index's ids, and the type, page-count and
 * threshold tests build on it for GetFragLevel, GetViolatingIndexes and GetStaleIndexes.
 * FailedIndexes, JobsProcessed and Cancel hold run state that JobProcessReset clears.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SelneNiaCore.Alerting;
using SelneNiaCore.Chronos;
using SelneNiaCore.DAL;

namespace SelneNiaCore
{
    /// <summary>
    /// A policy with its rules (targets), resource checks and alerts, and the logic the scheduler and the
    /// console apply with it: coverage of an index, its fragmentation level, the schedule and the time window.
    /// Times are UTC; the days, start times and windows the user chose are read in local time.
    /// </summary>
    public class Policy : PolicyRecord, IAlertInfo
    {
        /// <summary>
        /// Why a running policy is being stopped; None means it is not cancelled, and any other
        /// value makes IsCancelled true.
        /// </summary>
        public enum CancelPolicy
        {
            None,
            PolicyChanged
        }

        /// <summary>
        /// Target rules read by IsCovered and GetTargetServerNames; when null, no index and no
        /// server is covered.
        /// </summary>
        public List<PolicyToSDTIRecord> PolicyRules;
        public PolicyToResourceCheckRecords ResourceChecks;
        public PolicyToAlertRecords Alerts;
        /// <summary>
        /// Per-run state: the indexes that failed, keyed by an int id, and the batch jobs
        /// processed; both are emptied by JobProcessReset before a new run.
        /// </summary>
        public Dictionary<int, Index> FailedIndexes = new Dictionary<int, Index>();
        public List<ScheduledBatchJob> JobsProcessed = new List<ScheduledBatchJob>();
        public CancelPolicy Cancel = CancelPolicy.None;

        public bool IsCancelled
        {
            get { return Cancel != CancelPolicy.None; }
        }

        public string CancelledReason
        {
            // Gives an empty string rather than null when the policy is not cancelled, so callers
            // can append it without a check.
            get { return Cancel == CancelPolicy.PolicyChanged ? "The policy was changed while it was running." : ""; }
        }

        #region Schedule

        /// <summary>
        /// Fits Comparison&lt;Policy&gt;, so sorting a list of policies with it puts the soonest
        /// first; a policy with no next run (DateTime.MinValue) sorts ahead of all others.
        /// </summary>
        public static int CompareByNextRunTime(Policy a, Policy b)
        {
            return a.NextAutoRun.CompareTo(b.NextAutoRun);
        }

        /// <summary>Clears what the previous run of the policy left behind.</summary>
        public void JobProcessReset()
        {
            FailedIndexes.Clear();
            JobsProcessed.Clear();
            Cancel = CancelPolicy.None;
        }

        /// <summary>Sets NextAutoRun to the next time the schedule allows, DateTime.MinValue when none.</summary>
        public void CalcRunTimeNext()
        {
            DateTime now = DateTime.UtcNow;
            DateTime next = DateTime.MinValue;
            // A disabled or unscheduled policy keeps next at MinValue and skips the window
            // adjustment below.
            if (IsEnabled && IsScheduled)
            {
                switch (ScheduleType)
                {
                    case ScheduleType.RunOnce:
                        // A one-time run is planned only while the last automatic run is earlier
                        // than StartTime; a start already past gives now, so a missed run executes
                        // at once.
                        if (LastAutoRun < StartTime)
                        {
                            next = StartTime > now ? StartTime : now;
                        }
                        break;
                    case ScheduleType.Interval:
                        // A start still ahead, or a non-positive interval, uses the start or now;
                        // the guard also keeps the zero tick count of a 0-minute interval out of
                        // the division below.
                        if (StartTime > now || IntervalMinutes <= 0)
                        {
                            next = StartTime > now ? StartTime : now;
                        }
                        else
                        {
                            // Integer division counts the whole intervals elapsed, plus one for
                            // the next boundary strictly after now. Example: start 08:00, 60
                            // minutes, now 10:15: 8100 s / 3600 s = 2, +1 = 3, so next is 11:00;
                            // at exactly 10:00 the result is also 11:00.
                            long intervals = (now - StartTime).Ticks / TimeSpan.FromMinutes(IntervalMinutes).Ticks + 1;
                            next = StartTime.AddMinutes(intervals * (double)IntervalMinutes);
                        }
                        break;
                    case ScheduleType.Daily:
                        // The daily start time and the weekday flags are in local time, so the
                        // search runs in local time and converts the result back to UTC.
                        DateTime local = now.ToLocalTime();
                        TimeSpan at = StartTime.ToLocalTime().TimeOfDay;
                        // Days 0 to 7 give eight candidates, so when today's time has passed, the
                        // same weekday a week later is still reached; with no day enabled, next
                        // stays MinValue.
                        for (int day = 0; day <= 7 && next == DateTime.MinValue; day++)
                        {
                            DateTime candidate = local.Date.AddDays(day) + at;
                            if (candidate > local && IsDayEnabled(candidate.DayOfWeek))
                            {
                                next = candidate.ToUniversalTime();
                            }
                        }
                        break;
                }
            }
            // Only a real run time is moved into the restricted window; checkDays is true, so a
            // daily policy also needs an enabled weekday there.
            if (next != DateTime.MinValue)
            {
                next = InsureIsLegalTimeToExecute(next, true);
            }
            NextAutoRun = next;
        }

        private bool IsDayEnabled(DayOfWeek day)
        {
            switch (day)
            {
                case DayOfWeek.Sunday: return OnSunday;
                case DayOfWeek.Monday: return OnMonday;
                case DayOfWeek.Tuesday: return OnTuesday;
                case DayOfWeek.Wednesday: return OnWednesday;
                case DayOfWeek.Thursday: return OnThursday;
                case DayOfWeek.Friday: return OnFriday;
                default: return OnSaturday;
            }
        }

        /// <summary>
        /// A window whose start is after its end spans midnight. Example: 22:00 to 02:00 contains
        /// 23:30 and 01:00 but not 03:00. The end is exclusive, so an equal start and end give an
        /// empty window.
        /// </summary>
        private bool IsInWindow(TimeSpan timeOfDay)
        {
            TimeSpan start = WindowStart.ToLocalTime().TimeOfDay;
            TimeSpan end = WindowEnd.ToLocalTime().TimeOfDay;
            return start <= end
                ? timeOfDay >= start && timeOfDay < end
                : timeOfDay >= start || timeOfDay < end;
        }

        /// <summary>
        /// Returns toCheck when the policy may run then, otherwise the start of the next window. With checkDays a
        /// daily policy's window must also open on one of its days.
        /// </summary>
        public DateTime InsureIsLegalTimeToExecute(DateTime toCheck, bool checkDays)
        {
            if (!IsRestrictedToWindow)
            {
                return toCheck;
            }
            DateTime local = toCheck.ToLocalTime();
            // Weekday flags restrict only daily policies, and only when the caller asks for it.
            bool dayCounts = checkDays && ScheduleType == ScheduleType.Daily;
            if (IsInWindow(local.TimeOfDay) && (!dayCounts || IsDayEnabled(local.DayOfWeek)))
            {
                return toCheck;
            }
            // Window start on the same local date; the loop takes the first such start strictly
            // after toCheck. Example: a window from 22:00 to 02:00 and toCheck at 03:00 local give
            // 22:00 the same day.
            DateTime start = local.Date + WindowStart.ToLocalTime().TimeOfDay;
            for (int day = 0; day <= 7; day++)
            {
                DateTime candidate = start.AddDays(day);
                if (candidate > local && (!dayCounts || IsDayEnabled(candidate.DayOfWeek)))
                {
                    return candidate.ToUniversalTime();
                }
            }
            // Reached when no enabled day opens a window among the eight days tried; toCheck is
            // then returned unchanged.
            return toCheck;
        }

        /// <summary>Time left until the current window closes; zero outside the window.</summary>
        public TimeSpan TimeUntilForceStop()
        {
            DateTime local = DateTime.Now;
            if (!IsRestrictedToWindow || !IsInWindow(local.TimeOfDay))
            {
                return TimeSpan.Zero;
            }
            DateTime end = local.Date + WindowEnd.ToLocalTime().TimeOfDay;
            // An end that has already passed belongs to a window spanning midnight, so it moves to
            // the next day. Example: window 22:00 to 02:00, now 23:00: 02:00 today is past, so
            // 02:00 tomorrow is used, giving 3 hours.
            if (end <= local)
            {
                end = end.AddDays(1);
            }
            return end - local;
        }

        #endregion

        #region Coverage and levels

        /// <summary>
        /// True when the policy's rules include the index: the most specific rule on the index or one of its
        /// parents decides (the "all servers" rule is the least specific), the later rule on a tie.
        /// </summary>
        public bool IsCovered(Index index)
        {
            if (PolicyRules == null)
            {
                return false;
            }
            // Ids run from least to most specific. A rule targeting -2000000001 matches the first
            // slot at depth 0, and the index's own Id is the deepest entry.
            int[] path = { -2000000001, index.ServerId, index.DatabaseId, index.TableId, index.IndexId, index.Id };
            int bestDepth = -1;
            bool covered = false;
            foreach (PolicyToSDTIRecord rule in PolicyRules)
            {
                // LastIndexOf gives the deepest matching position; 0 or above means the rule
                // applies to this index.
                int depth = Array.LastIndexOf(path, rule.idTargetItem);
                // Depth decides first, and >= lets a later rule at the same depth replace an
                // earlier one. Example: an excluded database rule (depth 2) and an included table
                // rule (depth 3) leave the index covered in either order.
                if (depth >= bestDepth && depth >= 0)
                {
                    bestDepth = depth;
                    covered = !rule.IsExcluded;
                }
            }
            return covered;
        }

        /// <summary>True when the rules include the index and it is of the index type the policy handles.</summary>
        public bool IsCoveredByIndexType(Index index)
        {
            // Any other IndexType adds no type restriction, and only the rules decide.
            switch (IndexType)
            {
                case IndexType.Clustered:
                    if (!index.IsClustered) return false;
                    break;
                case IndexType.Nonclustered:
                    if (index.IsClustered) return false;
                    break;
            }
            return IsCovered(index);
        }

        private static bool IsAnalyzed(Index index)
        {
            // An index counts as analysed only when its state is not -2000000001 and its
            // fragmentation is not negative.
            return index.AnalysisState != -2000000001 && index.AvgFragPercent >= 0;
        }

        private bool PassesPageCountFilter(Index index)
        {
            // Each bound applies only when its flag is set, and both bounds are inclusive.
            return (!IsMinPageCount || index.CountPages >= MinPageCount)
                && (!IsMaxPageCount || index.CountPages <= MaxPageCount);
        }

        private bool ExceedsThresholds(Index index)
        {
            // Either enabled test is enough. Fragmentation must be strictly above its threshold;
            // density counts only when it is not negative and is strictly below its threshold.
            return (IsFragmentation && index.AvgFragPercent > FragmentationThreshold)
                || (IsScanDensity && index.AvgPageDensity >= 0 && index.AvgPageDensity < ScanDensityThreshold);
        }

        /// <summary>
        /// The level this policy gives a covered index: Unknown without analysis, Excluded when its type or page
        /// count is filtered out, the policy's severity when it exceeds a threshold, else Acceptable.
        /// </summary>
        public FragLevel GetFragLevel(Index index)
        {
            // The order matters: an unanalysed index is Unknown even when the filters would
            // exclude it, and a filtered index is Excluded without any threshold check.
            if (!IsAnalyzed(index))
            {
                return FragLevel.Unknown;
            }
            if (!IsCoveredByIndexType(index) || !PassesPageCountFilter(index))
            {
                return FragLevel.Excluded;
            }
            if (ExceedsThresholds(index))
            {
                // Any severity other than Caution maps to Critical.
                return SeverityLevel == SeverityLevel.Caution ? FragLevel.Caution : FragLevel.Critical;
            }
            return FragLevel.Acceptable;
        }

        /// <summary>
        /// Covered indexes (partitions of partitioned ones) whose analysis breaks a threshold, in the policy's
        /// priority order and cut to its top X or top percent.
        /// </summary>
        public List<Index> GetViolatingIndexes(SqlConnection conn)
        {
            List<Index> violators = new List<Index>();
            foreach (Index index in CentralDal.GetAllPartitionsOrIndexes(conn))
            {
                // The same tests that make GetFragLevel return Caution or Critical, applied to
                // each partition or index the repository lists.
                if (IsCoveredByIndexType(index) && IsAnalyzed(index) && PassesPageCountFilter(index) && ExceedsThresholds(index))
                {
                    violators.Add(index);
                }
            }
            // Any other priority type keeps the order in which CentralDal returned the indexes.
            switch (IndexPriorityType)
            {
                case IndexPriorityType.FragmentedDescendingOrder:
                    violators.Sort((a, b) => b.AvgFragPercent.CompareTo(a.AvgFragPercent));
                    break;
                case IndexPriorityType.ScanDensityAscendingOrder:
                    violators.Sort((a, b) => a.AvgPageDensity.CompareTo(b.AvgPageDensity));
                    break;
                case IndexPriorityType.PageCountDescendingOrder:
                    violators.Sort((a, b) => b.CountPages.CompareTo(a.CountPages));
                    break;
            }
            int keep = violators.Count;
            if (OptimizeScope == OptimizeScope.TopX)
            {
                // A negative top X counts as 0; one larger than the count keeps all of them.
                keep = Math.Min(keep, Math.Max(0, OptimizeTopX));
            }
            else if (OptimizeScope == OptimizeScope.TopPercent)
            {
                // The percent is clamped to 0–100 and rounded up, so any non-zero percent keeps at
                // least one index. Example: 7 violators at 30% give ceil(2.1) = 3.
                keep = (int)Math.Ceiling(violators.Count * Math.Max(0, Math.Min(100, OptimizeTopPercent)) / 100.0);
            }
            return violators.GetRange(0, keep);
        }

        /// <summary>Covered indexes never analyzed or analyzed longer ago than the policy's renewal period.</summary>
        public IEnumerable<Index> GetStaleIndexes(SqlConnection conn)
        {
            // Any other frequency type leaves maxAge at zero, so every analysed covered index
            // counts as stale unless its WhenCounted lies in the future.
            TimeSpan maxAge = TimeSpan.Zero;
            switch (AnalyzeFrequencyType)
            {
                case AnalyzeFrequencyType.Minutes: maxAge = TimeSpan.FromMinutes(AnalyzeFrequencyEvery); break;
                case AnalyzeFrequencyType.Hours: maxAge = TimeSpan.FromHours(AnalyzeFrequencyEvery); break;
                case AnalyzeFrequencyType.Days: maxAge = TimeSpan.FromDays(AnalyzeFrequencyEvery); break;
            }
            DateTime now = DateTime.UtcNow;
            // This is an iterator: the query runs only when the caller enumerates, so conn must
            // still be open then.
            foreach (Index index in CentralDal.GetAllPartitionsOrIndexes(conn))
            {
                if (IsCoveredByIndexType(index) && (!IsAnalyzed(index) || now - index.WhenCounted >= maxAge))
                {
                    yield return index;
                }
            }
        }

        /// <summary>Names of the registered servers the rules reach.</summary>
        public IEnumerable<string> GetTargetServerNames()
        {
            List<string> names = new List<string>();
            if (PolicyRules == null)
            {
                return names;
            }
            // An exclude rule on the server's own id ends the rule loop with the server left out,
            // whatever came before. Include rules on -2000000001, or on any item whose cached
            // record has this ServerId, add the server; exclude rules on other items do not change
            // this list.
            foreach (Server server in SDTICache.GetServers())
            {
                bool included = false;
                foreach (PolicyToSDTIRecord rule in PolicyRules)
                {
                    if (rule.IsExcluded)
                    {
                        if (rule.idTargetItem == server.Id)
                        {
                            included = false;
                            break;
                        }
                    }
                    else if (rule.idTargetItem == -2000000001 || SDTICache.GetSDTIRecord(rule.idTargetItem)?.ServerId == server.Id)
                    {
                        included = true;
                    }
                }
                if (included)
                {
                    names.Add(server.Name);
                }
            }
            return names;
        }

        #endregion

        #region IAlertInfo

        private PolicyToAlertRecord GetAlert(AlertId id)
        {
            return Alerts == null ? null : Alerts.GetAlert(id);
        }

        public string AlertText(AlertId id)
        {
            return "Policy: " + Name;
        }

        public string AlertPolicyValue(AlertId id)
        {
            PolicyToAlertRecord rec = GetAlert(id);
            return rec == null ? "" : rec.Value;
        }

        public IEnumerable<string> AlertRecipientList(AlertId id)
        {
            List<string> list = new List<string>();
            if (SendEmailAlerts && AlertEmailAddresses != null)
            {
                // Addresses may be separated by semicolons, commas, spaces or line breaks, and
                // empty pieces are dropped.
                foreach (string address in AlertEmailAddresses.Split(new char[] { ';', ',', ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    list.Add(address);
                }
            }
            // The default recipient is appended after the policy's own addresses, even when it is
            // already among them.
            if (EmailDefaultRecipient && !string.IsNullOrEmpty(SMTPConfig.DefaultEmail))
            {
                list.Add(SMTPConfig.DefaultEmail);
            }
            return list;
        }

        public int AlertPolicyId(AlertId id)
        {
            return idPolicy;
        }

        public string AlertPolicyName(AlertId id)
        {
            return Name;
        }

        public int AlertIndexId(AlertId id)
        {
            return -2000000001;
        }

        public int AlertIndexActionType(AlertId id)
        {
            return (int)ActionType.Unknown;
        }

        public bool AlertSendEmail(AlertId id)
        {
            PolicyToAlertRecord rec = GetAlert(id);
            // E-mail needs the alert record's e-mail flag and at least one recipient source
            // enabled on the policy; without a record for this id, neither e-mail nor the event
            // log is used.
            return rec != null && rec.Email && (SendEmailAlerts || EmailDefaultRecipient);
        }

        public bool AlertAddToEventLog(AlertId id)
        {
            PolicyToAlertRecord rec = GetAlert(id);
            return rec != null && rec.EventLog;
        }

        #endregion
    }
}
