namespace SelneNiaCore
{
    public enum FragLevel
    {
        /// <summary>Fragmentation exceeds the Critical threshold.</summary>
        Critical = 1,
        /// <summary>Fragmentation exceeds the Caution threshold.</summary>
        Caution = 2,
        /// <summary>Fragmentation level is unknown.</summary>
        Unknown = 0,
        /// <summary>Fragmentation does not exceed the Caution or Critical thresholds.</summary>
        Acceptable = 3,
        /// <summary>Fragmentation is being ignored.</summary>
        Excluded = 4,
    }
}
