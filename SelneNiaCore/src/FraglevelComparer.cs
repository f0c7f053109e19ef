/*
 * Ranks fragmentation levels for sorting by mapping each level to a fixed weight and comparing the
 * weights, so an ascending sort lists Critical, Caution, Unknown, Acceptable, then Excluded.
 */
namespace SelneNiaCore
{
    public class FragLevelComparer : System.Collections.Generic.IComparer<FragLevel>
    {
        /// <summary>
        /// Compares two fragmentation levels by their sort weight.
        /// </summary>
        /// <returns></returns>
        public int Compare(FragLevel x, FragLevel y)
        {
            int xValue = FragLevelSortWeight(x);
            int yValue = FragLevelSortWeight(y);
            return xValue.CompareTo(yValue);
        }

        /// <summary>
        /// The weights equal the enum's declared values, but they are set here explicitly, so
        /// renumbering the enum does not change the sort; None and any undeclared value get 0 and
        /// sort first.
        /// </summary>
        public static int FragLevelSortWeight(FragLevel level)
        {
            switch (level)
            {
                case FragLevel.Unknown:
                    return 3;
                case FragLevel.Critical:
                    return 1;
                case FragLevel.Caution:
                    return 2;
                case FragLevel.Acceptable:
                    return 4;
                case FragLevel.Excluded:
                    return 5;
            }
            return 0;
        }
    }
}
