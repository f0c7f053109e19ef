/*
 * Fragmentation levels; 1 to 3 match SeverityLevel, with Unknown and Excluded added.
 */
namespace SelneNiaCore
{
    public enum FragLevel
    {
        Unknown = 0,
        Critical = 1,
        Caution = 2,
        Acceptable = 3,
        Excluded = 4
    }
}
