// Stand-in for SQL Server: catalog views, DMVs, built-in functions, system procedures and DBCC, all computed from the
// databases the stand-in holds and from its own sessions.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SQLitePCL;

namespace SqlServerStandIn
{
    /// <summary>
    /// Answers SQL Server's catalog views, DMVs, system procedures, DBCC commands and built-in
    /// functions by computing rows from its own SQLite-backed databases and its sessions. Catalog
    /// views and dm_db_index_physical_stats are written into temp tables through Fill, and the
    /// table name is returned for the caller's query to read. System procedures and DBCC send their
    /// rows straight to the client through SendRows. T-SQL built-ins are registered on the SQLite
    /// connection as tsql_* callbacks, which convert SQLite values to CLR objects and back. Many
    /// values are fixed rather than read from real server state.
    /// </summary>
    public static class Catalog
    {
        /// <summary>Materializes a catalog view into a temp table and returns its name.</summary>
        public static string View(Session s, string db, string name) => s.MaterializeView(db, name);
        public static string Function(Session s, string name, List<object> args) => s.MaterializeFunction(name, args);
    }

    public sealed partial class Session
    {
        static readonly string[] TypeNames = { "bigint", "binary", "bit", "char", "date", "datetime", "datetime2", "datetimeoffset", "decimal", "float", "image", "int", "money", "nchar", "ntext", "numeric", "nvarchar", "real", "smalldatetime", "smallint", "smallmoney", "sql_variant", "sysname", "text", "time", "timestamp", "tinyint", "uniqueidentifier", "varbinary", "varchar", "xml" };
        static readonly int[] TypeIds = { 127, 173, 104, 175, 40, 61, 42, 43, 106, 62, 34, 56, 60, 239, 99, 108, 231, 59, 58, 52, 122, 98, 231, 35, 41, 189, 48, 36, 165, 167, 241 };

        static int TypeId(string name) { int i = Array.IndexOf(TypeNames, name); return i < 0 ? 231 : TypeIds[i]; }

        string Fill(string name, string columns, IEnumerable<object[]> rows)
        {
            Run($"DROP TABLE IF EXISTS temp.{Q(name)}");
            Run($"CREATE TABLE temp.{Q(name)} ({columns})");
            int n = columns.Split(',').Length;
            string ins = $"INSERT INTO temp.{Q(name)} VALUES ({string.Join(",", Enumerable.Range(0, n).Select(i => "@p" + i))})";
            foreach (var r in rows)
            {
                var args = new Dictionary<string, object>();
                for (int i = 0; i < n; i++) args["@p" + i] = i < r.Length ? r[i] : null;
                Run(ins, args);
            }
            return name;
        }

        int DbId(string db) => S.Databases().FirstOrDefault(d => d.name.Equals(db, StringComparison.OrdinalIgnoreCase)).id;

        List<object[]> Objects(string schema) => Rows($"SELECT name, object_id, schema_id, parent_object_id, type, create_date, modify_date, definition FROM {schema}.__objects");

        static string TypeDesc(string t) => t.Trim() switch { "U" => "USER_TABLE", "P" => "SQL_STORED_PROCEDURE", "V" => "VIEW", "PK" => "PRIMARY_KEY_CONSTRAINT", "UQ" => "UNIQUE_CONSTRAINT", _ => "OBJECT" };

        /// <summary>One leaf-level summary per index of a table: pages, out-of-order pages, bytes and rows.</summary>
        IEnumerable<(long oid, string table, IndexInfo ix, Layout layout)> AllLayouts(string schema, long? onlyObject)
        {
            foreach (var t in Rows($"SELECT object_id, name FROM {schema}.__objects WHERE type='U'" + (onlyObject != null ? $" AND object_id={onlyObject}" : "")))
            {
                long oid = Convert.ToInt64(t[0]); string table = (string)t[1];
                var all = Indexes(schema, oid);
                foreach (var ix in all) yield return (oid, table, ix, GetLayout(schema, table, oid, ix, all));
            }
        }

