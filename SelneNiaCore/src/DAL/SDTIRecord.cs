/*
 * Holds one node of a server, database, table, index and partition tree, whose kind is found by
 * which of ServerId, DatabaseId, TableId, IndexId or PartitionId equals its own Id. IsChildOf,
 * GetTypeString and GetChildTypeString test those kinds in that fixed order, so the first match
 * wins. The record also carries the authentication type, login name and password used to reach a
 * server. CopyConfiguration and Compare work only on those credential fields, and SDTIDal writes
 * them only for server nodes.
 */
using System;

namespace SelneNiaCore.DAL
{
	public class SDTIRecord
	{
		private int _id;
		private int _serverId;
		private int _databaseId;
		private int _tableId;
		private int _indexId;
		private int _partitionId;
		private int _sqlId;
		private ServerVersionType _serverVersion;
		private EngineEdition _engineEdition;
		private string _name;
		private string _schemaName;
		private bool _isSystem;
		private bool _isClustered;
		private bool _isAutomated;
		private int _analysisState;
		private int _authenticationType;
		private string _loginName;
		private string _password;

		/// <summary>
		/// Every id and AnalysisState start at -2000000001, so on a new record all ids equal Id and
		/// IsServer is true until the ids are set. Name, LoginName and Password stay null.
		/// SchemaName starts as "" so that ScopedName can read its Length.
		/// </summary>
		public SDTIRecord()
		{
			this._id				= -2000000001;
			this._serverId			= -2000000001;
			this._databaseId		= -2000000001;
			this._tableId			= -2000000001;
			this._indexId			= -2000000001;
			this._partitionId		= -2000000001;
			this._sqlId				= -2000000001;
			this._serverVersion		= ServerVersionType.Unknown;
			this._engineEdition		= EngineEdition.Unknown;
			this._schemaName		= "";
			this._analysisState		= -2000000001;
		}

		/// <summary>
		/// Copies every field, credentials included, for use by derived types. It reads copy's
		/// fields directly, so a null copy throws NullReferenceException.
		/// </summary>
		protected SDTIRecord(SDTIRecord copy)
		{
			this._id				= copy._id;
			this._serverId			= copy._serverId;
			this._databaseId		= copy._databaseId;
			this._tableId			= copy._tableId;
			this._indexId			= copy._indexId;
			this._partitionId		= copy._partitionId;
			this._sqlId				= copy._sqlId;
			this._serverVersion		= copy._serverVersion;
			this._engineEdition		= copy._engineEdition;
			this._name				= copy._name;
			this._schemaName		= copy._schemaName;
			this._isSystem			= copy._isSystem;
			this._isClustered		= copy._isClustered;
			this._isAutomated		= copy._isAutomated;
			this._analysisState		= copy._analysisState;
			this._authenticationType= copy._authenticationType;
			this._loginName			= copy._loginName;
			this._password			= copy._password;
		}

		public int Id
		{
			get	{ return this._id; }
			set { this._id = value; }
		}
		public int ServerId
		{
			get	{ return this._serverId; }
			set { this._serverId = value; }
		}
		public int DatabaseId
		{
			get	{ return this._databaseId; }
			set { this._databaseId = value; }
		}
		public int TableId
		{
			get	{ return this._tableId; }
			set { this._tableId = value; }
		}
		public int IndexId
		{
			get	{ return this._indexId; }
			set { this._indexId = value; }
		}
		public int PartitionId
		{
			get	{ return this._partitionId; }
			set { this._partitionId = value; }
		}
		public int SqlId
		{
			get	{ return this._sqlId; }
			set { this._sqlId = value; }
		}
		public ServerVersionType ServerVersion
		{
			get	{ return this._serverVersion; }
			set { this._serverVersion = value; }
		}
		public EngineEdition EngineEdition
		{
			get	{ return this._engineEdition; }
			set { this._engineEdition = value; }
		}
		public string Name
		{
			get	{ return this._name; }
			set { this._name = value; }
		}
		public string SchemaName
		{
			get	{ return this._schemaName; }
			set { this._schemaName = value; }
		}
		/// <summary>
		/// Only a table node gets a schema prefix, and only for a non-empty schema other than dbo:
		/// schema "sales", name "Orders" gives "sales.Orders", while schema "dbo" gives just
		/// "Orders".
		/// </summary>
		public virtual string ScopedName
		{
			get
			{
				// The Id test comes first, so for non-table nodes SchemaName is never read.
				if(this._tableId == this._id && this._schemaName.Length!= 0 && this._schemaName.CompareTo("dbo")!= 0)
					return string.Format("{0}.{1}", this._schemaName, this._name);
				else
					return this._name;
			}
		}

		public bool IsSystem
		{
			get	{ return this._isSystem; }
			set { this._isSystem = value; }
		}
		public bool IsClustered
		{
			get	{ return this._isClustered; }
			set { this._isClustered = value; }
		}
		public bool IsAutomated
		{
			get	{ return this._isAutomated; }
			set { this._isAutomated = value; }
		}
		public int AnalysisState
		{
			get	{ return this._analysisState; }
			set { this._analysisState = value; }
		}
		public int AuthenticationType
		{
			get	{ return this._authenticationType; }
			set { this._authenticationType = value; }
		}
		public string LoginName
		{
			get	{ return this._loginName; }
			set { this._loginName = value; }
		}
		public string Password
		{
			get	{ return this._password; }
			set { this._password = value; }
		}

