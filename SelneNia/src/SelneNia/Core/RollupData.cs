/*
 * Rolled-up fragmentation figures of one repository object: its page count and page-weighted
 * averages (-1 = no data), and how many of the indexes or partitions beneath it fall in each
 * fragmentation level. RollupManager builds and keeps one per object.
 */
using SelneNiaCore;

namespace SelneNia.Core
{
    public enum SortOrdering { GreenToRed, RedToGreen, AtoZ, ZtoA }

    public class RollupData
    {
        public int TargetItemId;
        public long CountPages;
        public double AvgFragPercent;
        public double AvgPageDensity;
        public double AvgRecordSize;
        public int CountAcceptable;
        public int CountCaution;
        public int CountCritical;
        public int CountUnknown;
        public int CountFiltered;

        /// <summary>Starts from the object's own analysis figures, with no counts.</summary>
        public RollupData(LinkedSDTIRecord item)
        {
            TargetItemId = item.Id;
            CountPages = item.CountPages;
            AvgFragPercent = item.AvgFragPercent;
            AvgPageDensity = item.AvgPageDensity;
            AvgRecordSize = item.AvgRecordSize;
        }

        public int CountTotal
        {
            get { return CountAcceptable + CountCaution + CountCritical + CountUnknown + CountFiltered; }
        }

        /// <summary>The worst level counted beneath the object; Excluded when everything was filtered.</summary>
        public FragLevel FragLevel
        {
            get
            {
                if (CountCritical > 0) return FragLevel.Critical;
                if (CountCaution > 0) return FragLevel.Caution;
                if (CountAcceptable > 0) return FragLevel.Acceptable;
                if (CountUnknown == 0 && CountFiltered > 0) return FragLevel.Excluded;
                return FragLevel.Unknown;
            }
        }

        /// <summary>No pages, no data, no counts: the start of a parent's sums.</summary>
        public void BlankRollupData()
        {
            CountPages = 0;
            AvgFragPercent = AvgPageDensity = AvgRecordSize = -1;
            CountAcceptable = CountCaution = CountCritical = CountUnknown = CountFiltered = 0;
        }

        public void Copy(RollupData d)
        {
            TargetItemId = d.TargetItemId;
            CountPages = d.CountPages;
            AvgFragPercent = d.AvgFragPercent;
            AvgPageDensity = d.AvgPageDensity;
            AvgRecordSize = d.AvgRecordSize;
            CountAcceptable = d.CountAcceptable;
            CountCaution = d.CountCaution;
            CountCritical = d.CountCritical;
            CountUnknown = d.CountUnknown;
            CountFiltered = d.CountFiltered;
        }
    }
}