        public string MaterializeView(string db, string name)
        {
            string schema = DbSchema(db);
            string canon = schema == "temp" ? "tempdb" : schema.Trim('"');
            int dbid = DbId(canon);
            string local = canon + "." + name;
            switch (name)
            {
                case "sys.objects": case "sys.tables": case "sys.procedures": case "sys.views": case "sys.all_objects": case "sys.sysobjects":
                    {
                        string filter = name switch { "sys.tables" => "U", "sys.procedures" => "P", "sys.views" => "V", _ => null };
                        var rows = Objects(schema).Where(r => filter == null || ((string)r[4]).Trim() == filter).ToList();
                        if (name == "sys.sysobjects")
                            return Fill(local, "name NVARCHAR(128), id INT, xtype CHAR(2), uid SMALLINT, parent_obj INT, crdate DATETIME, type CHAR(2)",
                                rows.Select(r => new[] { r[0], r[1], r[4], 1L, r[3], r[5], r[4] }));
                        return Fill(local, "name NVARCHAR(128), object_id INT, principal_id INT, schema_id INT, parent_object_id INT, type CHAR(2), type_desc NVARCHAR(60), create_date DATETIME, modify_date DATETIME, is_ms_shipped BIT, is_published BIT, is_schema_published BIT, lob_data_space_id INT, is_replicated BIT, has_replication_filter BIT, is_tracked_by_cdc BIT, uses_ansi_nulls BIT",
                            rows.Select(r => new[] { r[0], r[1], null, r[2], r[3], r[4], TypeDesc((string)r[4]), r[5], r[6], 0L, 0L, 0L, 0L, 0L, 0L, 0L, 1L }));
                    }
                case "sys.schemas":
                    // Always returns the same four schemas. SQL Server's sys.schemas also lists
                    // the fixed database-role schemas, such as db_owner, and any schemas users
                    // have created.
                    return Fill(local, "name NVARCHAR(128), schema_id INT, principal_id INT", new[] { new object[] { "dbo", 1L, 1L }, new object[] { "guest", 2L, 2L }, new object[] { "INFORMATION_SCHEMA", 3L, 3L }, new object[] { "sys", 4L, 4L } });
                case "sys.indexes": case "sys.sysindexes": case "sys.partitions": case "sys.dm_db_partition_stats": case "sys.allocation_units": case "sys.stats":
                    {
                        var rows = new List<object[]>();
                        foreach (var (oid, table, ix, l) in AllLayouts(schema, null))
                        {
                            long records = l.Pages.Sum(p => (long)p.Rows.Count);
                            long pid = oid * 1000 + ix.Id;
                            switch (name)
                            {
                                case "sys.indexes":
                                    rows.Add(new object[] { oid, ix.Name, (long)ix.Id, (long)ix.Type, ix.Type switch { 0 => "HEAP", 1 => "CLUSTERED", _ => "NONCLUSTERED" }, ix.Unique ? 1L : 0L, 1L, 0L, ix.Pk ? 1L : 0L, ix.Unique && !ix.Pk && ix.SqliteName == null ? 1L : 0L, (long)ix.FillFactor, ix.Pad ? 1L : 0L, 0L, 0L, 1L, 1L, 0L });
                                    break;
                                case "sys.sysindexes":
                                    rows.Add(new object[] { oid, (long)ix.Id, ix.Name ?? table, records, (long)l.Pages.Count, (long)l.Pages.Count, (long)l.Pages.Count, (long)ix.FillFactor, (long)ix.Cols.Count, (long)(ix.Type == 1 ? 16 : 0) });
                                    break;
                                case "sys.partitions":
                                    rows.Add(new object[] { pid, oid, (long)ix.Id, 1L, pid, records, 0L, "NONE" });
                                    break;
                                case "sys.dm_db_partition_stats":
                                    rows.Add(new object[] { pid, oid, (long)ix.Id, 1L, (long)l.Pages.Count, (long)l.Pages.Count, (long)l.Pages.Count, records });
                                    break;
                                case "sys.allocation_units":
                                    rows.Add(new object[] { pid, 1L, "IN_ROW_DATA", pid, 1L, (long)l.Pages.Count, (long)l.Pages.Count, (long)l.Pages.Count });
                                    break;
                                case "sys.stats":
                                    if (ix.Id > 0) rows.Add(new object[] { oid, ix.Name, (long)ix.Id, 0L, 0L, 0L, ix.StatsDate });
                                    break;
                            }
                        }
                        return name switch
                        {
                            "sys.indexes" => Fill(local, "object_id INT, name NVARCHAR(128), index_id INT, type TINYINT, type_desc NVARCHAR(60), is_unique BIT, data_space_id INT, ignore_dup_key BIT, is_primary_key BIT, is_unique_constraint BIT, fill_factor TINYINT, is_padded BIT, is_disabled BIT, is_hypothetical BIT, allow_row_locks BIT, allow_page_locks BIT, has_filter BIT", rows),
                            "sys.sysindexes" => Fill(local, "id INT, indid SMALLINT, name NVARCHAR(128), rowcnt BIGINT, dpages INT, reserved INT, used INT, OrigFillFactor TINYINT, keycnt SMALLINT, status INT", rows),
                            "sys.partitions" => Fill(local, "partition_id BIGINT, object_id INT, index_id INT, partition_number INT, hobt_id BIGINT, rows BIGINT, data_compression TINYINT, data_compression_desc NVARCHAR(60)", rows),
                            "sys.dm_db_partition_stats" => Fill(local, "partition_id BIGINT, object_id INT, index_id INT, partition_number INT, in_row_data_page_count BIGINT, used_page_count BIGINT, reserved_page_count BIGINT, row_count BIGINT", rows),
                            "sys.allocation_units" => Fill(local, "allocation_unit_id BIGINT, type TINYINT, type_desc NVARCHAR(60), container_id BIGINT, data_space_id INT, total_pages BIGINT, used_pages BIGINT, data_pages BIGINT", rows),
                            _ => Fill(local, "object_id INT, name NVARCHAR(128), stats_id INT, auto_created BIT, user_created BIT, no_recompute BIT, last_updated DATETIME", rows)
                        };
                    }
                case "sys.columns": case "sys.syscolumns": case "sys.index_columns": case "information_schema.columns":
                    {
                        var rows = new List<object[]>();
                        foreach (var t in Rows($"SELECT object_id, name, identity_col FROM {schema}.__objects WHERE type IN ('U','V')"))
                        {
                            long oid = Convert.ToInt64(t[0]);
                            var cols = Rows($"PRAGMA {schema}.table_info({Q((string)t[1])})");
                            if (name == "sys.index_columns")
                            {
                                foreach (var ix in Indexes(schema, oid))
                                    for (int k = 0; k < ix.Cols.Count; k++)
                                    {
                                        int colId = cols.FindIndex(c => ((string)c[1]).Equals(ix.Cols[k], StringComparison.OrdinalIgnoreCase)) + 1;
                                        rows.Add(new object[] { oid, (long)ix.Id, (long)(k + 1), (long)colId, (long)(k + 1), 0L, ix.Desc.Count > k && ix.Desc[k] ? 1L : 0L, 0L });
                                    }
                                continue;
                            }
                            for (int i = 0; i < cols.Count; i++)
                            {
                                var c = cols[i];
                                var type = SqlType.Parse((string)c[2]) ?? SqlType.NVarChar;
                                bool ident = ((string)c[1]).Equals(t[2] as string, StringComparison.OrdinalIgnoreCase);
                                long maxLen = type.Length < 0 ? -1 : type.IsChar ? (type.Name.StartsWith("n") ? 2 : 1) * type.Length : type.IsBinary ? type.Length : type.FixedSize;
                                // TABLE_SCHEMA is always dbo here, whereas SQL Server reports each
                                // column's actual table schema.
                                if (name == "information_schema.columns")
                                    rows.Add(new object[] { canon, "dbo", t[1], c[1], (long)(i + 1), c[4], Convert.ToInt64(c[3]) == 0 && !ident ? "YES" : "NO", type.Name, type.IsChar || type.IsBinary ? (object)(long)type.Length : null, type.IsNumeric ? (object)(long)type.Precision : null, type.IsNumeric ? (object)(long)type.Scale : null });
                                else if (name == "sys.syscolumns")
                                    rows.Add(new object[] { c[1], oid, (long)TypeId(type.Name), maxLen, (long)(i + 1) });
                                else
                                    rows.Add(new object[] { oid, c[1], (long)(i + 1), (long)TypeId(type.Name), (long)TypeId(type.Name), maxLen, (long)type.Precision, (long)type.Scale, Convert.ToInt64(c[3]) == 0 && !ident ? 1L : 0L, ident ? 1L : 0L, 0L, type.IsChar ? "Latin1_General_CI_AS" : null });
                            }
                        }
                        return name switch
                        {
                            "sys.index_columns" => Fill(local, "object_id INT, index_id INT, index_column_id INT, column_id INT, key_ordinal TINYINT, partition_ordinal TINYINT, is_descending_key BIT, is_included_column BIT", rows),
                            "sys.syscolumns" => Fill(local, "name NVARCHAR(128), id INT, xtype TINYINT, length SMALLINT, colid SMALLINT", rows),
                            "information_schema.columns" => Fill(local, "TABLE_CATALOG NVARCHAR(128), TABLE_SCHEMA NVARCHAR(128), TABLE_NAME NVARCHAR(128), COLUMN_NAME NVARCHAR(128), ORDINAL_POSITION INT, COLUMN_DEFAULT NVARCHAR(4000), IS_NULLABLE VARCHAR(3), DATA_TYPE NVARCHAR(128), CHARACTER_MAXIMUM_LENGTH INT, NUMERIC_PRECISION TINYINT, NUMERIC_SCALE INT", rows),
                            _ => Fill(local, "object_id INT, name NVARCHAR(128), column_id INT, system_type_id TINYINT, user_type_id INT, max_length SMALLINT, precision TINYINT, scale TINYINT, is_nullable BIT, is_identity BIT, is_computed BIT, collation_name NVARCHAR(128)", rows)
                        };
                    }
                case "sys.types": case "sys.systypes":
                    return Fill(local, "name NVARCHAR(128), system_type_id TINYINT, user_type_id INT, schema_id INT, max_length SMALLINT, precision TINYINT, scale TINYINT, is_nullable BIT, is_user_defined BIT",
                        TypeNames.Select((t, i) => { var st = SqlType.Parse(t); return new object[] { t, (long)(t == "sysname" ? 231 : TypeIds[i]), (long)(t == "sysname" ? 256 : TypeIds[i]), 4L, (long)(st.FixedSize > 0 ? st.FixedSize : st.IsChar || st.IsBinary ? 8000 : 16), (long)st.Precision, (long)st.Scale, 1L, 0L }; }));
                case "information_schema.tables":
                    // TABLE_SCHEMA is again always dbo, while SQL Server gives the schema each
                    // table or view belongs to.
                    return Fill(local, "TABLE_CATALOG NVARCHAR(128), TABLE_SCHEMA NVARCHAR(128), TABLE_NAME NVARCHAR(128), TABLE_TYPE VARCHAR(10)",
                        Objects(schema).Where(r => ((string)r[4]).Trim() is "U" or "V").Select(r => new object[] { canon, "dbo", r[0], ((string)r[4]).Trim() == "U" ? "BASE TABLE" : "VIEW" }));
                case "information_schema.routines":
                    return Fill(local, "ROUTINE_CATALOG NVARCHAR(128), ROUTINE_SCHEMA NVARCHAR(128), ROUTINE_NAME NVARCHAR(128), ROUTINE_TYPE NVARCHAR(20), ROUTINE_DEFINITION NVARCHAR(4000), CREATED DATETIME, LAST_ALTERED DATETIME",
                        Objects(schema).Where(r => ((string)r[4]).Trim() == "P").Select(r => new object[] { canon, "dbo", r[0], "PROCEDURE", r[7], r[5], r[6] }));
                case "sys.sql_modules":
                    return Fill(local, "object_id INT, definition NVARCHAR(-1)", Objects(schema).Where(r => r[7] != null).Select(r => new[] { r[1], r[7] }));
            }
            return MaterializeServerView(name);
        }

