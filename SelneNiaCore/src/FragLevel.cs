namespace SelneNiaCore
{
    public enum FragLevel
    {
        /// <summary>No action will be taken.</summary>
        None = 0,
        /// <summary>Fragmentation exceeds the Critical threshold.</summary>
        Critical = 1,
        /// <summary>Fragmentation exceeds the Caution threshold.</summary>
        Caution = 2,
        /// <summary>Fragmentation level is unknown.</summary>
        Unknown = 3,
        /// <summary>Fragmentation does not exceed the Caution or Critical thresholds.</summary>
        Acceptable = 4,
        /// <summary>Fragmentation is being ignored.</summary>
        Excluded = 5,
    }
}
