/*
 * Defines the event argument types that carry a batch job, its log record or the engine's analyze
 * and defrag flags, plus JobState, which tracks the progress of a job. Callers call AddTargetIndex
 * once per index before any work starts, to build totals, and then call MarkActionComplete with
 * the same index as each action finishes. Server, database, table and index ids all land in one
 * dictionary of StateDetail counters, which GetDetails reads per id. ResetState zeroes only the
 * completed counts, so the same target set can be counted again from zero.
 */
using System;
using System.Collections.Generic;
using SelneNiaCore.DAL;

namespace SelneNiaCore
{
    /// <summary>
    /// Carries the job that is about to run; the setter lets a handler swap the job object.
    /// </summary>
    public class JobStartedEventArgs : EventArgs
    {
        private BatchJob _job;
        public BatchJob Job { get { return _job; } set { _job = value; } }
        public JobStartedEventArgs(BatchJob job)
        {
            _job = job;
        }
    }
    
    /// <summary>
    /// Pairs the finished job with the BatchLogRecord it produced.
    /// </summary>
    public class JobCompletedEventArgs : EventArgs
    {
        private BatchJob _job;
        public BatchJob Job { get { return _job; } set { _job = value; } }
        private BatchLogRecord _results;
        public BatchLogRecord Results { get { return _results; } set { _results = value; } }

        public JobCompletedEventArgs(BatchJob job, BatchLogRecord results)
        {
            _job = job;
            _results = results;
        }
    }

    /// <summary>
    /// Both flags travel together, so a handler always receives the full engine state rather than
    /// one change.
    /// </summary>
    public class EngineStateChangedEventArgs : EventArgs
    {
        private bool _analyzing;
        private bool _defragging;
        public bool IsAnalyzing { get { return _analyzing; } set { _analyzing = value; } }
        public bool IsDefragging { get { return _defragging; } set { _defragging = value; } }

        public EngineStateChangedEventArgs(bool analyzing, bool defragging)
        {
            _analyzing = analyzing;
            _defragging = defragging;
        }
    }

    public class JobStateChangedEventArgs : EventArgs
    {
        private JobState _state;
        public JobState JobState { get { return _state; } set { _state = value; } }

        public JobStateChangedEventArgs(JobState state)
        {
            _state = state;
        }
    }

    /// <summary>
    /// Aggregate progress for one job: overall counts in _completed and _total, per-id counts in
    /// _stateDetails.
    /// </summary>
    public class JobState
    {
        #region Data
        /// <summary>
        /// Has no setter; AddTargetIndex overwrites it on every call, so it holds the server id of
        /// the most recently added index.
        /// </summary>
        private int _serverId;
        private ActionType _actionType;
        private int _completed;
        private int _total;
        /// <summary>
        /// Keyed by bare id, so all four levels share one key space. If a server and a table both
        /// have id 1, they share one StateDetail, and AddTargetIndex adds 2 to its Total.
        /// </summary>
        private Dictionary<int, StateDetail> _stateDetails;
        #endregion

        public JobState()
        {
            _stateDetails = new Dictionary<int, StateDetail>();
        }

        #region Public accessors

        public int ServerId
        {
            get { return _serverId; }
        }

        public ActionType ActionType
        {
            get { return _actionType; }
            set { _actionType = value; }
        }

        public int Completed
        {
            get
            {
                return _completed;
            }
        }

        public int Total
        {
            get
            {
                return _total;
            }
        }

        #endregion

        #region Public Mutators

        /// <summary>
        /// Totals and detail entries are kept; only completed counters return to 0, so progress
        /// reads 0 of Total afterwards.
        /// </summary>
        public void ResetState()
        {
            foreach (var d in _stateDetails.Values)
            {
                d.Completed = 0;
            }
            _completed = 0;
        }

        #endregion

        /// <summary>
        /// Returns null for an id that AddTargetIndex never saw, because TryGetValue leaves the out
        /// value at its default.
        /// </summary>
        public StateDetail GetDetails(int targetId)
        {
            StateDetail targetState;
            _stateDetails.TryGetValue(targetId, out targetState);
            return targetState;
        }

        /// <summary>
        /// Adds one to the overall total and one to the entry of each of the four ids, creating
        /// entries on first sight. Example: two indexes in the same table give the table, database
        /// and server entries a Total of 2, each index entry a Total of 1, and _total 2.
        /// </summary>
        public void AddTargetIndex(Index targetIndex)
        {
            _total++;
            _serverId = targetIndex.ServerId;
            StateDetail i;
            // TryGetValue sets i to null when the key is missing; the null test that follows
            // depends on that.
            _stateDetails.TryGetValue(targetIndex.ServerId, out i);
            if (i == null)
            {
                i = new StateDetail();
                i.Id = targetIndex.ServerId;
                _stateDetails.Add(i.Id, i);
            }
            i.Total += 1;

            // i is reused for each level; TryGetValue overwrites it, so a previous level's entry
            // never leaks into this one.
            _stateDetails.TryGetValue(targetIndex.DatabaseId, out i);
            if (i == null)
            {
                i = new StateDetail();
                i.Id = targetIndex.DatabaseId;
                _stateDetails.Add(i.Id, i);
            }
            i.Total += 1;

            _stateDetails.TryGetValue(targetIndex.TableId, out i);
            if (i == null)
            {
                i = new StateDetail();
                i.Id = targetIndex.TableId;
                _stateDetails.Add(i.Id, i);
            }
            i.Total += 1;

            _stateDetails.TryGetValue(targetIndex.IndexId, out i);
            if (i == null)
            {
                i = new StateDetail();
                i.Id = targetIndex.IndexId;
                _stateDetails.Add(i.Id, i);
            }
            i.Total += 1;
        }

        /// <summary>
        /// Overall completion always rises by one. Per-id counters rise only for ids already
        /// registered, and nothing compares them with Total.
        /// </summary>
        public void MarkActionComplete(Index targetIndex)
        {
            _completed++;

            StateDetail i;
            _stateDetails.TryGetValue(targetIndex.ServerId, out i);
            if (i != null)
            {
                i.Completed += 1;
            }

            _stateDetails.TryGetValue(targetIndex.DatabaseId, out i);
            if (i != null)
            {
                i.Completed += 1;
            }

            _stateDetails.TryGetValue(targetIndex.TableId, out i);
            if (i != null)
            {
                i.Completed += 1;
            }

            _stateDetails.TryGetValue(targetIndex.IndexId, out i);
            if (i != null)
            {
                i.Completed += 1;
            }
        }
    }

    /// <summary>
    /// Plain counters for one id; JobState changes them in place through the returned reference.
    /// </summary>
    public class StateDetail
    {
        private int _id;
        public int Id { get { return _id; } set { _id = value; } }

        private int _completed;
        public int Completed { get { return _completed; } set { _completed = value; } }

        private int _total;
        public int Total { get { return _total; } set { _total = value; } }
    }

    

}
