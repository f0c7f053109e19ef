/*
 * Represents one resource check of a policy and decides whether a scheduled job may start.
 * AllowJobRun walks the policy's resource check records and gets the script for each enabled,
 * valid check from ResourceCheckMap. It runs that script on the target index's server and
 * database, then passes the returned scalar to IsSatisfied with the record's comparison and
 * expected value. The first unmet check stops the walk and is reported through result, while a
 * check that cannot run is logged and passed over. Instances only hold a check's mapped id, name,
 * comparison and value.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using BBS.TracerX;
using SelneNiaCore.Chronos;
using SelneNiaCore.DAL;

namespace SelneNiaCore.ResourceCheck
{
    /// <summary>
    /// One resource check of a policy: a script run on the target server whose value must satisfy a comparison
    /// before a scheduled action may run.
    /// </summary>
    public class ResourceCheck
    {
        /// <summary>
        /// A single logger shared by all checks, used when a check's script fails.
        /// </summary>
        private static Logger logX = Logger.GetLogger("SelneNiaCore.ResourceCheck.ResourceCheck");

        private int _id;
        private string _name;
        private bool _isEnabled;
        private byte _comparisonId;
        private string _value;
        private int _uniqueIndex;

        /// <summary>
        /// Copies the mapped values; IsEnabled starts false, and UniqueIndex starts equal to ID
        /// until it is set.
        /// </summary>
        public ResourceCheck(MapResourceCheckToId_s map)
        {
            _id = map.ID;
            _name = map.Name;
            _comparisonId = map.Comparison;
            _value = map.Value;
            _uniqueIndex = map.ID;
        }

        public int ID { get { return _id; } }
        public string Name { get { return _name; } }
        public bool IsEnabled { get { return _isEnabled; } set { _isEnabled = value; } }
        public byte ComparisonId { get { return _comparisonId; } set { _comparisonId = value; } }
        public string Value { get { return _value; } set { _value = value; } }
        public int UniqueIndex { get { return _uniqueIndex; } set { _uniqueIndex = value; } }

        /// <summary>
        /// Runs each enabled resource check of the job's policy on the target's server. Returns false, with the
        /// failed check and its current value in result, when one of them is not satisfied.
        /// </summary>
        public static bool AllowJobRun(ScheduledBatchJob job, Index target, ref ResourceCheckResult result)
        {
            Policy policy = job.PolicyOwner;
            // A job without a policy, or a policy without checks, is allowed to run.
            if (policy == null || policy.ResourceChecks == null)
            {
                return true;
            }
            foreach (PolicyToResourceCheckRecord rec in policy.ResourceChecks)
            {
                // Disabled records, and ids that ResourceCheckMap does not accept, are skipped
                // rather than treated as failures.
                if (!rec.IsEnabled || !ResourceCheckMap.IsValid((ResourceCheckId)rec.idResourceCheck))
                {
                    continue;
                }
                object value;
                try
                {
                    // Each check opens its own connection, and the using blocks close it before
                    // the comparison.
                    using (SqlConnection conn = SQLHelpers.GetConnection(target.ServerName, target.DatabaseName))
                    using (SqlCommand cmd = new SqlCommand(ResourceCheckMap.GetScript((ResourceCheckId)rec.idResourceCheck), conn))
                    {
                        cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                        // ExecuteScalar returns the first column of the first row, or null when
                        // the script returns no rows.
                        value = cmd.ExecuteScalar();
                    }
                }
                catch (Exception ex)
                {
                    logX.Error("Resource check " + rec.Name + " could not run on " + target.ServerName, ex);
                    // A connection or script failure does not block the job, as far as this check
                    // is concerned.
                    continue;
                }
                if (!IsSatisfied((ResourceCheckComparison)rec.Comparison, value, rec.Value,
                    ResourceCheckMap.IsNumeric((ResourceCheckId)rec.idResourceCheck)))
                {
                    // result is assigned only on failure, so when true is returned it keeps
                    // whatever value the caller passed in.
                    result = new ResourceCheckResult(rec, value);
                    return false;
                }
            }
            return true;
        }

        /// <summary>Compares a check's current value with the value the policy sets.</summary>
        public static bool IsSatisfied(ResourceCheckComparison comparison, object current, string expected, bool isNumeric)
        {
            // null and DBNull become an empty string, and the invariant culture keeps the decimal
            // point independent of the machine's locale.
            string text = current == null || current is DBNull ? "" : Convert.ToString(current, CultureInfo.InvariantCulture);
            expected = expected ?? "";
            if (isNumeric)
            {
                double actual, limit;
                // An unreadable current value counts as 0, while an unreadable expected value
                // makes the check pass. Example: current null with LessThan 10 gives 0 < 10, so
                // the check is satisfied.
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out actual)) actual = 0;
                if (!double.TryParse(expected, NumberStyles.Float, CultureInfo.InvariantCulture, out limit)) return true;
                switch (comparison)
                {
                    case ResourceCheckComparison.EqualTo: return actual == limit;
                    case ResourceCheckComparison.NotEqualTo: return actual != limit;
                    case ResourceCheckComparison.LessThan: return actual < limit;
                    case ResourceCheckComparison.LessThanEqualTo: return actual <= limit;
                    case ResourceCheckComparison.GreaterThan: return actual > limit;
                    case ResourceCheckComparison.GreaterThanEqualTo: return actual >= limit;
                }
            }
            // Reached for text checks and for numeric checks whose comparison is not one of the
            // six numeric ones, such as Contains, which then compare as text.
            switch (comparison)
            {
                case ResourceCheckComparison.EqualTo: return string.Equals(text, expected, StringComparison.OrdinalIgnoreCase);
                case ResourceCheckComparison.NotEqualTo: return !string.Equals(text, expected, StringComparison.OrdinalIgnoreCase);
                case ResourceCheckComparison.Contains: return text.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0;
                // Contains and StartsWith pass with an empty expected value, because any text
                // contains it, and the explicit Length test makes the two negated forms pass as
                // well.
                case ResourceCheckComparison.DoesNotContain: return expected.Length == 0 || text.IndexOf(expected, StringComparison.OrdinalIgnoreCase) < 0;
                case ResourceCheckComparison.StartsWith: return text.StartsWith(expected, StringComparison.OrdinalIgnoreCase);
                case ResourceCheckComparison.DoesNotStartWith: return expected.Length == 0 || !text.StartsWith(expected, StringComparison.OrdinalIgnoreCase);
            }
            // An unknown comparison passes.
            return true;
        }
    }
}
