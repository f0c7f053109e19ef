/*
 * Holds a fixed catalogue of resource checks and comparison phrases, built once into a static
 * singleton, and offers static lookups over it. Each check's defaults are kept in an immutable
 * struct keyed by ResourceCheckId: display name, comparison, threshold text, script, numeric and
 * automation flags, and details. Comparison operators map to English phrases, which can be listed,
 * filtered for numeric or text checks, and parsed back to their byte id. LoadDefaults turns every
 * catalogue entry into a ResourceCheck, and ResourceCheckResult pairs a policy record with the
 * value a check produced.
 */
using System;
using System.Collections.Generic;
using SelneNiaCore.Properties;
using SelneNiaCore.DAL;

namespace SelneNiaCore.ResourceCheck
{
    /// <summary>
    /// Default definition of one resource check. Its state is fixed by the constructor; the setters
    /// accept a value and discard it, so an assignment leaves the getter's result unchanged.
    /// </summary>
    public struct MapResourceCheckToId_s
    {
        private readonly string _name;
        private readonly string _details;
        private readonly string _value;
        private readonly string _script;
        /// <summary>
        /// Stored as the byte form of ResourceCheckComparison, so callers compare it against (byte)
        /// casts of the enum.
        /// </summary>
        private readonly byte _comparison;
        /// <summary>
        /// Stored as the int form of ResourceCheckId.
        /// </summary>
        private readonly int _id;
        /// <summary>
        /// Decides which operator list applies (see ResourceCheckMap.GetValidComparisonList).
        /// </summary>
        private readonly bool _isNumeric;
        private readonly bool _automationReq;

        /// <summary>
        /// The threshold is kept as text even for numeric checks, for example "5" for a count
        /// limit.
        /// </summary>
        public MapResourceCheckToId_s(ResourceCheckId id, string name, ResourceCheckComparison comparison, string value, string script, bool isNumeric, bool automationReq, string details)
        {
            _id = (int)id;
            _name = name;
            _comparison = (byte)comparison;
            _value = value;
            _script = script;
            _isNumeric = isNumeric;
            _automationReq = automationReq;
            _details = details;
        }

        public string Value
        {
            get { return _value; }
            set { }
        }

        public byte Comparison
        {
            get { return _comparison; }
            set { }
        }

        public int ID
        {
            get { return _id; }
            set { }
        }

        public string Name
        {
            get { return _name; }
            set { }
        }

        public string Details
        {
            get { return _details; }
            set { }
        }

        public string Script
        {
            get { return _script; }
            set { }
        }

        public bool IsNumeric
        {
            get { return _isNumeric; }
            set { }
        }

        public bool IsAutomationRequired
        {
            get { return _automationReq; }
            set { }
        }
    }