        string MaterializeServerView(string name)
        {
            var sessions = S.Sessions.Values.ToList();
            if (!sessions.Contains(this)) sessions.Add(this);
            switch (name)
            {
                case "sys.databases": case "sys.sysdatabases":
                    {
                        var dbs = S.Databases();
                        if (name == "sys.sysdatabases")
                            return Fill(name, "name NVARCHAR(128), dbid SMALLINT, sid VARBINARY(85), mode SMALLINT, status INT, crdate DATETIME, cmptlevel TINYINT, filename NVARCHAR(260)",
                                dbs.Select(d => new object[] { d.name, (long)d.id, null, 0L, 65536L, d.created, 100L, Path.GetFullPath(S.DbPath(d.name)) }));
                        return Fill(name, "name NVARCHAR(128), database_id INT, source_database_id INT, owner_sid VARBINARY(85), create_date DATETIME, compatibility_level TINYINT, collation_name NVARCHAR(128), user_access TINYINT, user_access_desc NVARCHAR(60), is_read_only BIT, is_auto_close_on BIT, is_auto_shrink_on BIT, state TINYINT, state_desc NVARCHAR(60), is_in_standby BIT, recovery_model TINYINT, recovery_model_desc NVARCHAR(60), page_verify_option TINYINT, is_auto_create_stats_on BIT, is_auto_update_stats_on BIT, snapshot_isolation_state TINYINT, is_read_committed_snapshot_on BIT",
                            dbs.Select(d => new object[] { d.name, (long)d.id, null, null, d.created, 100L, "Latin1_General_CI_AS", 0L, "MULTI_USER", 0L, 0L, 0L, 0L, "ONLINE", 0L, d.id <= 2 ? 3L : 1L, d.id <= 2 ? "SIMPLE" : "FULL", 2L, 1L, 1L, 0L, 0L }));
                    }
                case "sys.configurations": case "sys.sysconfigures": case "sys.syscurconfigs":
                    return Fill(name, "configuration_id INT, name NVARCHAR(35), value INT, minimum INT, maximum INT, value_in_use INT, description NVARCHAR(255), is_dynamic BIT, is_advanced BIT",
                        ConfigOptions.Select(o => { long v = ConfigValue(o.name); return new object[] { (long)o.id, o.name, v, (long)o.min, (long)o.max, v, o.name, 1L, o.advanced ? 1L : 0L }; }));
                case "sys.dm_exec_sessions":
                    return Fill(name, "session_id SMALLINT, login_time DATETIME, host_name NVARCHAR(128), program_name NVARCHAR(128), login_name NVARCHAR(128), nt_user_name NVARCHAR(128), status NVARCHAR(30), cpu_time INT, memory_usage INT, total_elapsed_time INT, last_request_start_time DATETIME, last_request_end_time DATETIME, reads BIGINT, writes BIGINT, logical_reads BIGINT, is_user_process BIT, transaction_isolation_level SMALLINT, database_id SMALLINT, open_transaction_count INT",
                        sessions.Select(x => new object[] { (long)x.Spid, Fmt(x.LoginTime), x.Host, x.App, x.Login, x.Login, x.Status, 0L, 2L, (long)(DateTime.Now - x.LoginTime).TotalMilliseconds, Fmt(x.LastBatch), Fmt(x.LastBatch), 0L, 0L, 0L, 1L, 2L, (long)DbId(x.Database), (long)x.TranCount }));
                case "sys.sysprocesses":
                    return Fill(name, "spid SMALLINT, kpid SMALLINT, blocked SMALLINT, waittype VARBINARY(2), waittime BIGINT, lastwaittype NCHAR(32), dbid SMALLINT, uid SMALLINT, cpu INT, physical_io BIGINT, memusage INT, login_time DATETIME, last_batch DATETIME, open_tran SMALLINT, status NCHAR(30), hostname NCHAR(128), program_name NCHAR(128), cmd NCHAR(16), nt_domain NCHAR(128), nt_username NCHAR(128), loginame NCHAR(128)",
                        sessions.Select(x => new object[] { (long)x.Spid, 0L, 0L, null, 0L, "", (long)DbId(x.Database), 1L, 0L, 0L, 2L, Fmt(x.LoginTime), Fmt(x.LastBatch), (long)x.TranCount, x.Status, x.Host, x.App, x.Status == "running" ? "SELECT" : "AWAITING COMMAND", x.Login.Contains('\\') ? x.Login.Split('\\')[0] : "", x.Login.Contains('\\') ? x.Login.Split('\\')[1] : "", x.Login }));
                case "sys.dm_exec_requests":
                    return Fill(name, "session_id SMALLINT, request_id INT, start_time DATETIME, status NVARCHAR(30), command NVARCHAR(32), database_id SMALLINT, user_id INT, blocking_session_id SMALLINT, wait_type NVARCHAR(60), wait_time INT, cpu_time INT, total_elapsed_time INT, reads BIGINT, writes BIGINT, logical_reads BIGINT, open_transaction_count INT, transaction_id BIGINT, percent_complete REAL",
                        sessions.Where(x => x.Status == "running").Select(x => new object[] { (long)x.Spid, 0L, Fmt(x.LastBatch), "running", "SELECT", (long)DbId(x.Database), 1L, 0L, null, 0L, 0L, (long)(DateTime.Now - x.LastBatch).TotalMilliseconds, 0L, 0L, 0L, (long)x.TranCount, (long)x.Spid << 32, 0.0 }));
                case "sys.dm_exec_connections":
                    return Fill(name, "session_id INT, connect_time DATETIME, net_transport NVARCHAR(40), protocol_type NVARCHAR(40), auth_scheme NVARCHAR(40), client_net_address VARCHAR(48), local_net_address VARCHAR(48), local_tcp_port INT",
                        sessions.Select(x => new object[] { (long)x.Spid, Fmt(x.LoginTime), "TCP", "TSQL", x.Login.Contains('\\') ? "NTLM" : "SQL", "127.0.0.1", "127.0.0.1", (long)S.Port }));
                case "sys.dm_tran_active_transactions":
                    return Fill(name, "transaction_id BIGINT, name NVARCHAR(32), transaction_begin_time DATETIME, transaction_type INT, transaction_state INT",
                        sessions.Where(x => x.TranCount > 0).Select(x => new object[] { (long)x.Spid << 32, "user_transaction", Fmt(x.LastBatch), 1L, 2L }));
                case "sys.dm_tran_session_transactions":
                    return Fill(name, "session_id INT, transaction_id BIGINT, transaction_descriptor BINARY(8), enlist_count INT, is_user_transaction BIT, is_local BIT, is_enlisted BIT, is_bound BIT",
                        sessions.Where(x => x.TranCount > 0).Select(x => new object[] { (long)x.Spid, (long)x.Spid << 32, null, 1L, 1L, 1L, 0L, 0L }));
                case "sys.dm_os_performance_counters": case "sys.sysperfinfo":
                    return Fill(name, "object_name NCHAR(128), counter_name NCHAR(128), instance_name NCHAR(128), cntr_value BIGINT, cntr_type INT", PerfCounters(sessions.Count));
                case "sys.dm_os_sys_memory":
                    {
                        var (total, avail) = MemInfo();
                        return Fill(name, "total_physical_memory_kb BIGINT, available_physical_memory_kb BIGINT, total_page_file_kb BIGINT, available_page_file_kb BIGINT, system_memory_state_desc NVARCHAR(256)",
                            new[] { new object[] { total, avail, total, avail, avail > total / 10 ? "Available physical memory is high" : "Available physical memory is low" } });
                    }
                case "sys.dm_os_sys_info":
                    return Fill(name, "cpu_ticks BIGINT, ms_ticks BIGINT, cpu_count INT, hyperthread_ratio INT, physical_memory_kb BIGINT, committed_kb BIGINT, sqlserver_start_time DATETIME",
                        new[] { new object[] { Environment.TickCount64 * 1000, Environment.TickCount64, (long)Environment.ProcessorCount, 1L, MemInfo().total, Process.GetCurrentProcess().WorkingSet64 / 1024, Fmt(S.StartTime) } });
                case "sys.dm_os_process_memory":
                    return Fill(name, "physical_memory_in_use_kb BIGINT, memory_utilization_percentage INT", new[] { new object[] { Process.GetCurrentProcess().WorkingSet64 / 1024, 100L } });
                case "sys.master_files":
                    return Fill(name, "database_id INT, file_id INT, type TINYINT, type_desc NVARCHAR(60), name NVARCHAR(128), physical_name NVARCHAR(260), size INT, max_size INT",
                        S.Databases().Where(d => File.Exists(S.DbPath(d.name))).SelectMany(d => new[]
                        {
                            new object[] { (long)d.id, 1L, 0L, "ROWS", d.name, Path.GetFullPath(S.DbPath(d.name)), new FileInfo(S.DbPath(d.name)).Length / 8192 + 1, -1L },
                            new object[] { (long)d.id, 2L, 1L, "LOG", d.name + "_log", Path.GetFullPath(S.DbPath(d.name)) + "-wal", LogBytes(d.name).size / 8192, -1L }
                        }));
                case "sys.server_principals": case "sys.syslogins": case "sys.sql_logins":
                    return Fill(name, "name NVARCHAR(128), principal_id INT, type CHAR(1), type_desc NVARCHAR(60), is_disabled BIT, create_date DATETIME, default_database_name NVARCHAR(128), sysadmin INT",
                        S.SqlLogins.Keys.Select(l => (l, "S", "SQL_LOGIN")).Concat(S.NtlmUsers.Select(u => (u.domain + "\\" + u.user, "U", "WINDOWS_LOGIN"))).Append(("sysadmin", "R", "SERVER_ROLE"))
                            .Select((p, i) => new object[] { p.Item1, (long)(i + 1), p.Item2, p.Item3, 0L, Fmt(S.StartTime), "master", p.Item2 == "R" ? 0L : 1L }));
                case "sys.dm_os_wait_stats":
                    // Returns no rows. SQL Server's sys.dm_os_wait_stats lists every wait type
                    // with its counters.
                    return Fill(name, "wait_type NVARCHAR(60), waiting_tasks_count BIGINT, wait_time_ms BIGINT, max_wait_time_ms BIGINT, signal_wait_time_ms BIGINT", new object[0][]);
            }
            throw new SqlError(208, $"Invalid object name '{name}'.");
        }

