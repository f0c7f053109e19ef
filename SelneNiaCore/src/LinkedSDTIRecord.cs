/*
 * Keeps a record together with an AnalysisStateRecord so that analysis figures (page count,
 * fragmentation, density, record size, count time) are read and written through the record itself.
 * Setting AnalysisState or Id on this type also writes the value into the analysis record, which
 * keeps the two linked. ObjectType turns the record's Is* checks into a Sql.Level. Database adds a
 * server name to the linked record.
 */
using System;
using System.Data.SqlClient;
using BBS.TracerX;
using SelneNiaCore.DAL;

namespace SelneNiaCore
{
	/// <summary>
	/// DatabaseManage stammklasse der hirarchie .
	/// Ursprung für alle Serverdatenbankobjekte 
	/// sie wird als Grundklasse verwendet um 
	/// die Datenbankobjekte zu beschreiben.
	/// (Server, Datenbanken, Tabellen, Indexe
	/// Partitionen.
	/// Die Klasse verbindet Datenbankobjekte mit den
	/// Statuses Table, um schnelle Updates zu 
	/// ermöglichen
	/// </summary>
	public class LinkedSDTIRecord : SDTIRecord
	{
		/// <summary>
		/// Backing store for every analysis property below; each instance holds its own reference.
		/// </summary>
		protected AnalysisStateRecord _analysisState ;
		//Konstruktoren
		public LinkedSDTIRecord() : base() 
		{
			_analysisState = new AnalysisStateRecord() ;
		 }

		public LinkedSDTIRecord(LinkedSDTIRecord link) : base(link)
		{
            // Takes the result of Copy on the source's analysis state rather than sharing the
            // source's reference.
            _analysisState = link._analysisState.Copy();
		}

		/// <summary>
		/// Declared with new, so the analysis record is only updated when the setter is called
		/// through a LinkedSDTIRecord reference; a call through an SDTIRecord reference sets the
		/// base value alone.
		/// </summary>
		public new int AnalysisState
		{
			get { return base.AnalysisState ; }
			set 
			{
				base.AnalysisState = value ;
				_analysisState.Id = value ;
			}
		}

		/// <summary>
		/// Hides the base Id so that the record's Id is also stored as the analysis record's
		/// TargetItemId.
		/// </summary>
		public new int Id
		{
			get { return base.Id ; }
			set 
			{
				base.Id = value ;
				_analysisState.TargetItemId = value ;
			}
		}

		public Int64 CountPages
		{
            get { return _analysisState.CountPages ; }
			set { _analysisState.CountPages = value ; }
		}

		public double AvgFragPercent
		{
			get { return _analysisState.AvgFragPercent ; }
			set { _analysisState.AvgFragPercent = value ; }
		}

		public double AvgPageDensity
		{
            get { return _analysisState.AvgPageDensity ; }
			set { _analysisState.AvgPageDensity = value ; }
		}

        public double AvgRecordSize
        {
            get { return _analysisState.AvgRecordSize; }
            set { _analysisState.AvgRecordSize = value ; }
        }

		public DateTime WhenCounted
		{
			get { return _analysisState.WhenCounted ; }
			set { _analysisState.WhenCounted = value ; }
		}

		/// <summary>
		/// Daten mal wieder extrahieren
		/// </summary>
		/// <returns>kopie des AnalysisStateRecord</returns>
        public AnalysisStateRecord ExtractAnalysisState()
		{ 
            return _analysisState.Copy();
		}

		public Sql.Level ObjectType
		{
			get
			{
				// Checks run in this order and the first true one wins; a record matching none of
				// them reports Sql.Level.None.
				if (IsServer())
					return Sql.Level.Server ;
				else if (IsDatabase())
					return Sql.Level.Database ;
				else if (IsTable())
					return Sql.Level.Table ;
				else if (IsIndex())
					return Sql.Level.Index ;
				else if (IsPartition())
					return Sql.Level.Partition ;
				else
					return Sql.Level.None ;
			}
		}

        /// <summary>
        /// Keeps the given reference, so later changes the caller makes to item show through this
        /// record. The AnalysisState setter then stores item.Id in the base value. TargetItemId is
        /// left as item already has it.
        /// </summary>
        public void SetAnalysisState(AnalysisStateRecord item)
        {
            _analysisState = item ;
            AnalysisState = item.Id ;
        }
	}


	public class Database : LinkedSDTIRecord
	{
		string _serverName ;

		public string ServerName
		{
			get { return _serverName ; }
			set { _serverName = value ; }
		}

		public Database() : base()
		{
		}

	}

}
