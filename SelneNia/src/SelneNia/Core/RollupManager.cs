/*
 * Rolls fragmentation health up the server, database, table, index and partition hierarchy read
 * from SDTICache, storing one RollupData per object keyed by TargetItemId. Each leaf gets a
 * FragLevel from the enabled policies that cover it, or from the default thresholds, and the count
 * for each level is added to every ancestor. Page counts and page-weighted averages of
 * fragmentation, page density and record size are built bottom-up. A single instance serves the
 * application; filter and threshold properties should be set before a rollup, and every access
 * goes through _cacheLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelneNiaCore;
using SelneNiaCore.DAL;
using SelneNiaCore.Misc;

namespace SelneNia.Core
{
  public class RollupManager
  {
    /// <summary>
    /// Existing entries are updated in place with Copy rather than replaced, so the stored object
    /// for an id stays the same across rollups.
    /// </summary>
    private Dictionary<int, RollupData> _rollupInfo;
    private static RollupManager _instance;
    private bool _filterUnknown;
    private bool _filterAcceptable;
    private bool _filterCaution;
    private bool _filterCritical;
    private bool _filterExcluded;
    private bool _filterByPageCount;
    private int _filterMinPageCount;
    private int _defaultCautionThreshold;
    private int _defaultCriticalThreshold;
    
    static RollupManager()
    {
      _instance = new RollupManager();
    }

    /// <summary>
    /// Monitor locks are re-entrant on one thread, so the public methods can call the private
    /// rollup methods, which lock again, without deadlock.
    /// </summary>
    private object _cacheLock = new object();

    private RollupManager()
    {
      _rollupInfo = new Dictionary<int, RollupData>();
      // Objects no enabled policy covers are rated against the console's configured thresholds.
      _defaultCautionThreshold = Cfg.GetI(Cfg.Key.CautionFragmentationThreshold);
      _defaultCriticalThreshold = Cfg.GetI(Cfg.Key.CriticalFragmentationThreshold);
    }

    public static RollupManager Instance { get { return _instance; } }

    /// <summary>
    /// Set value to false if Unknown index Frag levels are OK to count in rollup.
    /// </summary>
    public bool FilterUnknown { get { return _filterUnknown; } set { _filterUnknown = value; } }

    /// <summary>
    /// Set value to false if Acceptable index Frag levels are OK to count in rollup.
    /// </summary>
    public bool FilterAcceptable { get { return _filterAcceptable; } set { _filterAcceptable = value; } }

    /// <summary>
    /// Set value to false if Caution index Frag levels are OK to count in rollup.
    /// </summary>
    public bool FilterCaution { get { return _filterCaution; } set { _filterCaution = value; } }

    /// <summary>
    /// Set value to false if Critical index Frag levels are OK to count in rollup.
    /// </summary>
    public bool FilterCritical { get { return _filterCritical; } set { _filterCritical = value; } }

    /// <summary>
    /// Set value to false if Excluded index Frag levels are OK to count in rollup.
    /// </summary>
    public bool FilterExcluded { get { return _filterExcluded; } set { _filterExcluded = value; } }

    /// <summary>
    /// Set value to true if only minimum page count should be considered when counting in rollup.
    /// </summary>
    public bool FilterByPageCount { get { return _filterByPageCount; } set { _filterByPageCount = value; } }

    /// <summary>
    /// Value used for min page count when FilterByPageCount is true.
    /// </summary>
    public int MinPageCount { get { return _filterMinPageCount; } set { _filterMinPageCount = value; } }

    /// <summary>
    /// Value used to determine default index frag level when no policies are in effect.
    /// </summary>
    public int DefaultCautionThreshold { get { return _defaultCautionThreshold; } set { _defaultCautionThreshold = value; } }

    /// <summary>
    /// Value used to determine default index frag level when no policies are in effect.
    /// </summary>
    public int DefaultCriticalThreshold { get { return _defaultCriticalThreshold; } set { _defaultCriticalThreshold = value; } }

    /// <summary>
    /// Request the rollup data associated with a given object.  If rollup data doesn't exist, 
    /// this will request a rollup and then return the results.
    /// </summary>
    /// <param name="sdtiId">Target object Id</param>
    /// <returns>RollupData object, or null if SDTI record not found.</returns>
    public RollupData GetRollupData(int sdtiId)
    {
      lock (_cacheLock)
      {
        // A miss on a known record triggers a full rollup of every registered server, not just the
        // one owning the record; the second lookup can still miss if the walk never reaches this
        // id, and then null is returned.
        if (_rollupInfo.ContainsKey(sdtiId))
          return _rollupInfo[sdtiId];

        SDTIRecord r = SDTICache.GetSDTIRecord(sdtiId);

        if (r == null)
          return null;

        RequestRollup();

        if (_rollupInfo.ContainsKey(sdtiId))
          return _rollupInfo[sdtiId];
        else
          return null;
      }
    }

    public void RequestRollup()
    {
      lock (_cacheLock)
      {
        RollupAnalysisState();
      }
    }

    public void RequestRollup(Server s)
    {
      lock (_cacheLock)
      {
        RollupAnalysisState(s);
      }
    }

    /// <summary>
    /// Implements a tree-walking analysis algorithm from server level, down to database, to table, 
    /// and eventually to index and partition level to tabulate rollup sums and averages for
    /// Analysis index states.  Analysis results are stored in a memory resident dictionary.
    /// </summary>
    private void RollupAnalysisState()
    {
      lock (_cacheLock)
      {
        // 1st:  Walk registered server list
        foreach (Server s in SDTICache.GetServers())
          RollupAnalysisState(s);
      }
    }

    private void RollupAnalysisState(Server s)
    {
      lock (_cacheLock)
      {
        // Each level gets a fresh RollupData and a list of its children's RollupData, which
        // BuildWeightedAverages later weighs against that level's page count.
        RollupData serverRD        = new RollupData(s);
        List<RollupData> serverRDC = new List<RollupData>();

        serverRD.BlankRollupData();

        // 2nd:  Walk sub-items of server node. Most likely Databases list.
        foreach (Database d in SDTICache.GetDatabases(s.Id))
        {
          RollupData databaseRD = new RollupData(d);
          List<RollupData> databaseRDC = new List<RollupData>();

          databaseRD.BlankRollupData();

          // 3rd:  Walk sub-items of database node. Most likely Tables list.
          foreach (Table t in SDTICache.GetTables(d.Id))
          {
            RollupData tableRD = new RollupData(t);
            List<RollupData> tableRDC = new List<RollupData>();

            tableRD.BlankRollupData();

            // 4th:  Walk sub-items of table node. Most likely Indices list.
            foreach (Index i in SDTICache.GetIndexes(t.Id))
            {
              RollupData indexRD = new RollupData(i);
              List<RollupData> indexRDC = new List<RollupData>();
              List<Partition> parts = SDTICache.GetPartitions(i.Id);
              FragLevel partState = FragLevel.Unknown;

              // If this index state object has partitions, then...
              // 5th:  Walk sub-items of index node. Most likely Partition list.
              // a)  Rollup partitions to record counts of each frag state.
              // B)  Calculate frag state of index level.
              // C)  Calculate weighted averages for index level frag data points.
              if (parts.Count > 0)
              {
                indexRD.BlankRollupData();

                foreach (Partition p in parts)
                {
                  RollupData partitionRD = new RollupData(p);

                  // Only partitions that have fragmentation data (not -1) can be filtered by size;
                  // with the filter on and a minimum of 100, a 10-page partition becomes
                  // IgnoreTests and counts as filtered instead of being rated.
                  if (p.AvgFragPercent != -1 && _filterByPageCount && p.CountPages < _filterMinPageCount)
                  {
                    partState = FragLevel.Excluded;
                    partitionRD.CountFiltered = 1;
                  }
                  else
                  {
                    // CalculateState sets the partition's count for the returned level to 1; a
                    // Partition is passed where an Index is expected.
                    partState = CalculateState(partitionRD, p);
                  }

                  // Example: partitions rated filtered, Acceptable and Critical leave the index
                  // with CountFiltered 1, CountAcceptable 1 and CountCritical 1.
                  switch (partState)
                  {
                    case FragLevel.Acceptable:
                      indexRD.CountAcceptable += 1;
                      break;
                    case FragLevel.Caution:
                      indexRD.CountCaution += 1;
                      break;
                    case FragLevel.Critical:
                      indexRD.CountCritical += 1;
                      break;
                    case FragLevel.Unknown:
                      indexRD.CountUnknown += 1;
                      break;
                    case FragLevel.Excluded:
                      indexRD.CountFiltered += 1;
                      break;
                  }

                  // Index pages leave out filtered partitions, as the weights below leave them out.
                  if (!IsFiltered(partitionRD))
                    indexRD.CountPages += p.CountPages;

                  if (_rollupInfo.ContainsKey(partitionRD.TargetItemId))
                    _rollupInfo[partitionRD.TargetItemId].Copy(partitionRD);
                  else
                    _rollupInfo.Add(partitionRD.TargetItemId, partitionRD);

                  indexRDC.Add(partitionRD);
                }

                // Weights each partition by its share of the index's page count.
                BuildWeightedAverages(indexRD, indexRDC);
             
              }
              else     // If this index state object has no partitions, assume leaf node.
              {
                // Without partitions the index itself is the leaf and is rated from its own data,
                // unless the page-count filter counts it as filtered instead, as for a partition.
                if (i.AvgFragPercent != -1 && _filterByPageCount && i.CountPages < _filterMinPageCount)
                {
                  partState = FragLevel.Excluded;
                  indexRD.CountFiltered += 1;
                }
                else
                  partState = CalculateState(indexRD, i);
              }

              // Index counts go straight into table, database and server, so each level's counts
              // are the totals over all indexes beneath it.
              tableRD.CountAcceptable += indexRD.CountAcceptable;
              databaseRD.CountAcceptable += indexRD.CountAcceptable;
              serverRD.CountAcceptable += indexRD.CountAcceptable;

              tableRD.CountCaution += indexRD.CountCaution;
              databaseRD.CountCaution += indexRD.CountCaution;
              serverRD.CountCaution += indexRD.CountCaution;

              tableRD.CountCritical += indexRD.CountCritical;
              databaseRD.CountCritical += indexRD.CountCritical;
              serverRD.CountCritical += indexRD.CountCritical;

              tableRD.CountUnknown += indexRD.CountUnknown;
              databaseRD.CountUnknown += indexRD.CountUnknown;
              serverRD.CountUnknown += indexRD.CountUnknown;

              tableRD.CountFiltered += indexRD.CountFiltered;
              databaseRD.CountFiltered += indexRD.CountFiltered;
              serverRD.CountFiltered += indexRD.CountFiltered;

              // Pages of an index whose counts all fall in one filtered category are left out of
              // every ancestor's page total, and so out of the weights used for averages.
              if (!IsFiltered(indexRD))
              {
                tableRD.CountPages += indexRD.CountPages;
                databaseRD.CountPages += indexRD.CountPages;
                serverRD.CountPages += indexRD.CountPages;
              }

              if (_rollupInfo.ContainsKey(indexRD.TargetItemId))
                _rollupInfo[indexRD.TargetItemId].Copy(indexRD);
              else
                _rollupInfo.Add(indexRD.TargetItemId, indexRD);

              tableRDC.Add(indexRD);
            }

            // Example: two unfiltered indexes of 300 and 700 pages at 10 and 50 percent
            // fragmentation give a weighted fragmentation of 0.3*10 + 0.7*50 = 38.
            BuildWeightedAverages(tableRD, tableRDC);

            if (_rollupInfo.ContainsKey(tableRD.TargetItemId))
              _rollupInfo[tableRD.TargetItemId].Copy(tableRD);
            else
              _rollupInfo.Add(tableRD.TargetItemId, tableRD);

            databaseRDC.Add(tableRD);
          }

          BuildWeightedAverages(databaseRD, databaseRDC);

          if (_rollupInfo.ContainsKey(databaseRD.TargetItemId))
            _rollupInfo[databaseRD.TargetItemId].Copy(databaseRD);
          else
            _rollupInfo.Add(databaseRD.TargetItemId, databaseRD);

          serverRDC.Add(databaseRD);
        }

        // The server average weighs each database by its page total, which counts only unfiltered
        // indexes.
        BuildWeightedAverages(serverRD, serverRDC);

        if (_rollupInfo.ContainsKey(serverRD.TargetItemId))
          _rollupInfo[serverRD.TargetItemId].Copy(serverRD);
        else
          _rollupInfo.Add(serverRD.TargetItemId, serverRD);
      }
    }

    /// <summary>
    /// Among enabled policies that cover the index, keeps the level with the smallest enum value,
    /// always replacing Unknown, and stops as soon as Critical is reached; if no policy covers it,
    /// the default thresholds decide.
    /// </summary>
    private FragLevel CalculateState(RollupData d, Index i)
    {
      bool partIsCovered = false;
      FragLevel thisLevel = FragLevel.Unknown;

      foreach (Policy p in SDTICache.GetEnabledPolicies())
      {
        if (p.IsCovered(i))
        {
          partIsCovered = true;
          FragLevel tempState = p.GetFragLevel(i);
          if (thisLevel == FragLevel.Unknown ||
              (int)tempState < (int)thisLevel)
          {
            thisLevel = tempState;
          }

          if (thisLevel == FragLevel.Critical)
            break;
        }
      }

      if (!partIsCovered)
      {
        thisLevel = GetDefaultIndexState(d);
      }

      // The matching count is assigned 1, not incremented, so d counts this single object only;
      // IgnoreTests and any other level set no count.
      switch (thisLevel) {
        case FragLevel.Unknown:
          d.CountUnknown = 1;
          break;
        case FragLevel.Acceptable:
          d.CountAcceptable = 1;
          break;
        case FragLevel.Caution:
          d.CountCaution = 1;
          break;
        case FragLevel.Critical:
          d.CountCritical = 1;
          break;
      }

      return thisLevel;
    }

    /// <summary>
    /// Truncates the average to an integer and compares strictly: with caution 10 and critical 30,
    /// 35.7 gives Critical, 30.9 becomes 30 and gives Caution, and 10 gives Acceptable.
    /// </summary>
    private FragLevel GetDefaultIndexState(RollupData d)
    {
      int fragRating = (int)d.AvgFragPercent;

      // -1 marks missing fragmentation data.
      if (fragRating == -1)
        return FragLevel.Unknown;

      if (fragRating > _defaultCriticalThreshold)
        return FragLevel.Critical;

      if (fragRating > _defaultCautionThreshold)
        return FragLevel.Caution;

      return FragLevel.Acceptable;
    }

    /// <summary>
    /// An item is filtered when a category's filter is on and all of its counted objects fall in
    /// that category, for example an index whose partitions are all Acceptable while
    /// FilterAcceptable is true.
    /// </summary>
    private bool IsFiltered(RollupData item)
    {
      if (_filterAcceptable && item.CountAcceptable == item.CountTotal)
        return true;

      if (_filterCaution && item.CountCaution == item.CountTotal)
        return true;

      if (_filterCritical && item.CountCritical == item.CountTotal)
        return true;

      if (_filterExcluded && item.CountFiltered == item.CountTotal)
        return true;

      if (_filterUnknown && item.CountUnknown == item.CountTotal)
        return true;

      return false;
    }

    /// <summary>
    /// This method calculates a weighted Page Density and Fragmentation value using the mean of the available sibling data points.  
    /// When no sibling has a given value, the mean will return -1 which is fine, because we want a parent catchall to reflect 
    /// children with no value.
    /// </summary>
    /// <param name="parent">Parent data point passed by reference.  Returns the result.</param>
    /// <param name="children">A List&lt;RollupData> containing all siblings.</param>
    private void BuildWeightedAverages(RollupData parent, List<RollupData> children)
    {
      // With no pages the weights cannot be computed, so only the fragmentation average is reset
      // to 0 and the other averages stay as they are.
      if (parent.CountPages > 0)
      {
        double temp;

        foreach (RollupData d in children)
        {
          // Filtered children add no weight; their pages were also kept out of the parent total.
          if (!IsFiltered(d))
          {
            // Weight is the child's share of the parent's pages, for example 250 of 1000 pages
            // gives 0.25.
            temp = (double) d.CountPages / (double) parent.CountPages;

            // Children with -1 contribute nothing, so a parent whose children all lack a value
            // keeps its own starting value.
            if (d.AvgFragPercent != -1)
            {
              // When parent is -1 because of low page count, we need 
              // to set that to 0 so the weighted avg doesn't get mangled.
              if (parent.AvgFragPercent == -1)
                parent.AvgFragPercent = 0;
              parent.AvgFragPercent += temp * d.AvgFragPercent;
            }

            if (d.AvgPageDensity != -1)
            {
              if (parent.AvgPageDensity == -1)
                parent.AvgPageDensity = 0;
              parent.AvgPageDensity += temp * d.AvgPageDensity;
            }

            if (d.AvgRecordSize != -1)
            {
              if (parent.AvgRecordSize == -1)
                parent.AvgRecordSize = 0;
              parent.AvgRecordSize += temp * d.AvgRecordSize;
            }
          }
        }
      }
      else
        parent.AvgFragPercent = 0;
    }
  }
}