        static string Fmt(DateTime d) => SqlType.FormatDate(d);

        static (long total, long avail) MemInfo()
        {
            long total = 0, avail = 0;
            try
            {
                // Reads /proc/meminfo. On a host without it, the empty catch leaves both values at
                // 0, so every view built on MemInfo reports zero memory. SQL Server reports the
                // machine's real memory.
                foreach (var line in File.ReadAllLines("/proc/meminfo"))
                {
                    var p = line.Split(':', StringSplitOptions.TrimEntries);
                    if (p[0] == "MemTotal") total = long.Parse(p[1].Split(' ')[0]);
                    if (p[0] == "MemAvailable") avail = long.Parse(p[1].Split(' ')[0]);
                }
            }
            catch { }
            return (total, avail);
        }

        (long size, long used) LogBytes(string db)
        {
            var wal = new FileInfo(S.DbPath(db) + "-wal");
            long used = wal.Exists ? wal.Length : 0;
            long size = Math.Max(1024 * 1024, (used / (1024 * 1024) + 1) * 2 * 1024 * 1024);
            return (size, used);
        }

        static double _lastCpu; static DateTime _lastCpuAt = DateTime.MinValue; static double _cpuPercent;

        static double CpuPercent()
        {
            var p = Process.GetCurrentProcess();
            double cpu = p.TotalProcessorTime.TotalMilliseconds; var now = DateTime.Now;
            if (_lastCpuAt != DateTime.MinValue && (now - _lastCpuAt).TotalMilliseconds > 100)
                _cpuPercent = Math.Min(100, (cpu - _lastCpu) / (now - _lastCpuAt).TotalMilliseconds / Environment.ProcessorCount * 100);
            _lastCpu = cpu; _lastCpuAt = now;
            return _cpuPercent;
        }

        IEnumerable<object[]> PerfCounters(int connections)
        {
            foreach (var d in S.Databases().Where(d => File.Exists(S.DbPath(d.name))))
            {
                var (size, used) = LogBytes(d.name);
                yield return new object[] { "SQLServer:Databases", "Log File(s) Size (KB)", d.name, size / 1024, 65792L };
                yield return new object[] { "SQLServer:Databases", "Log File(s) Used Size (KB)", d.name, used / 1024, 65792L };
                yield return new object[] { "SQLServer:Databases", "Percent Log Used", d.name, used * 100 / size, 65792L };
                yield return new object[] { "SQLServer:Databases", "Data File(s) Size (KB)", d.name, new FileInfo(S.DbPath(d.name)).Length / 1024, 65792L };
                yield return new object[] { "SQLServer:Databases", "Active Transactions", d.name, (long)S.Sessions.Values.Count(s => s.TranCount > 0 && s.Database == d.name), 65792L };
            }
            var (total, avail) = MemInfo();
            long ws = Process.GetCurrentProcess().WorkingSet64 / 1024;
            yield return new object[] { "SQLServer:General Statistics", "User Connections", "", (long)connections, 65792L };
            yield return new object[] { "SQLServer:Memory Manager", "Total Server Memory (KB)", "", ws, 65792L };
            yield return new object[] { "SQLServer:Memory Manager", "Target Server Memory (KB)", "", Math.Max(ws, total / 2), 65792L };
            yield return new object[] { "SQLServer:Buffer Manager", "Page life expectancy", "", (long)(DateTime.Now - S.StartTime).TotalSeconds, 65792L };
            yield return new object[] { "SQLServer:Resource Pool Stats", "CPU usage %", "default", (long)CpuPercent(), 537003264L };
            yield return new object[] { "SQLServer:Resource Pool Stats", "CPU usage % base", "default", 100L, 1073939712L };
            yield return new object[] { "SQLServer:Transactions", "Transactions", "", (long)S.Sessions.Values.Count(s => s.TranCount > 0), 65792L };
        }

        // ---------------------------------------------------------------- sys.dm_db_index_physical_stats

        public string MaterializeFunction(string name, List<object> args)
        {
            name = name.ToLowerInvariant();
            if (name != "dm_db_index_physical_stats") throw new SqlError(208, $"Invalid object name '{name}'.");
            object A(int i) => i < args.Count ? args[i] : null;
            long? Id(object v) => v == null ? null : Convert.ToInt64(v) is long l && l > 0 ? l : (l == 0 && v != null ? null : l);
            string mode = (A(4) as string ?? "LIMITED").ToUpperInvariant();
            if (mode is not ("LIMITED" or "SAMPLED" or "DETAILED" or "DEFAULT")) throw new SqlError(4170, $"Invalid value '{mode}' for mode parameter. Valid values are LIMITED, SAMPLED and DETAILED.");
            bool limited = mode is "LIMITED" or "DEFAULT";
            long? dbid = Id(A(0)), oid = Id(A(1)), iid = A(2) == null ? null : Convert.ToInt64(A(2)) is long x && x >= 0 ? x : null, part = Id(A(3));
            var rows = new List<object[]>();
            foreach (var d in S.Databases().Where(d => (dbid == null || d.id == dbid) && File.Exists(S.DbPath(d.name))))
            {
                if (dbid != null && oid != null && ObjectId(DbSchema(d.name), null) == null && false) break;
                string schema = DbSchema(d.name);
                foreach (var (o, table, ix, l) in AllLayouts(schema, oid))
                {
                    if (iid != null && ix.Id != iid) continue;
                    if (part != null && part != 1) continue;
                    int pages = l.Pages.Count;
                    var entries = l.Pages.SelectMany(p => p.Rows).ToList();
                    int fragments = pages == 0 ? 0 : l.OutOfOrder + 1;
                    double fragPct = pages == 0 ? 0 : 100.0 * l.OutOfOrder / pages;
                    double density = pages == 0 ? 0 : 100.0 * l.Pages.Sum(p => p.Bytes) / (pages * (double)Layout.PageBytes);
                    int keySize = Math.Max(11, entries.Count == 0 ? 11 : ix.Type == 2 ? (int)entries.Average(e => e.Size) : Layout.KeySize(entries[0].Key));
                    int fanout = Math.Max(2, Layout.PageBytes / (keySize + 7));
                    var levels = new List<long> { pages };
                    while (levels[^1] > 1) levels.Add((levels[^1] + fanout - 1) / fanout);
                    string typeDesc = ix.Type switch { 0 => "HEAP", 1 => "CLUSTERED INDEX", _ => "NONCLUSTERED INDEX" };
                    for (int lv = 0; lv < (mode == "DETAILED" ? levels.Count : 1); lv++)
                    {
                        bool leaf = lv == 0;
                        long lp = levels[lv];
                        rows.Add(new object[]
                        {
                            (long)d.id, o, (long)ix.Id, 1L, typeDesc, "IN_ROW_DATA", (long)(ix.Type == 0 ? 1 : levels.Count), (long)lv,
                            leaf ? fragPct : 0.0, leaf ? (long)fragments : lp > 0 ? 1L : 0L, leaf ? (fragments == 0 ? 0.0 : (double)pages / fragments) : lp,
                            lp, limited ? null : leaf ? density : Math.Min(100.0, 100.0 * levels[lv - 1] * (keySize + 7) / (lp * (double)Layout.PageBytes)), limited ? null : leaf ? entries.Count : levels[lv - 1],
                            limited ? null : 0L, limited ? null : 0L,
                            limited ? null : entries.Count == 0 ? 0L : entries.Min(e => e.Size) - 2, limited ? null : entries.Count == 0 ? 0L : entries.Max(e => e.Size) - 2,
                            limited ? null : entries.Count == 0 ? 0.0 : entries.Average(e => e.Size) - 2.0,
                            ix.Type == 0 && !limited ? 0L : null, 0L
                        });
                    }
                }
            }
            return Fill("dm_db_index_physical_stats", "database_id SMALLINT, object_id INT, index_id INT, partition_number INT, index_type_desc NVARCHAR(60), alloc_unit_type_desc NVARCHAR(60), index_depth TINYINT, index_level TINYINT, avg_fragmentation_in_percent FLOAT, fragment_count BIGINT, avg_fragment_size_in_pages FLOAT, page_count BIGINT, avg_page_space_used_in_percent FLOAT, record_count BIGINT, ghost_record_count BIGINT, version_ghost_record_count BIGINT, min_record_size_in_bytes INT, max_record_size_in_bytes INT, avg_record_size_in_bytes FLOAT, forwarded_record_count BIGINT, compressed_page_count BIGINT", rows);
        }

