/*
 * Enums naming the server resource a check measures and how its measured value is compared; both
 * start at 1, so 0 matches no member.
 */
using System.Xml.Serialization;

namespace SelneNiaCore.ResourceCheck
{
    public enum ResourceCheckId
    {
        ActiveSessionCount = 1,
        CPULoadPercentage = 2,
        MemUsagePercentage = 3,
        ExeJobNames = 4,
        ExeJobCount = 5,
        UsersLoggedInCount = 6,
        ActiveTransationCount = 7,
        TLogUsagePercentage = 8,
        TotalCPULoadPercentage = 9
    }

    public enum ResourceCheckComparison
    {
        EqualTo = 1,
        NotEqualTo = 2,
        LessThan = 3,
        LessThanEqualTo = 4,
        GreaterThan = 5,
        GreaterThanEqualTo = 6,
        /// <summary>
        /// Contains through DoesNotStartWith are text tests, while the first six compare equality
        /// or order.
        /// </summary>
        Contains = 7,
        DoesNotContain = 8,
        StartsWith = 9,
        DoesNotStartWith = 10
    }


}