		/// <summary>
		/// Copies the credentials.
		/// </summary>
		public void CopyConfiguration(SDTIRecord item)
		{
			CopyConfiguration(item, true);
		}
		/// <summary>
		/// Copies only the authentication type, login and password; nothing else in the record
		/// changes. With copyCredentials false the call does nothing.
		/// </summary>
		public void CopyConfiguration(SDTIRecord item, bool copyCredentials)
		{
			if(copyCredentials)
			{
				this._authenticationType = item._authenticationType;
				this._loginName = item._loginName;
				this._password = item._password;
			}
		}
		/// <summary>
		/// Two records match when their authentication types are equal. For any type other than 0,
		/// login name and password must also be equal (ordinal string equality); for type 0 both
		/// are ignored.
		/// </summary>
		public bool Compare(SDTIRecord item)
		{
			if(this._authenticationType != item._authenticationType)	return false;
			if(this._authenticationType != 0 &&
				(this._loginName != item._loginName || this._password != item._password))
					return false;
			return true;
		}

		/// <summary>
		/// Sort comparer by Name. If either argument is null it returns -1, even when both are
		/// null.
		/// </summary>
		public static int CompareName(SDTIRecord a, SDTIRecord b)
		{
			if(a == null || b == null)	return -1;
			return string.Compare(a.Name, b.Name);
		}

		/// <summary>
		/// A record is a server exactly when Id equals ServerId, and the other Is* checks follow
		/// the same pattern. More than one can be true at once, as on a new record, which is why
		/// callers test them in order.
		/// </summary>
		public bool IsServer()
		{
			bool rval = false;
			if(this.Id == this.ServerId)
			{
				rval = true;
			}
			return rval;
		}

		public bool IsDatabase()
		{
			bool rval = false;
			if(this.Id == this.DatabaseId)
			{
				rval = true;
			}
			return rval;
		}

		public bool IsTable()
		{
			bool rval = false;
			if(this.Id == this.TableId)
			{
				rval = true;
			}
			return rval;
		}

		public bool IsIndex()
		{
			bool rval = false;
			if(this.Id == this.IndexId)
			{
				rval = true;
			}
			return rval;
		}

		public bool IsPartition()
		{
			return (this.Id == this.PartitionId);
		}

		/// <summary>
		/// True when record is a higher kind of node than this one and shares the matching ancestor
		/// id. A server is never a child, and a node of the same kind as this one never counts as
		/// its parent.
		/// </summary>
		public bool IsChildOf(SDTIRecord record)
		{
			if(this.IsServer())
			{
				return false;
			}
			else if(this.IsDatabase())
			{
				if(record.IsServer() &&
					record.ServerId == this._serverId)
				{
					return true;
				}
			}
			else if(this.IsTable())
			{
				// Example: a table with DatabaseId 7 is a child of a database record whose Id and
				// DatabaseId are both 7.
				if((record.IsServer() && record.ServerId == this._serverId)
					||
					(record.IsDatabase() && record.DatabaseId == this._databaseId))
				{
					return true;
				}
			}
			else if(this.IsIndex())
			{
				if((record.IsServer() && record.ServerId == this._serverId)
					||
					(record.IsDatabase() && record.DatabaseId == this._databaseId)
					||
					(record.IsTable() && record.TableId == this._tableId))
				{
					return true;
				}
			}
			else
			{
				// Reached by any node that is none of server, database, table or index, which is
				// then checked against all four parent kinds.
				if((record.IsServer() && record.ServerId == this._serverId)
					||
					(record.IsDatabase() && record.DatabaseId == this._databaseId)
					||
					(record.IsTable() && record.TableId == this._tableId)
					||
					(record.IsIndex() && record.IndexId == this._indexId))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Authentication type 0 is treated as Windows and 1 as SQL. Any other value makes both
		/// checks false.
		/// </summary>
		public bool IsWindowsAuthentication()
		{
			return (this._authenticationType == 0);
		}

		public bool IsSqlAuthentication()
		{
			return (this._authenticationType == 1);
		}

		/// <summary>
		/// Names the kind one level below this node, e.g. "tables" for a database when plural is
		/// true. A partition, or a node of no known kind, gets String.Empty.
		/// </summary>
		public string GetChildTypeString(bool plural)
		{
			if(plural)
			{
				if(this.IsServer())
				{
					return "databases";
				}
				else if(this.IsDatabase())
				{
					return "tables";
				}
				else if(this.IsTable())
				{
					return "indexes";
				}
				else if(this.IsIndex())
				{
					return "partitions";
				}
			}
			else
			{
				if(this.IsServer())
				{
					return "database";
				}
				else if(this.IsDatabase())
				{
					return "table";
				}
				else if(this.IsTable())
				{
					return "index";
				}
				else if(this.IsIndex())
				{
					return "partition";
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// Names this node's own kind, singular or plural. String.Empty is returned when no Is*
		/// check matches.
		/// </summary>
		public string GetTypeString(bool plural)
		{
			if(plural)
			{
				if(this.IsServer())
				{
					return "servers";
				}
				else if(this.IsDatabase())
				{
					return "databases";
				}
				else if(this.IsTable())
				{
					return "tables";
				}
				else if(this.IsIndex())
				{
					return "indexes";
				}
				else if(this.IsPartition())
				{
					return "partitions";
				}
			}
			else
			{
				if(this.IsServer())
				{
					return "server";
				}
				else if(this.IsDatabase())
				{
					return "database";
				}
				else if(this.IsTable())
				{
					return "table";
				}
				else if(this.IsIndex())
				{
					return "index";
				}
				else if(this.IsPartition())
				{
					return "partition";
				}
			}
			return String.Empty;
		}
    }
}