    /// <summary>
    /// Singleton lookup tables: the private constructor fills both dictionaries once, and every
    /// public member is static and reads through Map.
    /// </summary>
    public class ResourceCheckMap
    {
        //private constructor
        private ResourceCheckMap()
        {
            // One entry per check. Dictionary.Add throws on a repeated id, so each ResourceCheckId
            // may appear here at most once. Example: ActiveSessionCount defaults to "is less than
            // or equal to" with the value "5" and is numeric. Executing Job Name is the only
            // non-numeric entry, and CPU Load Percentage (Total Server) is the only one flagged as
            // needing automation.
            _mapId.Add(ResourceCheckId.ActiveSessionCount, new MapResourceCheckToId_s(ResourceCheckId.ActiveSessionCount, "Active Session Count", ResourceCheckComparison.LessThanEqualTo, "5", Resources.ActiveSessionCount, true, false, Resources.ActiveSessionCountDetails));
            _mapId.Add(ResourceCheckId.CPULoadPercentage, new MapResourceCheckToId_s(ResourceCheckId.CPULoadPercentage, "CPU Load Percentage (SQL Instance)", ResourceCheckComparison.LessThanEqualTo, "10", Resources.CPULoadPercent, true, false, Resources.CPULoadPercentDetails));
            _mapId.Add(ResourceCheckId.TotalCPULoadPercentage, new MapResourceCheckToId_s(ResourceCheckId.TotalCPULoadPercentage, "CPU Load Percentage (Total Server)", ResourceCheckComparison.LessThanEqualTo, "10", Resources.TotalCPULoadPercent, true, true, Resources.TotalCPULoadPercentDetails));
            _mapId.Add(ResourceCheckId.MemUsagePercentage, new MapResourceCheckToId_s(ResourceCheckId.MemUsagePercentage, "Memory Usage Percentage", ResourceCheckComparison.LessThanEqualTo, "60", Resources.MemoryUsagePercent, true, false, Resources.MemoryUsagePercentDetails));
            _mapId.Add(ResourceCheckId.ExeJobNames, new MapResourceCheckToId_s(ResourceCheckId.ExeJobNames, "Executing Job Name", ResourceCheckComparison.DoesNotContain, "", Resources.ExecutingJobNames, false, false, Resources.ExecutingJobNamesDetails));
            _mapId.Add(ResourceCheckId.ExeJobCount, new MapResourceCheckToId_s(ResourceCheckId.ExeJobCount, "Executing Job Count", ResourceCheckComparison.LessThanEqualTo, "5", Resources.ExecutingJobCount, true, false, Resources.ExecutingJobCountDetails));
            _mapId.Add(ResourceCheckId.UsersLoggedInCount, new MapResourceCheckToId_s(ResourceCheckId.UsersLoggedInCount, "Users Logged In Count", ResourceCheckComparison.LessThanEqualTo, "5", Resources.UsersLoggedInCount, true, false, Resources.UsersLoggedInCountDetails));
            _mapId.Add(ResourceCheckId.ActiveTransationCount, new MapResourceCheckToId_s(ResourceCheckId.ActiveTransationCount, "Active Transaction Count", ResourceCheckComparison.LessThanEqualTo, "5", Resources.ActiveTransactionCount, true, false, Resources.ActiveTransactionCountDetails));
            _mapId.Add(ResourceCheckId.TLogUsagePercentage, new MapResourceCheckToId_s(ResourceCheckId.TLogUsagePercentage, "Transaction Log Usage Percentage", ResourceCheckComparison.LessThanEqualTo, "50", Resources.TransactionLogUsagePercent, true, false, Resources.TransactionLogUsagePercentDetails));

            // These phrases are both shown to users and parsed back by GetComparisonId, so
            // changing the wording changes what input is accepted.
            _mapComparison.Add(ResourceCheckComparison.EqualTo, "is equal to");
            _mapComparison.Add(ResourceCheckComparison.NotEqualTo, "is not equal to");
            _mapComparison.Add(ResourceCheckComparison.GreaterThan, "is greater than");
            _mapComparison.Add(ResourceCheckComparison.GreaterThanEqualTo, "is greater than or equal to");
            _mapComparison.Add(ResourceCheckComparison.LessThan, "is less than");
            _mapComparison.Add(ResourceCheckComparison.LessThanEqualTo, "is less than or equal to");
            _mapComparison.Add(ResourceCheckComparison.Contains, "contains");
            _mapComparison.Add(ResourceCheckComparison.DoesNotContain, "does not contain");
            _mapComparison.Add(ResourceCheckComparison.StartsWith, "starts with");
            _mapComparison.Add(ResourceCheckComparison.DoesNotStartWith, "does not start with");
        }

        /// <summary>
        /// Instance field initializers run before the constructor body, so both dictionaries exist
        /// when the constructor adds to them.
        /// </summary>
        private static ResourceCheckMap Map = new ResourceCheckMap();

        private Dictionary<ResourceCheckId, MapResourceCheckToId_s> _mapId = new Dictionary<ResourceCheckId, MapResourceCheckToId_s>();
        private Dictionary<ResourceCheckComparison, string> _mapComparison = new Dictionary<ResourceCheckComparison, string>();

        /// <summary>
        /// Returns an empty string rather than throwing for an id that has no catalogue entry; the
        /// other per-id getters below follow the same pattern with their own fallbacks.
        /// </summary>
        public static string GetName(ResourceCheckId id)
        {
            if (Map._mapId.ContainsKey(id)) return Map._mapId[id].Name;
            else return "";
        }

        public static string GetDetails(ResourceCheckId id)
        {
            if (Map._mapId.ContainsKey(id)) return Map._mapId[id].Details;
            else return "";
        }

        public static string GetScript(ResourceCheckId id)
        {
            if (Map._mapId.ContainsKey(id)) return Map._mapId[id].Script;
            else return "";
        }

        /// <summary>
        /// True only for ids added in the constructor.
        /// </summary>
        public static bool IsValid(ResourceCheckId id)
        {
            return Map._mapId.ContainsKey(id);
        }