        // ---------------------------------------------------------------- configuration, system procedures, DBCC

        static readonly (int id, string name, int min, int max, bool advanced, int dflt)[] ConfigOptions =
        {
            (518, "show advanced options", 0, 1, false, 0), (16388, "Ole Automation Procedures", 0, 1, true, 0), (16390, "xp_cmdshell", 0, 1, true, 0),
            (1544, "max server memory (MB)", 128, int.MaxValue, true, int.MaxValue), (1539, "max degree of parallelism", 0, 32767, true, 0),
            (103, "user connections", 0, 32767, true, 0), (505, "network packet size (B)", 512, 32767, true, 4096), (1538, "cost threshold for parallelism", 0, 32767, true, 5),
            (102, "allow updates", 0, 1, false, 0), (1546, "lightweight pooling", 0, 1, true, 0), (1581, "optimize for ad hoc workloads", 0, 1, true, 0), (16391, "Ad Hoc Distributed Queries", 0, 1, true, 0)
        };

        long ConfigValue(string name)
        {
            var v = Scalar("SELECT value FROM master.__config WHERE name=@n", new Dictionary<string, object> { ["@n"] = name });
            return v != null ? Convert.ToInt64(v) : ConfigOptions.First(o => o.name.Equals(name, StringComparison.OrdinalIgnoreCase)).dflt;
        }

        int? SystemProc(string proc, List<Arg> args)
        {
            string A(int i) => i < args.Count ? Convert.ToString(args[i].Value, CultureInfo.InvariantCulture) : null;
            switch (proc)
            {
                case "sp_configure":
                    {
                        bool adv = ConfigValue("show advanced options") == 1;
                        var opts = ConfigOptions.Where(o => adv || !o.advanced).ToList();
                        if (args.Count >= 2 && args[1].Value != null)
                        {
                            var o = opts.Where(x => x.name.StartsWith(A(0), StringComparison.OrdinalIgnoreCase)).ToList();
                            if (o.Count != 1) throw new SqlError(15123, $"The configuration option '{A(0)}' does not exist, or it may be an advanced option.");
                            long old = ConfigValue(o[0].name), nv = Convert.ToInt64(args[1].Value);
                            if (nv < o[0].min || nv > o[0].max) throw new SqlError(15129, $"'{nv}' is not a valid value for configuration option '{o[0].name}'.");
                            Run("INSERT OR REPLACE INTO master.__config(name, value) VALUES (@n, @v)", new Dictionary<string, object> { ["@n"] = o[0].name, ["@v"] = nv });
                            Info($"Configuration option '{o[0].name}' changed from {old} to {nv}. Run the RECONFIGURE statement to install.");
                            return 0;
                        }
                        var shown = args.Count > 0 && args[0].Value != null ? opts.Where(x => x.name.StartsWith(A(0), StringComparison.OrdinalIgnoreCase)).ToList() : opts;
                        if (args.Count > 0 && args[0].Value != null && shown.Count == 0) throw new SqlError(15123, $"The configuration option '{A(0)}' does not exist, or it may be an advanced option.");
                        SendRows(new[] { ("name", "nvarchar(35)"), ("minimum", "int"), ("maximum", "int"), ("config_value", "int"), ("run_value", "int") },
                            shown.Select(o => new object[] { o.name, (long)o.min, (long)o.max, ConfigValue(o.name), ConfigValue(o.name) }));
                        return 0;
                    }
                case "sp_who": case "sp_who2":
                    {
                        var all = S.Sessions.Values.ToList(); if (!all.Contains(this)) all.Add(this);
                        SendRows(new[] { ("spid", "smallint"), ("status", "nchar(30)"), ("loginame", "nvarchar(128)"), ("hostname", "nchar(128)"), ("blk", "char(5)"), ("dbname", "nvarchar(128)"), ("cmd", "nchar(16)") },
                            all.Select(x => new object[] { (long)x.Spid, x.Status, x.Login, x.Host, "0", x.Database, x.Status == "running" ? "SELECT" : "AWAITING COMMAND" }));
                        return 0;
                    }
                case "sp_databases":
                    SendRows(new[] { ("DATABASE_NAME", "nvarchar(128)"), ("DATABASE_SIZE", "int"), ("REMARKS", "varchar(254)") },
                        S.Databases().Where(d => File.Exists(S.DbPath(d.name))).Select(d => new object[] { d.name, new FileInfo(S.DbPath(d.name)).Length / 1024, null }));
                    return 0;
                case "sp_reset_connection": Reset(); return 0;
                case "sp_oacreate": case "sp_oamethod": case "sp_oagetproperty": case "sp_oasetproperty": case "sp_oadestroy": case "sp_oastop":
                    if (ConfigValue("Ole Automation Procedures") == 0)
                        throw new SqlError(15281, $"SQL Server blocked access to procedure 'sys.{proc}' of component 'Ole Automation Procedures' because this component is turned off as part of the security configuration for this server. A system administrator can enable the use of 'Ole Automation Procedures' by using sp_configure.");
                    if (proc == "sp_oadestroy" || proc == "sp_oastop") return 0;
                    // Once Ole Automation Procedures is enabled, create, method and property calls
                    // all return this failure HRESULT without creating any object, and destroy and
                    // stop return 0. SQL Server instantiates and drives a real COM object.
                    return unchecked((int)0x800401F3); // invalid class string: there is no COM here
                case "sp_oageterrorinfo":
                    foreach (var a in args.Skip(1).Where(a => a.Output)) a.Value = a == args.ElementAtOrDefault(1) ? "ODSOLE Extended Procedure" : a == args.ElementAtOrDefault(2) ? "Invalid class string (COM is not available on this server)" : null;
                    if (!args.Skip(1).Any(a => a.Output))
                        SendRows(new[] { ("Error", "binary(4)"), ("Source", "nvarchar(255)"), ("Description", "nvarchar(255)"), ("Helpfile", "nvarchar(255)"), ("HelpID", "int") },
                            new[] { new object[] { BitConverter.GetBytes(0x800401F3).Reverse().ToArray(), "ODSOLE Extended Procedure", "Invalid class string (COM is not available on this server)", null, 0L } });
                    return 0;
                case "xp_cmdshell":
                    // Always refuses, even after the xp_cmdshell option is turned on through
                    // sp_configure. SQL Server runs the operating-system command once that option
                    // is enabled.
                    throw new SqlError(15281, "SQL Server blocked access to procedure 'sys.xp_cmdshell' of component 'xp_cmdshell' (not available on this stand-in).");
                case "sp_helpindex":
                    {
                        var so = new SchemaObjectName(); so.Identifiers.Add(new Identifier { Value = A(0)?.Split('.').Last().Trim('[', ']') });
                        var (schema, table, oid) = TableOf(so);
                        SendRows(new[] { ("index_name", "nvarchar(128)"), ("index_description", "varchar(210)"), ("index_keys", "nvarchar(2078)") },
                            Indexes(schema, oid).Where(i => i.Id > 0).Select(i => new object[] { i.Name, (i.Type == 1 ? "clustered" : "nonclustered") + (i.Unique ? ", unique" : "") + (i.Pk ? ", primary key" : "") + " located on PRIMARY", string.Join(", ", i.Cols) }));
                        return 0;
                    }
            }
            return null;
        }

        void SendRows((string name, string type)[] cols, IEnumerable<object[]> rows)
        {
            var columns = cols.Select(c => new Column(c.name, SqlType.Parse(c.type))).ToList();
            var list = rows.ToList();
            _rowCount = list.Count;
            if (Out == null) return;
            Out.ColMetadata(columns);
            foreach (var r in list) Out.Row(columns, r);
            Done(Tds.CmdSelect, list.Count, true);
        }

