/*
 * Enums for stored optimization policy settings: which indexes to optimize and in what order,
 * statistics updates, fallback responses, partition handling, and analyze and delay frequencies.
 */
namespace SelneNiaCore.DAL
{
    public enum OptimizeScope
    {
        All = 1,
        TopX = 2,
        TopPercent = 3
    }


    public enum IndexPriorityType
    {
        FragmentedDescendingOrder = 0,
        ScanDensityAscendingOrder = 1,
        /// <summary>
        /// Takes the implicit value 2, following ScanDensityAscendingOrder.
        /// </summary>
        PageCountDescendingOrder,
    }

    public enum UpdateStatistics
    {
        Never,
        Always,
        BeforeOptimization
    }

    public enum UpdateStatisticsWith
    {
        Blank,
        FullScan,
        SamplePercent,
        SampleRows,
        Resample
    }

    public enum RevertResponse
    {
        None,
        OfflineRebuild,
        Reorganize,
        Skip
    }

    public enum PartitionResponse
    {
        /// <summary>
        /// The explicit 0 makes OfflineRebuild the default value of an unset PartitionResponse.
        /// </summary>
        OfflineRebuild = 0,
        OnlineRebuild,
        Skip
    }

    public enum AnalyzeFrequencyType
    {
        Always,
        Minutes,
        Hours,
        Days
    }

    public enum DelayFrequencyType
    {
        Never,
        Minutes,
        Hours,
        Days
    }
}