        /// <summary>
        /// Unknown ids report false, so they get the text operator list.
        /// </summary>
        public static bool IsNumeric(ResourceCheckId id)
        {
            if (Map._mapId.ContainsKey(id)) return Map._mapId[id].IsNumeric;
            else return false;
        }

        public static bool IsAutomationRequired(ResourceCheckId id)
        {
            if (Map._mapId.ContainsKey(id)) return Map._mapId[id].IsAutomationRequired;
            else return false;
        }


        /// <summary>
        /// Overload on the comparison enum: returns the English phrase, or an empty string if the
        /// value has no phrase.
        /// </summary>
        public static string GetName(ResourceCheckComparison id)
        {
            if (Map._mapComparison.ContainsKey(id)) return Map._mapComparison[id];
            else return "";
        }

        /// <summary>
        /// Reverses GetName(ResourceCheckComparison). A null argument throws at Trim.
        /// </summary>
        public static byte GetComparisonId(string comparison)
        {
            // Spaces are collapsed repeatedly, so any run of spaces becomes one; tabs are left as
            // they are. Example: "  Is   less than " becomes "Is less than".
            string lookFor = comparison.Trim();
            while (lookFor.Contains("  ")) lookFor = lookFor.Replace("  ", " ");

            foreach (KeyValuePair<ResourceCheckComparison, string> s in Map._mapComparison)
            {
                // Case-insensitive comparison, so "Is less than" matches "is less than" and
                // returns (byte)ResourceCheckComparison.LessThan.
                if (string.Compare(lookFor, s.Value, true) == 0) return (byte)s.Key;
            }
            // Returned when no phrase matches.
            return 0;
        }

        /// <summary>
        /// Returns every phrase in the dictionary's enumeration order, for example to fill a
        /// selection list.
        /// </summary>
        public static string[] GetComparisonValues()
        {
            string[] ret = new string[Map._mapComparison.Count];
            int idx = 0;
            foreach(string s in Map._mapComparison.Values)
            {
                ret[idx++] = s;
            }
            return ret;
        }

        /// <summary>
        /// Equality operators are offered to both kinds of check; ordering operators are offered
        /// only to numeric checks, and contains or starts-with operators only to text checks.
        /// </summary>
        public static string[] GetValidComparisonList(bool isNumeric)
        {
            string[] ret;
            if (isNumeric)
            {
                ret = new string[]{
                    GetName(ResourceCheckComparison.EqualTo),
                    GetName(ResourceCheckComparison.NotEqualTo),
                    GetName(ResourceCheckComparison.GreaterThan),
                    GetName(ResourceCheckComparison.GreaterThanEqualTo),
                    GetName(ResourceCheckComparison.LessThan),
                    GetName(ResourceCheckComparison.LessThanEqualTo)};
            }
            else
            {
                ret = new string[]{
                    GetName(ResourceCheckComparison.EqualTo),
                    GetName(ResourceCheckComparison.NotEqualTo),
                    GetName(ResourceCheckComparison.Contains),
                    GetName(ResourceCheckComparison.DoesNotContain),
                    GetName(ResourceCheckComparison.StartsWith),
                    GetName(ResourceCheckComparison.DoesNotStartWith)};
            }
            return ret;
        }

        /// <summary>
        /// Appends one new ResourceCheck per catalogue entry without clearing the list, so calling
        /// it twice on the same list adds every default twice.
        /// </summary>
        public static void LoadDefaults(List<ResourceCheck> list)
        {
            foreach (MapResourceCheckToId_s s in Map._mapId.Values)
            {
                list.Add(new ResourceCheck(s));
            }
        }
    }

    /// <summary>
    /// Pairs the policy-to-check record that was evaluated with the raw value it produced, typed as
    /// object because numeric and text checks yield different kinds of value.
    /// </summary>
    public class ResourceCheckResult
    {
        private PolicyToResourceCheckRecord _rec;
        private object _value;

        /// <summary>
        /// Private so that a result cannot be created without a record and a value.
        /// </summary>
        private ResourceCheckResult() { }
        public ResourceCheckResult(PolicyToResourceCheckRecord rec, object value)
        {
            _rec = rec;
            _value = value;
        }

        public object Value { get { return _value; } }
        public PolicyToResourceCheckRecord Rec { get { return _rec; } }
    }
}