        void Dbcc(DbccStatement db)
        {
            switch (db.Command)
            {
                case DbccCommand.SqlPerf:
                    SendRows(new[] { ("Database Name", "nvarchar(128)"), ("Log Size (MB)", "real"), ("Log Space Used (%)", "real"), ("Status", "int") },
                        S.Databases().Where(d => File.Exists(S.DbPath(d.name))).Select(d => { var (size, used) = LogBytes(d.name); return new object[] { d.name, size / 1048576.0, used * 100.0 / size, 0L }; }));
                    return;
                case DbccCommand.ShowContig:
                    {
                        // A table name is required here. SQL Server's DBCC SHOWCONTIG with no
                        // arguments reports every table in the current database.
                        if (db.Literals.Count == 0) throw new SqlError(2501, "DBCC SHOWCONTIG needs a table name in the stand-in.");
                        var so = new SchemaObjectName(); so.Identifiers.Add(new Identifier { Value = Convert.ToString(Eval(db.Literals[0].Value, out _)).Split('.').Last().Trim('[', ']') });
                        var (schema, table, oid) = TableOf(so);
                        var all = Indexes(schema, oid);
                        var rows = all.Where(i => db.Literals.Count < 2 || Convert.ToString(Eval(db.Literals[1].Value, out _)) is string n && (n == i.Id.ToString() || n.Equals(i.Name, StringComparison.OrdinalIgnoreCase)))
                            .Select(i => { var l = GetLayout(schema, table, oid, i, all); int pages = l.Pages.Count; var e = l.Pages.SelectMany(p => p.Rows).ToList();
                                return new object[] { table, oid, i.Name ?? "", (long)i.Id, 1L, (long)pages, (long)e.Count, pages == 0 ? 0.0 : 8096 - l.Pages.Average(p => p.Bytes), (long)(pages + 7) / 8, (long)(l.OutOfOrder + 1), pages == 0 ? 0.0 : 100.0 * l.OutOfOrder / pages, pages == 0 ? 0.0 : 100.0 * l.Pages.Sum(p => p.Bytes) / (pages * 8096.0) }; });
                        SendRows(new[] { ("ObjectName", "nvarchar(128)"), ("ObjectId", "int"), ("IndexName", "nvarchar(128)"), ("IndexId", "int"), ("Level", "int"), ("Pages", "int"), ("Rows", "bigint"), ("AverageFreeBytes", "float"), ("Extents", "int"), ("ExtentSwitches", "int"), ("LogicalFragmentation", "float"), ("AveragePageDensity", "float") }, rows);
                        return;
                    }
                default:
                    // Every other DBCC command only prints the completion message and does no
                    // work. In SQL Server, commands such as DBCC CHECKDB actually perform their
                    // checks.
                    Info("DBCC execution completed. If DBCC printed error messages, contact your system administrator.");
                    return;
            }
        }

        // ---------------------------------------------------------------- built-in functions

        void Fn(string name, Func<object[], object> f)
        {
            raw.sqlite3_create_function(Db.Handle, name, -1, 0, null, (ctx, user, args) =>
            {
                try
                {
                    var vals = args.Select(a => raw.sqlite3_value_type(a) switch
                    {
                        raw.SQLITE_INTEGER => (object)raw.sqlite3_value_int64(a),
                        raw.SQLITE_FLOAT => raw.sqlite3_value_double(a),
                        raw.SQLITE_TEXT => raw.sqlite3_value_text(a).utf8_to_string(),
                        raw.SQLITE_BLOB => raw.sqlite3_value_blob(a).ToArray(),
                        _ => null
                    }).ToArray();
                    switch (f(vals))
                    {
                        case null: raw.sqlite3_result_null(ctx); break;
                        case long l: raw.sqlite3_result_int64(ctx, l); break;
                        case int i: raw.sqlite3_result_int64(ctx, i); break;
                        case bool b: raw.sqlite3_result_int64(ctx, b ? 1 : 0); break;
                        case double d: raw.sqlite3_result_double(ctx, d); break;
                        case byte[] bytes: raw.sqlite3_result_blob(ctx, bytes); break;
                        case object o: raw.sqlite3_result_text(ctx, Convert.ToString(o, CultureInfo.InvariantCulture)); break;
                    }
                }
                catch (SqlError e) { _functionError = e; raw.sqlite3_result_error(ctx, e.Message); }
                catch (Exception e) { raw.sqlite3_result_error(ctx, e.Message); }
            });
        }

        SqlError _functionError;

        static bool IsText(object o) => o is string;
        static double D(object o) => o is string s ? double.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDouble(o);

        static DateTime Date(object o) => SqlType.TryParseDate(o, out var d) ? d : throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");

        static long DatePartOf(string part, DateTime d) => part switch
        {
            "year" or "yy" or "yyyy" => d.Year, "quarter" or "qq" or "q" => (d.Month - 1) / 3 + 1, "month" or "mm" or "m" => d.Month,
            "dayofyear" or "dy" or "y" => d.DayOfYear, "day" or "dd" or "d" => d.Day, "week" or "wk" or "ww" => CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday),
            "weekday" or "dw" => (int)d.DayOfWeek + 1, "hour" or "hh" => d.Hour, "minute" or "mi" or "n" => d.Minute, "second" or "ss" or "s" => d.Second,
            "millisecond" or "ms" => d.Millisecond, _ => throw new SqlError(155, $"'{part}' is not a recognized datepart option.")
        };

        static DateTime DateAdd(string part, long n, DateTime d) => part switch
        {
            "year" or "yy" or "yyyy" => d.AddYears((int)n), "quarter" or "qq" or "q" => d.AddMonths((int)n * 3), "month" or "mm" or "m" => d.AddMonths((int)n),
            "day" or "dd" or "d" or "dayofyear" or "dy" or "y" or "weekday" or "dw" => d.AddDays(n), "week" or "wk" or "ww" => d.AddDays(7 * n),
            "hour" or "hh" => d.AddHours(n), "minute" or "mi" or "n" => d.AddMinutes(n), "second" or "ss" or "s" => d.AddSeconds(n), "millisecond" or "ms" => d.AddMilliseconds(n),
            _ => throw new SqlError(155, $"'{part}' is not a recognized dateadd option.")
        };

