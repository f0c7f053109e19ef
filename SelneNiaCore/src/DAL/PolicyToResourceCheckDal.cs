/*
 * Reads, deletes and scripts the resource-check settings attached to a policy, in the same pattern
 * as the alert mapping. A stored-procedure read yields one PolicyToResourceCheckRecord per row, a
 * delete clears a policy's rows, and BuildInsertStatement renders one record as exec text. Records
 * can also be built from a ResourceCheck, and the static Match helpers compare them field by field
 * to detect changes between two sets.
 */
namespace SelneNiaCore.DAL
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Data;
	using System.Data.SqlClient;

	using SelneNiaCore.ResourceCheck;

	public class PolicyToResourceCheckDal
	{
		const string DELETE_PolicyToResourceCheckByPolicyId = "p_DeletePolicyToResourceCheckByPolicyId";
		const string INSERT_PolicyToResourceCheck = "p_InsertPolicyToResourceCheck";
		const string GET_PolicyToResourceCheckByPolicyId = "p_GetPolicyToResourceCheckByPolicyId";

		public static PolicyToResourceCheckRecords GetRecords(int policyId, string connectionString)
		{
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();

				return GetRecords(policyId, conn);
			}
		}

		public static PolicyToResourceCheckRecords GetRecords(int policyId, SqlConnection connection)
		{
			PolicyToResourceCheckRecords rtn = new PolicyToResourceCheckRecords();

			GeneralDal.ValidateConnection(connection);

			using (SqlCommand cmnd = new SqlCommand(GET_PolicyToResourceCheckByPolicyId, connection))
			{
				cmnd.CommandType = CommandType.StoredProcedure;
				cmnd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
				cmnd.Parameters.Add("@idPolicy", SqlDbType.Int).Value = policyId;

				using (SqlDataReader reader = cmnd.ExecuteReader())
				{
					while (reader.Read())
					{
						rtn.Add(new PolicyToResourceCheckRecord(reader));
					}
				}
			}

			// An empty result gives null, not an empty list.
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

			using (SqlCommand cmnd = new SqlCommand(DELETE_PolicyToResourceCheckByPolicyId, connection))
			{
				cmnd.CommandType = CommandType.StoredProcedure;
				cmnd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
				cmnd.Parameters.Add("@idPolicy", SqlDbType.Int).Value = idPolicy;

				return cmnd.ExecuteNonQuery();
			}
		}

		#region Sql Statement Builders

		public static string BuildInsertStatement(PolicyToResourceCheckRecord item)
		{
			if (item == null) { throw new ArgumentNullException("item"); }

			// Argument order here is policy, check, comparison, enabled, value, unique index,
			// which differs from the column order the reader constructor expects. Value is always
			// quoted, with embedded quotes doubled; string.Format renders a null argument as
			// empty, so a null Value is written as '' rather than NULL.
			return string.Format("exec {0} {1},{2},{3},{4},'{5}', {6}",
				INSERT_PolicyToResourceCheck,
				item.idPolicy,
				item.idResourceCheck,
				item.Comparison,
				item.IsEnabled ? 1 : 0,
				item.Value == null ? null : item.Value.Replace("'", "''"),
				item.UniqueIndex);
		}
		#endregion
	}

	/// <summary>
	/// A plain list; unlike the alert collection, it has no lookup helper.
	/// </summary>
	public class PolicyToResourceCheckRecords : List<PolicyToResourceCheckRecord>
	{ }

	public class PolicyToResourceCheckRecord
	{
		int _idPolicy;
		int _idResourceCheck;
		byte _comparison;
		bool _isEnabled;
		string _value;
		int _uniqueIndex;

		private PolicyToResourceCheckRecord()
		{
		}

		/// <summary>
		/// Reads by position: policy id, check id, enabled, comparison, value, unique index. The
		/// enabled flag comes before the comparison byte here, the reverse of the insert text.
		/// </summary>
		public PolicyToResourceCheckRecord(SqlDataReader reader)
		{
			int ord = 0;

			this._idPolicy = SQLHelpers.GetInt32(reader, ord++);
			this._idResourceCheck = SQLHelpers.GetInt32(reader, ord++);
			this._isEnabled = SQLHelpers.GetBoolean(reader, ord++);
			this._comparison = SQLHelpers.GetByte(reader, ord++);
			this._value = SQLHelpers.GetString(reader, ord++);
			this._uniqueIndex = SQLHelpers.GetInt32(reader, ord++);
		}

		/// <summary>
		/// Copies the check's current settings, so later changes to check are not reflected in this
		/// record.
		/// </summary>
		public PolicyToResourceCheckRecord(int idPolicy, ResourceCheck check)
		{
			_idPolicy = idPolicy;
			_idResourceCheck = check.ID;
			_isEnabled = check.IsEnabled;
			_comparison = check.ComparisonId;
			_value = check.Value;
			_uniqueIndex = check.UniqueIndex;
		}

		public int idPolicy { get { return _idPolicy; } set { _idPolicy = value; } }
		public int idResourceCheck { get { return _idResourceCheck; } set { _idResourceCheck = value; } }

		public string Name
		{
			get {
				// The stored int is cast to ResourceCheckId without a range check, so an id with
				// no enum member is still passed to GetName.
				return ResourceCheckMap.GetName((ResourceCheckId)_idResourceCheck);
			}
		}

		public string ComparisonName
		{
			get
			{
				// The comparison byte is cast to ResourceCheckComparison in the same way.
				return ResourceCheckMap.GetName((ResourceCheckComparison)_comparison);
			}
		}

		public byte Comparison { get { return _comparison; } set { _comparison = value; } }
		
		public string Value { get { return _value; } set { _value = value; } }
		public int UniqueIndex { get { return _uniqueIndex; } set { _uniqueIndex = value; } }
		public bool IsEnabled { get { return _isEnabled; } set { this._isEnabled = value; } }

		public static bool Match(PolicyToResourceCheckRecord check1, PolicyToResourceCheckRecord check2)
		{
			if (check1 == null || check2 == null) return false;
			if (check1.idPolicy != check2.idPolicy) return false;
			if (check1.idResourceCheck != check2.idResourceCheck) return false;
			if (check1.Comparison != check2.Comparison) return false;
			// Value is compared by content, and Comparison and UniqueIndex both take part, so two
			// entries for the same check that differ only in UniqueIndex do not match.
			if (check1.Value != check2.Value) return false;
			if (check1.UniqueIndex != check2.UniqueIndex) return false;
			if (check1.IsEnabled != check2.IsEnabled) return false;

			return true;
		}

		public static bool MatchResourceChecks(PolicyToResourceCheckRecords policyResourceChecks1, PolicyToResourceCheckRecords policyResourceChecks2)
		{
			// Same rules as the alert comparison: null on either side returns false, the counts
			// must be equal, and each item of the first list only needs some equal item in the
			// second, so duplicates are not paired off.
			if (policyResourceChecks1 == null || policyResourceChecks2 == null) return false;
			if (policyResourceChecks1.Count != policyResourceChecks2.Count) return false;

			foreach (PolicyToResourceCheckRecord item1 in policyResourceChecks1)
			{
				bool matchFound = false;

				foreach (PolicyToResourceCheckRecord item2 in policyResourceChecks2)
				{
					if (PolicyToResourceCheckRecord.Match(item1, item2))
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
