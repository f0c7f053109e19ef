/*
 * Holds one policy as public fields whose initializers are the values a new policy starts with.
 * ReadPolicy fills these fields from a row, and AddPolicyParameters writes them back, apart from
 * the id and the two run times.
 */
using System;

namespace SelneNiaCore.DAL
{
    /// <summary>
    /// One row of the Policy table: what a policy targets, its thresholds, its response and its schedule.
    /// Times are UTC; DateTime.MinValue stands for "not set" (stored as NULL).
    /// </summary>
    public class PolicyRecord
    {
        public int idPolicy = -2000000001;
        /// <summary>
        /// This field backs both Name and ToString.
        /// </summary>
        private string _name = "";
        public string Description = "";
        /// <summary>
        /// InsertPolicy replaces Created only while it is still DateTime.MinValue.
        /// </summary>
        public DateTime Created = DateTime.MinValue;
        public DateTime LastModified = DateTime.MinValue;
        public bool IsEnabled = true;
        public SeverityLevel SeverityLevel = SeverityLevel.Critical;

        // Analysis and thresholds
        public bool IsToDo;
        public ResponseType ResponseType = ResponseType.Rebuild;
        public AnalyzeType AnalyzeType = AnalyzeType.Fast;
        public AnalyzeFrequencyType AnalyzeFrequencyType = AnalyzeFrequencyType.Always;
        public int AnalyzeFrequencyEvery;
        public bool IsFragmentation = true;
        /// <summary>
        /// The thresholds are doubles sent as SQL float.
        /// </summary>
        public double FragmentationThreshold = 30;
        public bool IsScanDensity;
        public double ScanDensityThreshold = 80;

        // Filters
        public bool IsMinPageCount;
        /// <summary>
        /// The page-count limits are long, matching the BigInt parameters.
        /// </summary>
        public long MinPageCount;
        public bool IsMaxPageCount;
        public long MaxPageCount;
        public IndexType IndexType = IndexType.All;
        public IndexPriorityType IndexPriorityType = IndexPriorityType.FragmentedDescendingOrder;
        public OptimizeScope OptimizeScope = OptimizeScope.All;
        public int OptimizeTopX;
        public int OptimizeTopPercent;

        // Response
        public bool IsRebuildOnline;
        public bool IsRebuildSortInTemp;
        public PartitionResponse PartitionResponse = PartitionResponse.OfflineRebuild;
        public RevertResponse RevertResponse = RevertResponse.None;
        public UpdateStatistics UpdateStatistics = UpdateStatistics.Never;
        public UpdateStatisticsWith UpdateStatisticsWith = UpdateStatisticsWith.Blank;
        public int UpdateStatisticsNumber;
        public bool UpdateStatisticsAutoRecompute = true;

        // Schedule
        public ScheduleType ScheduleType = ScheduleType.Interval;
        public DateTime StartTime = DateTime.MinValue;
        public int IntervalMinutes = 60;
        /// <summary>
        /// Each day is its own tinyint column, in Sunday-to-Saturday order, in both ReadPolicy and
        /// AddPolicyParameters.
        /// </summary>
        public bool OnSunday, OnMonday, OnTuesday, OnWednesday, OnThursday, OnFriday, OnSaturday;
        public bool IsRestrictedToWindow;
        public DateTime WindowStart = DateTime.MinValue;
        public DateTime WindowEnd = DateTime.MinValue;
        public bool IsForceStop;
        public bool IsScheduled;
        /// <summary>
        /// These two fields are changed in the repository only by UpdatePolicyRunTimes.
        /// </summary>
        public DateTime LastAutoRun = DateTime.MinValue;
        public DateTime NextAutoRun = DateTime.MinValue;

        // Resource checks and alerts
        public int CancelRCKAfterDelayDuration;
        public DelayFrequencyType CancelRCKAfterDelayFreq = DelayFrequencyType.Never;
        public bool EmailDefaultRecipient;
        public bool SendEmailAlerts;
        /// <summary>
        /// An empty string is stored as an empty string; only null becomes NULL.
        /// </summary>
        public string AlertEmailAddresses = "";

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>
        /// This returns the name, which is null if Name was set to null.
        /// </summary>
        public override string ToString()
        {
            return this._name;
        }
    }
}