        static long DateDiff(string part, DateTime a, DateTime b) => part switch
        {
            "year" or "yy" or "yyyy" => b.Year - a.Year, "quarter" or "qq" or "q" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3,
            "month" or "mm" or "m" => (b.Year - a.Year) * 12 + b.Month - a.Month, "week" or "wk" or "ww" => (long)Math.Floor((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7),
            "day" or "dd" or "d" or "dayofyear" or "dy" or "y" => (long)(b.Date - a.Date).TotalDays,
            "hour" or "hh" => (long)Math.Floor((b - a.Date.AddHours(a.Hour)).TotalHours) - (b < a.Date.AddHours(a.Hour) ? 0 : 0) - (long)Math.Floor((b - b.Date.AddHours(b.Hour)).TotalHours),
            "minute" or "mi" or "n" => (long)(new DateTime(b.Year, b.Month, b.Day, b.Hour, b.Minute, 0) - new DateTime(a.Year, a.Month, a.Day, a.Hour, a.Minute, 0)).TotalMinutes,
            "second" or "ss" or "s" => (long)(new DateTime(b.Year, b.Month, b.Day, b.Hour, b.Minute, b.Second) - new DateTime(a.Year, a.Month, a.Day, a.Hour, a.Minute, a.Second)).TotalSeconds,
            "millisecond" or "ms" => (long)(b - a).TotalMilliseconds,
            _ => throw new SqlError(155, $"'{part}' is not a recognized datediff option.")
        };

        /// <summary>Looks up an object by a one-, two- or three-part name; returns (schema, object_id).</summary>
        (string schema, long? id) FindObject(string name, string type)
        {
            var parts = name.Split('.').Select(p => p.Trim().Trim('[', ']', '"')).ToArray();
            string db = parts.Length >= 3 && parts[^3] != "" ? parts[^3] : null, obj = parts[^1];
            if ((obj.StartsWith("sp_", StringComparison.OrdinalIgnoreCase) || obj.StartsWith("xp_", StringComparison.OrdinalIgnoreCase)) && SystemProcs.Contains(obj.ToLowerInvariant()))
                return ("master", -(long)(Math.Abs(obj.ToLowerInvariant().GetHashCode()) % 1000000000) - 1);
            if (obj.StartsWith("#"))
                return ("temp", Scalar("SELECT 1 FROM temp.sqlite_master WHERE type='table' AND name=@n", new Dictionary<string, object> { ["@n"] = obj }) != null ? -Math.Abs((long)obj.ToLowerInvariant().GetHashCode() % 100000000) - 1 : null);
            if (db != null && S.CanonicalDbName(db) == null) return (null, null);
            string schema = DbSchema(db);
            var t = type?.Trim().ToUpperInvariant();
            return (schema, ObjectId(schema, obj, t == "" ? null : t));
        }

        static readonly HashSet<string> SystemProcs = new() { "sp_configure", "sp_who", "sp_who2", "sp_databases", "sp_executesql", "sp_oacreate", "sp_oamethod", "sp_oagetproperty", "sp_oasetproperty", "sp_oadestroy", "sp_oastop", "sp_oageterrorinfo", "sp_helpindex", "xp_cmdshell" };

        void RegisterFunctions()
        {
            Fn("tsql_fragev", a =>
            {
                var keys = new List<(int, string)>();
                for (int i = 5; i + 1 < a.Length; i += 2) keys.Add((Convert.ToInt32(a[i]), (string)a[i + 1]));
                _fragEvents.Add(new FragEvent((string)a[0], (long)a[1], Convert.ToInt32(a[2]), (long)a[3], Convert.ToInt32(a[4]), keys));
                return null;
            });
            Fn("tsql_add", a => a[0] == null || a[1] == null ? null : IsText(a[0]) || IsText(a[1]) ? (object)(Convert.ToString(a[0], CultureInfo.InvariantCulture) + Convert.ToString(a[1], CultureInfo.InvariantCulture)) : a[0] is long x && a[1] is long y ? x + y : D(a[0]) + D(a[1]));
            Fn("tsql_div", a =>
            {
                if (a[0] == null || a[1] == null) return null;
                if (D(a[1]) == 0) throw new SqlError(8134, "Divide by zero error encountered.");
                return a[0] is long x && a[1] is long y ? x / y : D(a[0]) / D(a[1]);
            });
            Fn("tsql_cast", a => SqlType.Parse((string)a[1]).Coerce(a[0]));
            Fn("tsql_trycast", a => { try { return SqlType.Parse((string)a[1]).Coerce(a[0]); } catch { return null; } });
            Fn("tsql_convert", a =>
            {
                var t = SqlType.Parse((string)a[1]); long style = a.Length > 2 && a[2] != null ? Convert.ToInt64(a[2]) : 0;
                if (t.IsChar && style != 0 && a[0] is string s && SqlType.TryParseDate(s, out var d) && s.Length >= 10 && s[4] == '-')
                    return t.Coerce(style switch { 112 => d.ToString("yyyyMMdd"), 101 => d.ToString("MM/dd/yyyy"), 103 => d.ToString("dd/MM/yyyy"), 108 => d.ToString("HH:mm:ss"), 120 => d.ToString("yyyy-MM-dd HH:mm:ss"), 121 => d.ToString("yyyy-MM-dd HH:mm:ss.fff"), 126 => d.ToString("yyyy-MM-ddTHH:mm:ss.fff"), _ => d.ToString("MMM d yyyy h:mmtt", CultureInfo.InvariantCulture) });
                return t.Coerce(a[0]);
            });
            Fn("tsql_len", a => a[0] == null ? null : (long)Convert.ToString(a[0], CultureInfo.InvariantCulture).TrimEnd(' ').Length);
            // Counts two bytes per character for every string and 4 bytes for every integer. SQL
            // Server gives one byte per character for char and varchar, and 8 bytes for bigint.
            Fn("tsql_datalength", a => a[0] switch { null => null, byte[] b => (long)b.Length, string s => (long)s.Length * 2, double => 8L, _ => 4L });
            Fn("tsql_charindex", a =>
            {
                if (a[0] == null || a[1] == null) return null;
                int start = a.Length > 2 && a[2] != null ? Math.Max(1, Convert.ToInt32(a[2])) : 1;
                string s = Convert.ToString(a[1]); if (start > s.Length) return 0L;
                return (long)(s.IndexOf(Convert.ToString(a[0]), start - 1, StringComparison.OrdinalIgnoreCase) + 1);
            });
            Fn("tsql_right", a => a[0] == null || a[1] == null ? null : Convert.ToString(a[0]) is string s ? s.Substring(Math.Max(0, s.Length - Convert.ToInt32(a[1]))) : null);
            Fn("tsql_round", a => a[0] == null ? null : a[0] is long l && Convert.ToInt32(a[1]) >= 0 ? l : (object)(Convert.ToInt32(a[1]) >= 0 ? Math.Round(D(a[0]), Convert.ToInt32(a[1]), MidpointRounding.AwayFromZero) : Math.Round(D(a[0]) / Math.Pow(10, -Convert.ToInt32(a[1])), MidpointRounding.AwayFromZero) * Math.Pow(10, -Convert.ToInt32(a[1]))));
            Fn("tsql_getdate", a => Fmt(DateTime.Now));
            Fn("tsql_getutcdate", a => Fmt(DateTime.UtcNow));
            Fn("tsql_dateadd", a => a[1] == null || a[2] == null ? null : Fmt(DateAdd((string)a[0], Convert.ToInt64(a[1]), Date(a[2]))));
            Fn("tsql_datediff", a => a[1] == null || a[2] == null ? null : DateDiff((string)a[0], Date(a[1]), Date(a[2])));
            Fn("tsql_datepart", a => a[1] == null ? null : DatePartOf((string)a[0], Date(a[1])));
            Fn("tsql_datename", a => a[1] == null ? null : (string)a[0] is "month" or "mm" or "m" ? Date(a[1]).ToString("MMMM", CultureInfo.InvariantCulture) : (string)a[0] is "weekday" or "dw" ? Date(a[1]).DayOfWeek.ToString() : DatePartOf((string)a[0], Date(a[1])).ToString());
            Fn("tsql_newid", a => Guid.NewGuid().ToString().ToUpperInvariant());
            Fn("tsql_ceiling", a => a[0] == null ? null : a[0] is long ? a[0] : Math.Ceiling(D(a[0])));
            Fn("tsql_floor", a => a[0] == null ? null : a[0] is long ? a[0] : Math.Floor(D(a[0])));
            Fn("tsql_power", a => a[0] == null ? null : Math.Pow(D(a[0]), D(a[1])));
            Fn("tsql_sqrt", a => a[0] == null ? null : Math.Sqrt(D(a[0])));
            Fn("tsql_square", a => a[0] == null ? null : D(a[0]) * D(a[0]));
            Fn("tsql_log", a => a[0] == null ? null : Math.Log(D(a[0])));
            Fn("tsql_log10", a => a[0] == null ? null : Math.Log10(D(a[0])));
            Fn("tsql_exp", a => a[0] == null ? null : Math.Exp(D(a[0])));
            Fn("tsql_pi", a => Math.PI);
            Fn("tsql_sign", a => a[0] == null ? null : a[0] is long l ? (long)Math.Sign(l) : (double)Math.Sign(D(a[0])));
            Fn("tsql_str", a => a[0] == null ? null : Math.Round(D(a[0]), a.Length > 2 ? Convert.ToInt32(a[2]) : 0).ToString("F" + (a.Length > 2 ? Convert.ToInt32(a[2]) : 0), CultureInfo.InvariantCulture).PadLeft(a.Length > 1 ? Convert.ToInt32(a[1]) : 10));
            Fn("tsql_space", a => a[0] == null ? null : new string(' ', Convert.ToInt32(a[0])));
            Fn("tsql_replicate", a => a[0] == null || a[1] == null ? null : string.Concat(Enumerable.Repeat(Convert.ToString(a[0]), Math.Max(0, Convert.ToInt32(a[1])))));
            Fn("tsql_reverse", a => a[0] == null ? null : new string(Convert.ToString(a[0]).Reverse().ToArray()));
            Fn("tsql_stuff", a => a[0] == null ? null : Convert.ToString(a[0]) is string s ? s.Remove(Convert.ToInt32(a[1]) - 1, Math.Min(Convert.ToInt32(a[2]), s.Length - Convert.ToInt32(a[1]) + 1)).Insert(Convert.ToInt32(a[1]) - 1, Convert.ToString(a[3])) : null);
            Fn("tsql_quotename", a => a[0] == null ? null : a.Length > 1 && (string)a[1] == "'" ? "'" + ((string)a[0]).Replace("'", "''") + "'" : a.Length > 1 && (string)a[1] == "\"" ? "\"" + ((string)a[0]).Replace("\"", "\"\"") + "\"" : "[" + Convert.ToString(a[0]).Replace("]", "]]") + "]");
            // Casts any code point to a character. SQL Server's CHAR returns NULL for values
            // outside 0 to 255.
            Fn("tsql_char", a => a[0] == null ? null : ((char)Convert.ToInt32(a[0])).ToString());
            Fn("tsql_nchar", a => a[0] == null ? null : ((char)Convert.ToInt32(a[0])).ToString());
            Fn("tsql_ascii", a => a[0] == null || Convert.ToString(a[0]) == "" ? null : (long)Convert.ToString(a[0])[0]);
            Fn("tsql_unicode", a => a[0] == null || Convert.ToString(a[0]) == "" ? null : (long)Convert.ToString(a[0])[0]);
            Fn("tsql_isnumeric", a => a[0] is long or double || a[0] is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? 1L : 0L);
            Fn("tsql_concat", a => string.Concat(a.Select(x => Convert.ToString(x, CultureInfo.InvariantCulture))));
            Fn("tsql_db_id", a => a.Length == 0 || a[0] == null ? DbId(F.Db) : S.Databases().FirstOrDefault(d => d.name.Equals(Convert.ToString(a[0]), StringComparison.OrdinalIgnoreCase)) is var d && d.name != null ? (object)(long)d.id : null);
            Fn("tsql_db_name", a => a.Length == 0 || a[0] == null ? F.Db : S.Databases().FirstOrDefault(d => d.id == Convert.ToInt64(a[0])).name);
            Fn("tsql_object_id", a => a[0] == null ? null : FindObject(Convert.ToString(a[0]), a.Length > 1 ? Convert.ToString(a[1]) : null).id);
            Fn("tsql_object_name", a =>
            {
                if (a[0] == null) return null;
                string db = a.Length > 1 && a[1] != null ? S.Databases().FirstOrDefault(d => d.id == Convert.ToInt64(a[1])).name : F.Db;
                return db == null ? null : Scalar($"SELECT name FROM {DbSchema(db)}.__objects WHERE object_id=@i", new Dictionary<string, object> { ["@i"] = a[0] });
            });
            // Always returns dbo, and USER_NAME, USER_ID and SUSER_ID below are fixed in the same
            // way. SQL Server looks up the actual schema and principal.
            Fn("tsql_object_schema_name", a => a[0] == null ? null : "dbo");
            Fn("tsql_object_definition", a => a[0] == null ? null : Scalar($"SELECT definition FROM {DbSchema(null)}.__objects WHERE object_id=@i", new Dictionary<string, object> { ["@i"] = a[0] }));
            Fn("tsql_schema_name", a => a.Length == 0 || a[0] == null ? "dbo" : Convert.ToInt64(a[0]) switch { 1 => "dbo", 2 => "guest", 3 => "INFORMATION_SCHEMA", 4 => "sys", _ => null });
            Fn("tsql_schema_id", a => a.Length == 0 || a[0] == null ? 1L : (long)SchemaId(Convert.ToString(a[0])));
            Fn("tsql_user_name", a => "dbo");
            Fn("tsql_user_id", a => 1L);
            Fn("tsql_suser_name", a => Login);
            Fn("tsql_suser_sname", a => Login);
            Fn("tsql_suser_id", a => 1L);
            Fn("tsql_host_name", a => Host);
            Fn("tsql_app_name", a => App);
            Fn("tsql_is_srvrolemember", a => a[0] == null ? null : Convert.ToString(a[0]).ToLowerInvariant() is "sysadmin" or "serveradmin" or "securityadmin" or "processadmin" or "setupadmin" or "bulkadmin" or "diskadmin" or "dbcreator" or "public" ? S.IsSrvRoleMember(a.Length > 1 && a[1] != null ? Convert.ToString(a[1]) : Login, Convert.ToString(a[0])) ? 1L : 0L : null);
            Fn("tsql_is_member", a => a[0] == null ? null : Convert.ToString(a[0]).ToLowerInvariant() switch { "public" => 1L, "db_owner" => S.IsSrvRoleMember(Login, "sysadmin") ? 1L : 0L, _ => 0L });
            Fn("tsql_has_dbaccess", a => a[0] != null && S.CanonicalDbName(Convert.ToString(a[0])) != null ? 1L : null);
            // Ignores the securable and permission arguments and answers only by sysadmin
            // membership. SQL Server's HAS_PERMS_BY_NAME checks the named permission on the named
            // securable.
            Fn("tsql_has_perms_by_name", a => S.IsSrvRoleMember(Login, "sysadmin") ? 1L : 0L);
            // Product level, edition, engine edition and edition id are fixed values here. SQL
            // Server reports those of the installed instance.
            Fn("tsql_serverproperty", a => Convert.ToString(a[0]).ToLowerInvariant() switch
            {
                "productversion" => Server.ProductVersion, "productlevel" => "SP2", "edition" => "Developer Edition (64-bit)", "engineedition" => 3L,
                "servername" => S.Name, "machinename" => S.Name.Split('\\')[0], "instancename" => S.Name.Contains('\\') ? S.Name.Split('\\')[1] : null,
                "isclustered" => 0L, "isintegratedsecurityonly" => 0L, "collation" => "Latin1_General_CI_AS", "processid" => (long)Environment.ProcessId,
                "isfulltextinstalled" => 0L, "ishadrenabled" => 0L, "editionid" => -2117995310L, "buildclrversion" => "v4.0.30319", _ => null
            });
            Fn("tsql_databasepropertyex", a =>
            {
                string db = S.CanonicalDbName(Convert.ToString(a[0]));
                if (db == null) return null;
                // Every existing database gets the same fixed answers, for example FULL recovery
                // and READ_WRITE. SQL Server reports each database's own settings.
                return Convert.ToString(a[1]).ToLowerInvariant() switch
                {
                    "status" => "ONLINE", "updateability" => "READ_WRITE", "useraccess" => "MULTI_USER", "recovery" => "FULL", "collation" => "Latin1_General_CI_AS",
                    "isautoshrink" => 0L, "isautoclose" => 0L, "version" => 661L, _ => null
                };
            });
            Fn("tsql_objectproperty", a =>
            {
                if (a[0] == null) return null;
                var type = (string)Scalar($"SELECT type FROM {DbSchema(null)}.__objects WHERE object_id=@i", new Dictionary<string, object> { ["@i"] = a[0] });
                if (type == null) return null;
                return Convert.ToString(a[1]).ToLowerInvariant() switch
                {
                    "isusertable" => type.Trim() == "U" ? 1L : 0L, "isprocedure" => type.Trim() == "P" ? 1L : 0L, "isview" => type.Trim() == "V" ? 1L : 0L,
                    "ismsshipped" => 0L, "istable" => type.Trim() == "U" ? 1L : 0L, "tablehasclustindex" => Scalar($"SELECT 1 FROM {DbSchema(null)}.__indexes WHERE object_id=@i AND index_id=1", new Dictionary<string, object> { ["@i"] = a[0] }) != null ? 1L : 0L,
                    _ => 0L
                };
            });
            Fn("tsql_indexproperty", a =>
            {
                var row = Rows($"SELECT type, is_unique, is_padded, fill_factor FROM {DbSchema(null)}.__indexes WHERE object_id=@o AND name=@n", new Dictionary<string, object> { ["@o"] = a[0], ["@n"] = a[1] }).FirstOrDefault();
                if (row == null) return null;
                return Convert.ToString(a[2]).ToLowerInvariant() switch { "isclustered" => Convert.ToInt64(row[0]) == 1 ? 1L : 0L, "isunique" => row[1], "ispadindex" => row[2], "indexfillfactor" => row[3], "isdisabled" => 0L, "isstatistics" => 0L, "ishypothetical" => 0L, "isautostatistics" => 0L, _ => null };
            });
            Fn("tsql_stats_date", a => a[0] == null ? null : Scalar($"SELECT stats_date FROM {DbSchema(null)}.__indexes WHERE object_id=@o AND index_id=@i", new Dictionary<string, object> { ["@o"] = a[0], ["@i"] = a[1] }));
            Fn("tsql_ident_current", a =>
            {
                var (schema, oid) = FindObject(Convert.ToString(a[0]), "U");
                if (oid == null) return null;
                string table = (string)Scalar($"SELECT name FROM {schema}.__objects WHERE object_id={oid}");
                return Scalar($"SELECT seq FROM {schema}.sqlite_sequence WHERE name=@n", new Dictionary<string, object> { ["@n"] = table });
            });
            Fn("tsql_col_name", a =>
            {
                string table = (string)Scalar($"SELECT name FROM {DbSchema(null)}.__objects WHERE object_id=@i", new Dictionary<string, object> { ["@i"] = a[0] });
                var cols = table == null ? null : Rows($"PRAGMA {DbSchema(null)}.table_info({Q(table)})");
                int i = Convert.ToInt32(a[1]) - 1;
                return cols != null && i >= 0 && i < cols.Count ? cols[i][1] : null;
            });
            Fn("tsql_type_name", a => { int i = Array.IndexOf(TypeIds, Convert.ToInt32(a[0])); return i < 0 ? null : TypeNames[i]; });
            // Always returns NULL. SQL Server's COLUMNPROPERTY returns the requested property of
            // the named column.
            Fn("tsql_columnproperty", a => null);
            Fn("tsql_isdate", a => a[0] != null && SqlType.TryParseDate(a[0] is string ? a[0] : "x", out _) ? 1L : 0L);
            Fn("tsql_eomonth", a => a[0] == null ? null : Fmt(new DateTime(Date(a[0]).Year, Date(a[0]).Month, 1).AddMonths(1).AddDays(-1)));
        }
    }
}
