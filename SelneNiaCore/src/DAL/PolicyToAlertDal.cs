/*
 * Reads, deletes and scripts the alert settings attached to a policy. GetRecords runs a stored
 * procedure and builds one PolicyToAlertRecord per row by column position. DeleteByPolicyId
 * removes all of a policy's rows, and BuildInsertStatement renders one record back as exec text.
 * PolicyToAlertRecords adds lookup by alert id, and the static Match helpers compare records field
 * by field, so a caller can tell whether two sets of settings differ.
 */
namespace SelneNiaCore.DAL
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Data;
	using System.Data.SqlClient;

	using SelneNiaCore.Alerting;

	public class PolicyToAlertDal
	{
		const string DELETE_PolicyToAlertByPolicyId = "p_DeletePolicyToAlertByPolicyId";
		const string INSERT_PolicyToAlert = "p_InsertPolicyToAlert";
		const string GET_PolicyToAlertByPolicyId = "p_GetPolicyToAlertByPolicyId";

		public static PolicyToAlertRecords GetRecords(int policyId, string connectionString)
		{
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();

				return GetRecords(policyId, conn);
			}
		}

		public static PolicyToAlertRecords GetRecords(int policyId, SqlConnection connection)
		{
			PolicyToAlertRecords rtn = new PolicyToAlertRecords();

			GeneralDal.ValidateConnection(connection);

			using (SqlCommand cmnd = new SqlCommand(GET_PolicyToAlertByPolicyId, connection))
			{
				cmnd.CommandType = CommandType.StoredProcedure;
				cmnd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
				cmnd.Parameters.Add("@idPolicy", SqlDbType.Int).Value = policyId;

				using (SqlDataReader reader = cmnd.ExecuteReader())
				{
					while (reader.Read())
					{
						rtn.Add(new PolicyToAlertRecord(reader));
					}
				}
			}

			// No rows yields null rather than an empty collection, so callers must check for null
			// before using Count or GetAlert.
			if (rtn.Count > 0)
			{
				return rtn;
			}
			return null;
		}

		public static int DeleteByPolicyId(int idPolicy, string connectionString)
		{
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();

				return DeleteByPolicyId(idPolicy, conn);
			}
		}

		public static int DeleteByPolicyId(int idPolicy, SqlConnection connection)
		{
			GeneralDal.ValidateConnection(connection);

			using (SqlCommand cmnd = new SqlCommand(DELETE_PolicyToAlertByPolicyId, connection))
			{
				cmnd.CommandType = CommandType.StoredProcedure;
				cmnd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
				cmnd.Parameters.Add("@idPolicy", SqlDbType.Int).Value = idPolicy;

				return cmnd.ExecuteNonQuery();
			}
		}

		#region Sql Statement Builders

		public static string BuildInsertStatement(PolicyToAlertRecord item)
		{
			if (item == null) { throw new ArgumentNullException("item"); }

			// The alert id is written as its integer value and the booleans as 1 or 0. A null
			// Value becomes an unquoted NULL; any other value is wrapped in single quotes with
			// embedded quotes doubled, so it's becomes 'it''s'.
			return string.Format("exec {0} {1},{2},{3},{4},{5}",
				INSERT_PolicyToAlert,
				item.idPolicy,
				(int)item.idAlert,
				item.Email ? 1 : 0,
				item.EventLog ? 1 : 0,
				item.Value == null ? "NULL" : "'" + item.Value.Replace("'", "''") + "'");
		}
		#endregion
	}

	public class PolicyToAlertRecords : List<PolicyToAlertRecord>
	{
		internal PolicyToAlertRecord GetAlert(AlertId alertId)
		{
			// Returns the first record with that alert id, or null when none matches.
			return this.Find(delegate(PolicyToAlertRecord rec) { return rec.idAlert == alertId; });
		}
	}

	public class PolicyToAlertRecord
	{
		int _idPolicy;
		AlertId _idAlert;
		bool _eventLog;
		bool _email;
		string _value;

		private PolicyToAlertRecord()
		{
		}

		/// <summary>
		/// Columns are read by position in the order policy id, alert id, email, event log, value,
		/// so the procedure's result columns must keep that order.
		/// </summary>
		public PolicyToAlertRecord(SqlDataReader reader)
		{
			int ord = 0;

			this._idPolicy = SQLHelpers.GetInt32(reader, ord++);
			this._idAlert = (AlertId)SQLHelpers.GetInt32(reader, ord++);
			this._email = SQLHelpers.GetBoolean(reader, ord++);
			this._eventLog = SQLHelpers.GetBoolean(reader, ord++);
			this._value = SQLHelpers.GetString(reader, ord++);
		}

		/// <summary>
		/// Starts with both notifications off and the alert's default value.
		/// </summary>
		public PolicyToAlertRecord(int idPolicy, MapAlertToId_s alert)
		{
			this._idPolicy = idPolicy;
			this._idAlert = alert.ID;
			this._eventLog = false;
			this._email = false;
			this._value = alert.DefaultValue;
		}

		public PolicyToAlertRecord(PolicyToAlertRecord rec)
		{
			this._idPolicy = rec._idPolicy;
			this._idAlert = rec._idAlert;
			this._eventLog = rec._eventLog;
			this._email = rec._email;
			this._value = rec._value;
		}

		public int idPolicy { get { return _idPolicy; } set { _idPolicy = value; } }
		public AlertId idAlert { get { return _idAlert; } set { _idAlert = value; } }

		public string Name
		{
			get
			{
				// The mapped name is used as a format string, so a {0} placeholder in it is filled
				// with Value; a null Value fills it with an empty string.
				return string.Format(AlertMap.GetName(_idAlert), _value);
			}
		}
		public string Value { get { return _value; } set { _value = value; } }
		public bool EventLog { get { return _eventLog; } set { _eventLog = value; } }
		public bool Email { get { return _email; } set { _email = value; } }


		public static bool Match(PolicyToAlertRecord check1, PolicyToAlertRecord check2)
		{
			if (check1 == null || check2 == null) return false;
			if (check1.idPolicy != check2.idPolicy) return false;
			if (check1.idAlert != check2.idAlert) return false;
			// String != compares contents ordinally, and two null values count as equal.
			if (check1.Value != check2.Value) return false;
			if (check1.EventLog != check2.EventLog) return false;
			if (check1.Email != check2.Email) return false;

			return true;
		}

		public static bool MatchAlerts(PolicyToAlertRecords alerts1, PolicyToAlertRecords alerts2)
		{
			// Two null collections also return false. Each item in alerts1 only needs some match
			// in alerts2, with no pairing, so duplicates are not counted: [A, A, B] and [A, B, B]
			// match because the counts are equal and every item of the first finds an equal item.
			if (alerts1 == null || alerts2 == null) return false;
			if (alerts1.Count != alerts2.Count) return false;

			foreach (PolicyToAlertRecord item1 in alerts1)
			{
				bool matchFound = false;

				foreach (PolicyToAlertRecord item2 in alerts2)
				{
					if (Match(item1, item2))
					{
						matchFound = true;
						break;
					}
				}

				if (!matchFound) return false;
			}

			return true;
		}
	}
}
