/*
 * Holds one action's activity-log row: the ids linking it to its batch, target item and start and
 * finish analysis states, the action type, start and finish times, scheduling and escalation
 * flags, and the outcome with details. Action.BuildPreRunResults fills it before a run and
 * Action.Run completes it. The copy constructor duplicates every field.
 */
using System;

namespace SelneNiaCore.DAL
{
    /// <summary>
    /// Data structure class used for writing actions and their results to the activitylog table
    /// </summary>
    public class ActivityLogRecord
    {
        private int _id;
        private int _batchId;
        private int _targetItemId;
        private ActionType _actionType;
        private int _analysisStateStart;
        private int _analysisStateFinish;
        private DateTime _actualStart;
        private DateTime _actualFinish;
        private bool _isScheduled;
        private bool _isEscalation;
        private bool _success;
        private string _details;

        /// <summary>
        /// Marks a placeholder record; ActivityLog shows N/A names and a pending or in-progress
        /// result for it.
        /// </summary>
        private bool _dummyEntry;

        /// <summary>
        /// Integer ids start at -2000000001, the same sentinel Action returns for a missing policy
        /// or index id. Times default to DateTime.MinValue, Success to false and Details to null.
        /// </summary>
        public ActivityLogRecord()
        {
            _id = -2000000001;
            _batchId = -2000000001;
            _targetItemId = -2000000001;
            _analysisStateStart = -2000000001;
            _analysisStateFinish = -2000000001;
            _dummyEntry = false;
        }

        /// <summary>
        /// Copies field by field, including DummyEntry; log must not be null.
        /// </summary>
        public ActivityLogRecord(ActivityLogRecord log)
        {
            _id = log._id;
            _batchId = log._batchId;
            _targetItemId = log._targetItemId;
            _actionType = log._actionType;
            _analysisStateStart = log._analysisStateStart;
            _analysisStateFinish = log._analysisStateFinish;
            _actualStart = log._actualStart;
            _actualFinish = log._actualFinish;
            _isScheduled = log._isScheduled;
            _isEscalation = log._isEscalation;
            _success = log._success;
            _details = log._details;
            _dummyEntry = log._dummyEntry;
        }


        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public bool DummyEntry
        {
            get { return _dummyEntry; }
            set { _dummyEntry = value; }
        }

        public int BatchId
        {
            get { return _batchId; }
            set { _batchId = value; }
        }

        public int TargetItemId
        {
            get { return _targetItemId; }
            set { _targetItemId = value; }
        }

        public ActionType ActionType
        {
            get { return _actionType; }
            set { _actionType = value; }
        }

        public int AnalysisStateStart
        {
            get { return _analysisStateStart; }
            set { _analysisStateStart = value; }
        }

        /// <summary>
        /// Action.Run sets this to the id of the last analysis state it applied, and it keeps the
        /// sentinel when none is applied.
        /// </summary>
        public int AnalysisStateFinish
        {
            get { return _analysisStateFinish; }
            set { _analysisStateFinish = value; }
        }

        public DateTime ActualStart
        {
            get { return _actualStart; }
            set { _actualStart = value; }
        }

        public DateTime ActualFinish
        {
            get { return _actualFinish; }
            set { _actualFinish = value; }
        }

        public bool IsScheduled
        {
            get { return _isScheduled; }
            set { _isScheduled = value; }
        }

        public bool IsEscalation
        {
            get { return _isEscalation; }
            set { _isEscalation = value; }
        }

        public bool Success
        {
            get { return _success; }
            set { _success = value; }
        }

        public string Details
        {
            get { return _details; }
            set { _details = value; }
        }
    }
}
