/*
 * Enums for index defragmentation: severity, index kind, action to run, chosen response, analysis
 * depth and scheduling.
 */
using System.Data.SqlClient;

namespace SelneNiaCore.DAL
{
    public enum SeverityLevel
    {
        Critical = 1,
        Caution = 2,
        Acceptable = 3
    }

    public enum IndexType
    {
        All=0,
        Clustered = 1,
        Nonclustered = 2
    }


    public enum ActionType
    {
        Unknown = 0,
        AnalyzeFast = 1,
        AnalyzeThorough = 2,
        Reorganize = 3,
        Rebuild = 4,
        AnalyzeThoroughSampled = 5,
        RebuildOnline = 6,
        AutoDiscover = 7
    }

    /// <summary>
    /// ResponseType shares names with ActionType but not numbers: Rebuild is 4 in ActionType and 3
    /// here, so convert between them by name, not by a cast.
    /// </summary>
    public enum ResponseType
    {
        None = 1,
        ToDo = 2,
        Rebuild = 3,
        Reorg = 4,
        RebuildOnline = 5
    }


    public enum AnalyzeType
    {
        Fast = 1,
        ThoroughSampled = 2,
        ThoroughDetailed = 3
    }

    public enum ScheduleType
    {
        Interval = 1,
        Daily,
        RunOnce
    }
}
