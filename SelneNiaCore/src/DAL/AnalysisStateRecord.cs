/*
 * Holds one measured analysis state for a target item as mutable fields behind property wrappers,
 * with two ways of copying it.
 */
namespace SelneNiaCore.DAL
{
	using System;

	public class AnalysisStateRecord
	{
		int _id;
		int _targetItemId;
		DateTime _whenCounted;
		double _avgFragPercent;
		double _avgPages;
		double _avgPageDensity;
		double _avgRecordSize;
		long _countPages;		
		/// <summary>
		/// Public field with no property; the shallow clone carries it, but Copy(record) leaves it
		/// unchanged.
		/// </summary>
		public int previousStateId = 0;

		/// <summary>
		/// Ids start at -2000000001, the four averages at -1, WhenCounted at the current UTC time,
		/// and CountPages and previousStateId at 0.
		/// </summary>
		public AnalysisStateRecord()
		{
			this._id = -2000000001;
			this._targetItemId = -2000000001;
			this._whenCounted = DateTime.UtcNow;
			this._avgFragPercent = -1;
			this._avgPages = -1;
			this._avgPageDensity = -1;
			this._avgRecordSize = -1;
		}

		public int Id { get { return this._id; } set { this._id = value; } }
		public int TargetItemId { get { return this._targetItemId; } set { this._targetItemId = value; } }
		public DateTime WhenCounted { get { return this._whenCounted; } set { this._whenCounted = value; } }
		public double AvgFragPercent { get { return this._avgFragPercent; } set { this._avgFragPercent = value; } }
		public double AvgPages { get { return this._avgPages; } set { this._avgPages = value; } }
		public double AvgPageDensity { get { return this._avgPageDensity; } set { this._avgPageDensity = value; } }
		public double AvgRecordSize { get { return this._avgRecordSize; } set { this._avgRecordSize = value; } }
		public long CountPages { get { return this._countPages; } set { this._countPages = value; } }

		public AnalysisStateRecord Copy()
		{
			// MemberwiseClone copies every field, previousStateId included; all fields are value
			// types, so the clone shares nothing with the original.
			return (AnalysisStateRecord)this.MemberwiseClone();
		}

		/// <summary>
		/// Overwrites this instance's eight backing fields from record; a null record throws
		/// NullReferenceException on the first read.
		/// </summary>
		public virtual void Copy(AnalysisStateRecord record)
		{
			this._avgFragPercent = record._avgFragPercent;
			this._avgPageDensity = record._avgPageDensity;
			this._avgPages = record._avgPages;
			this._avgRecordSize = record._avgRecordSize;
			this._countPages = record._countPages;
			this._id = record._id;
			this._targetItemId = record._targetItemId;
			this._whenCounted = record._whenCounted;
		}
	}
		
}
