using System;
using System.Data;
using System.Data.SqlClient;

namespace SelneNiaCore.DAL
{
  public class ToDoDal
  {
    private const string DELETE_AllToDo = "p_DeleteAllToDo";
    private const string DELETE_ToDo    = "p_DeleteToDo";
    private const string INSERT_ToDo    = "p_InsertToDo";

    public static bool InsertToDo(ToDoRecord item, string connectionString)
    {
      if (item == null)
      {
        throw new ArgumentNullException("item");
      }
      if (connectionString == null)
      {
        throw new ArgumentNullException("connectionString");
      }

      using (SqlConnection conn = new SqlConnection(connectionString))
      {
        conn.Open();
        return InsertToDo(item, conn);
      }
    }

    /// <summary>
    /// Checks item again, because this overload can be called directly with a caller-owned
    /// connection.
    /// </summary>
    public static bool InsertToDo(ToDoRecord item, SqlConnection connection)
    {
      if (item == null)
      {
        throw new ArgumentNullException("item");
      }

      GeneralDal.ValidateConnection(connection);
      using (SqlCommand cmd = new SqlCommand(INSERT_ToDo, connection))
      {
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
        cmd.Parameters.Add("@TargetItemID", SqlDbType.Int).Value = item.TargetItemId;
        cmd.Parameters.Add("@DetectedOn", SqlDbType.DateTime).Value = item.DetectedOn;
        cmd.Parameters.Add("@Problem", SqlDbType.Int).Value = item.Problem;
        cmd.Parameters.Add("@RecommendedAction", SqlDbType.Int).Value = item.RecommendedAction;
        cmd.Parameters.Add("@idPolicy", SqlDbType.Int).Value = item.IdPolicy;

        // The procedure's first returned value is taken as the new id. Only a Decimal result is
        // accepted: it is stored in item.Id and gives true. Null, DBNull or any other type leaves
        // Id unchanged and gives false, and a Decimal outside the int range throws
        // OverflowException.
        object o = cmd.ExecuteScalar();
        if (o is Decimal)
        {
          item.Id = Decimal.ToInt32((Decimal)o);
          return true;
        }
      }
      return false;
    }

    public static int DeleteToDo(int targetItemId, string connectionString)
    {
      if (connectionString == null)
      {
        throw new ArgumentNullException("connectionString");
      }

      using (SqlConnection conn = new SqlConnection(connectionString))
      {
        conn.Open();
        return DeleteToDo(targetItemId, conn);
      }
    }

    /// <summary>
    /// Deletes by target item id, not by the to-do row's own Id, and returns the affected row count
    /// reported by ExecuteNonQuery.
    /// </summary>
    public static int DeleteToDo(int targetItemId, SqlConnection connection)
    {
      GeneralDal.ValidateConnection(connection);

      using (SqlCommand cmd = new SqlCommand(DELETE_ToDo, connection))
      {
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
        cmd.Parameters.Add("@TargetItemID", SqlDbType.Int).Value = targetItemId;
        return cmd.ExecuteNonQuery();
      }
    }

    public static int DeleteAllToDo(string connectionString)
    {
      if (connectionString == null)
      {
        throw new ArgumentNullException("connectionString");
      }

      using (SqlConnection conn = new SqlConnection(connectionString))
      {
        conn.Open();
        return DeleteAllToDo(conn);
      }
    }

    /// <summary>
    /// Takes no parameters; what it removes is decided entirely by p_DeleteAllToDo.
    /// </summary>
    public static int DeleteAllToDo(SqlConnection connection)
    {
      GeneralDal.ValidateConnection(connection);

      using (SqlCommand cmd = new SqlCommand(DELETE_AllToDo, connection))
      {
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
        return cmd.ExecuteNonQuery();
      }
    }
  }
}
