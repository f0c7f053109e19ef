// Stand-in for SQL Server: a session runs T-SQL (parsed by ScriptDom) against SQLite: control flow, variables,
// procedures, transactions and result sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    /// <summary>
    /// Runs T-SQL for one client session on an in-memory SQLite connection, with each database file
    /// attached as a schema. ExecuteBatch, ExecuteScript and ExecuteRpc parse the request with
    /// ScriptDom and pass statement lists to RunList and Exec. Exec interprets control flow and
    /// variables itself and turns queries and DML into SQLite SQL. The current Frame holds
    /// variables, the database and the procedure name, and is swapped and restored around procedure
    /// calls, sp_executesql and EXEC of strings. Results and messages go to the TDS writer, or to
    /// the console when it is null.
    /// </summary>
    public sealed class Var { public SqlType Type; public object Value; public string Table; }

    /// <summary>A batch or procedure scope.</summary>
    public sealed class Frame
    {
        public readonly Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
        public string Db;
        public string Proc = "";
        public long? ScopeIdentity;
        public int Id = ++_ids;
        static int _ids;
    }

    enum Flow { Next, Break, Continue, Return }

    public sealed partial class Session : IDisposable
    {
        readonly Server S;
        readonly TokenWriter Out;
        public readonly string Login, Host, App;
        public readonly int Spid;
        public readonly DateTime LoginTime = DateTime.Now;
        public DateTime LastBatch = DateTime.Now;
        public volatile bool CancelRequested;
        public string Database = "master";
        public string Status = "sleeping";
        public SqliteConnection Db;
        readonly HashSet<string> _attached = new(StringComparer.OrdinalIgnoreCase);
        public int TranCount;
        bool _nocount;
        long _rowCount;
        long? _identity;
        int _lastError;
        int _returnValue;
        SqlError _caught;
        Frame F;
        int _procDepth;
        readonly Dictionary<string, (string mod, TSqlStatement st)> _procCache = new(StringComparer.OrdinalIgnoreCase);

        public Session(Server s, TokenWriter output, string login, string host, string app)
        {
            S = s; Out = output; Login = login; Host = host; App = app; Spid = s.NextSpid();
            Db = new SqliteConnection("Data Source=:memory:");
            Db.Open();
            Run("PRAGMA busy_timeout=10000;");
            RegisterFunctions();
            Run(CreateCatalogSql(2, "temp"));
            foreach (var d in S.Databases()) Attach(d.name);
            F = new Frame { Db = "master" };
        }

        public void Dispose()
        {
            try { if (TranCount > 0) Run("ROLLBACK"); } catch { }
            Db.Dispose();
        }

        // ---------------------------------------------------------------- plumbing

        public void Attach(string db)
        {
            if (_attached.Contains(db) || db.Equals("tempdb", StringComparison.OrdinalIgnoreCase)) return;
            if (!File.Exists(S.DbPath(db))) return;
            if (TranCount > 0) throw new SqlError(3906, $"Database '{db}' cannot be opened inside a transaction here (stand-in limit).");
            Run($"ATTACH DATABASE '{S.DbPath(db).Replace("'", "''")}' AS {Q(db)}");
            Run($"PRAGMA {Q(db)}.journal_mode=WAL");
            _attached.Add(db);
        }

        public static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        /// <summary>The quoted SQLite schema of a database name (the session's current one when null).</summary>
        public string DbSchema(string db)
        {
            if (string.IsNullOrEmpty(db)) db = F.Db;
            // tempdb maps to this connection's own temp schema, so its objects are seen by this
            // session only; SQL Server's tempdb is shared.
            if (db.Equals("tempdb", StringComparison.OrdinalIgnoreCase)) return "temp";
            string canon = S.CanonicalDbName(db) ?? throw new SqlError(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
            Attach(canon);
            return Q(canon);
        }

        public int Run(string sql, IDictionary<string, object> args = null)
        {
            using var cmd = Db.CreateCommand();
            cmd.CommandText = sql;
            if (args != null) foreach (var kv in args) cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
            using var r = cmd.ExecuteReader();
            while (r.NextResult()) { }
            return r.RecordsAffected;
        }

        public object Scalar(string sql, IDictionary<string, object> args = null)
        {
            using var cmd = Db.CreateCommand();
            cmd.CommandText = sql;
            if (args != null) foreach (var kv in args) cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
            var v = cmd.ExecuteScalar();
            return v is DBNull ? null : v;
        }

        public List<object[]> Rows(string sql, IDictionary<string, object> args = null)
        {
            using var cmd = Db.CreateCommand();
            cmd.CommandText = sql;
            if (args != null) foreach (var kv in args) cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
            using var r = cmd.ExecuteReader();
            var list = new List<object[]>();
            while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); for (int i = 0; i < row.Length; i++) if (row[i] is DBNull) row[i] = null; list.Add(row); }
            return list;
        }

        SqliteCommand Command(string sql, HashSet<string> vars)
        {
            var cmd = Db.CreateCommand();
            cmd.CommandText = sql;
            foreach (var v in vars)
            {
                var val = Lookup(v).Value;
                cmd.Parameters.AddWithValue(v, val ?? DBNull.Value);
            }
            return cmd;
        }

        Var Lookup(string name)
        {
            if (F.Vars.TryGetValue(name, out var v)) return v;
            throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
        }

        void CheckCancel() { if (CancelRequested) { CancelRequested = false; throw new CancelledException(); } }

        void Done(ushort cmd, long count, bool counted)
        {
            if (Out == null) return;
            ushort status = (ushort)(Tds.DoneMore | (counted && !_nocount ? Tds.DoneCount : 0));
            Out.Done(_procDepth > 0 ? (byte)0xFF : (byte)0xFD, status, cmd, count);
        }

        void SendError(SqlError e)
        {
            _lastError = e.Number;
            if (Out == null) { Console.Error.WriteLine($"Msg {e.Number}: {e.Message}"); return; }
            // The line number is 1 for every message, where SQL Server reports the line inside the
            // batch or procedure.
            Out.Message(true, e.Number, e.Class, e.State, e.Message, F.Proc, 1);
        }

        public void Info(string text)
        {
            if (Out == null) Console.WriteLine(text); else Out.Message(false, 0, 0, 1, text, F.Proc, 1);
        }

        public void Reset()
        {
            if (TranCount > 0) { try { Run("ROLLBACK"); } catch { } TranCount = 0; }
            _nocount = false;
        }

        public void SetDatabase(string db, bool announce)
        {
            string canon = S.CanonicalDbName(db) ?? throw new SqlError(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
            Attach(canon);
            string old = Database;
            Database = canon; F.Db = canon;
            if (announce && Out != null)
            {
                Out.EnvChange(1, canon, old);
                Out.Message(false, 5701, 0, 1, $"Changed database context to '{canon}'.", "", 1);
            }
        }

        // ---------------------------------------------------------------- transactions

        public void BeginTran()
        {
            if (TranCount == 0)
            {
                Run("BEGIN");
                Out?.EnvChangeBytes(8, BitConverter.GetBytes((long)Spid << 32 | (uint)Environment.TickCount), new byte[0]);
            }
            TranCount++;
        }

        byte[] TranDescriptor => BitConverter.GetBytes((long)Spid << 32);

        public void CommitTran(bool all)
        {
            if (TranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            TranCount = all ? 0 : TranCount - 1;
            if (TranCount == 0) { Run("COMMIT"); Out?.EnvChangeBytes(9, new byte[0], TranDescriptor); }
        }

        public void RollbackTran(bool fromClient)
        {
            if (TranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            TranCount = 0;
            Run("ROLLBACK");
            Out?.EnvChangeBytes(10, new byte[0], TranDescriptor);
        }

        // ---------------------------------------------------------------- entry points

        static TSqlFragment Parse(string sql, out IList<ParseError> errors)
        {
            var parser = new TSql160Parser(true);
            using var reader = new StringReader(sql);
            return parser.Parse(reader, out errors);
        }

        static SqlError ParseFailure(IList<ParseError> errors)
        {
            var e = errors[0];
            // Only the first parse error is reported, as number 102. SQL Server reports every
            // error with its own number, such as 156.
            return new SqlError(102, $"{e.Message} (line {e.Line})", 15);
        }

        /// <summary>A SQL batch from the client.</summary>
        public void ExecuteBatch(string sql)
        {
            LastBatch = DateTime.Now; Status = "running";
            F = new Frame { Db = Database };
            int tranAtStart = TranCount;
            try
            {
                var script = Parse(sql, out var errors);
                if (errors.Count > 0) throw ParseFailure(errors);
                // ScriptDom splits GO into batches here; SQL Server receives GO as text and
                // rejects it.
                foreach (var batch in ((TSqlScript)script).Batches)
                    if (RunList(batch.Statements) == Flow.Return) break;
                Out.Done(0xFD, 0, 0, 0);
            }
            catch (SqlError e)
            {
                SendError(e);
                // Any error ends the whole request and rolls back a transaction that the request
                // opened. In SQL Server with XACT_ABORT off, most errors end only the statement,
                // and the transaction stays open.
                if (TranCount > tranAtStart && tranAtStart == 0) { try { RollbackTran(false); } catch { } }
                Out.Done(0xFD, Tds.DoneError, 0, 0);
            }
            finally { _procDepth = 0; Status = "sleeping"; DropTableVariables(); }
        }

        /// <summary>Runs a GO-separated script (used at start-up); returns the number of failed batches.</summary>
        public int ExecuteScript(string text, string db, string source)
        {
            int errors = 0;
            SetDatabase(db, false);
            F = new Frame { Db = Database };
            var script = Parse(text, out var perrors);
            if (perrors.Count > 0) { foreach (var e in perrors) Console.Error.WriteLine($"{source}({e.Line}): {e.Message}"); return perrors.Count; }
            foreach (var batch in ((TSqlScript)script).Batches)
            {
                try { RunList(batch.Statements); }
                catch (SqlError e)
                {
                    errors++;
                    Console.Error.WriteLine($"{source}({batch.StartLine}): Msg {e.Number}: {e.Message}");
                    if (TranCount > 0) { try { RollbackTran(false); } catch { } }
                }
                F = new Frame { Db = Database };
            }
            return errors;
        }

        /// <summary>An RPC request: a stored procedure by name, or sp_executesql.</summary>
        public void ExecuteRpc(string proc, List<Arg> args, bool last)
        {
            LastBatch = DateTime.Now; Status = "running";
            F = new Frame { Db = Database };
            ushort more = last ? (ushort)0 : Tds.DoneMore;
            try
            {
                int status = CallProc(proc, args);
                Out.ReturnStatus(status);
                Out.Done(0xFE, more, 0, 0);
            }
            catch (SqlError e)
            {
                SendError(e);
                Out.Done(0xFE, (ushort)(more | Tds.DoneError), 0, 0);
            }
            finally { _procDepth = 0; Status = "sleeping"; DropTableVariables(); }
        }

        // ---------------------------------------------------------------- procedures

        int CallProc(string name, List<Arg> args)
        {
            var parts = name.Split('.').Select(p => p.Trim('[', ']', ' ')).ToArray();
            string proc = parts[^1], db = parts.Length >= 3 && parts[^3] != "" ? parts[^3] : null;
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) return ExecuteSql(args);
            if (proc.StartsWith("sp_", StringComparison.OrdinalIgnoreCase) || proc.StartsWith("xp_", StringComparison.OrdinalIgnoreCase))
            {
                var r = SystemProc(proc.ToLowerInvariant(), args);
                if (r != null) return r.Value;
            }
            string schema = DbSchema(db);
            var row = Rows($"SELECT definition, modify_date FROM {schema}.__objects WHERE type='P' AND name=@n", new Dictionary<string, object> { ["@n"] = proc }).FirstOrDefault();
            if (row == null) throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
            string key = schema + "." + proc;
            if (!_procCache.TryGetValue(key, out var cached) || cached.mod != (string)row[1])
            {
                var frag = Parse((string)row[0], out var errors);
                if (errors.Count > 0) throw ParseFailure(errors);
                cached = ((string)row[1], ((TSqlScript)frag).Batches[0].Statements[0]);
                _procCache[key] = cached;
            }
            var def = (ProcedureStatementBody)cached.st;
            var frame = new Frame { Db = schema == "temp" ? "tempdb" : schema.Trim('"'), Proc = proc };
            var saved = F;
            // bind parameters: positional first, then by name
            int pos = 0;
            foreach (var p in def.Parameters)
            {
                string pname = p.VariableName.Value;
                var type = TypeOf(p.DataType);
                Arg a = args.FirstOrDefault(x => x.Name != null && x.Name.Equals(pname, StringComparison.OrdinalIgnoreCase));
                if (a == null && pos < args.Count && args[pos].Name == null) a = args[pos];
                if (a != null && a.Name == null) pos++;
                object value;
                if (a != null && !a.IsDefault) value = a.Value;
                else if (p.Value != null) { F = frame; value = Eval(p.Value, out _); F = saved; }
                else throw new SqlError(201, $"Procedure or function '{proc}' expects parameter '{pname}', which was not supplied.");
                frame.Vars[pname] = new Var { Type = type, Value = type.Coerce(value) };
            }
            // Named arguments that match no parameter are ignored; SQL Server rejects them with
            // error 8145.
            if (args.Count(a => a.Name == null) > def.Parameters.Count)
                throw new SqlError(8144, $"Procedure or function {proc} has too many arguments specified.");
            F = frame;
            _procDepth++;
            bool nocount = _nocount;
            try
            {
                _returnValue = 0;
                RunList(def.StatementList?.Statements ?? new List<TSqlStatement>());
                return _returnValue;
            }
            finally
            {
                _procDepth--; _nocount = nocount;
                foreach (var p in def.Parameters.Where(p => p.Modifier == ParameterModifier.Output))
                {
                    var a = args.FirstOrDefault(x => x.Output && x.Name != null && x.Name.Equals(p.VariableName.Value, StringComparison.OrdinalIgnoreCase))
                            ?? (def.Parameters.IndexOf(p) < args.Count && args[def.Parameters.IndexOf(p)].Name == null ? args[def.Parameters.IndexOf(p)] : null);
                    if (a != null && a.Output) a.Value = frame.Vars[p.VariableName.Value].Value;
                }
                DropTableVariables(); F = saved;
            }
        }

        int ExecuteSql(List<Arg> args)
        {
            if (args.Count == 0) throw new SqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
            var frame = new Frame { Db = F.Db, Proc = "" };
            // Only named arguments are bound; SQL Server also binds unnamed ones after the
            // declaration by position.
            foreach (var a in args.Skip(2)) if (a.Name != null) frame.Vars[a.Name] = new Var { Type = a.Type ?? SqlType.NVarChar, Value = a.Value };
            // parameters declared but not passed come in as NULL
            if (args.Count > 1 && args[1].Value is string decl && decl.Trim() != "")
            {
                var parsed = Parse($"CREATE PROCEDURE __p {decl} AS RETURN", out var errs);
                // A declaration that fails to parse is skipped without error, where SQL Server
                // reports it.
                if (errs.Count == 0)
                    foreach (var p in ((ProcedureStatementBody)((TSqlScript)parsed).Batches[0].Statements[0]).Parameters)
                        if (!frame.Vars.ContainsKey(p.VariableName.Value)) frame.Vars[p.VariableName.Value] = new Var { Type = TypeOf(p.DataType), Value = null };
                        else frame.Vars[p.VariableName.Value].Type = TypeOf(p.DataType);
            }
            var saved = F; F = frame; _procDepth++;
            try
            {
                var script = Parse((string)args[0].Value ?? "", out var errors);
                if (errors.Count > 0) throw ParseFailure(errors);
                foreach (var b in ((TSqlScript)script).Batches) RunList(b.Statements);
                return 0;
            }
            finally { _procDepth--; F = saved; }
        }

        // ---------------------------------------------------------------- statements

        Flow RunList(IList<TSqlStatement> list)
        {
            foreach (var st in list)
            {
                CheckCancel();
                Flow flow;
                try { flow = Exec(st); }
                catch (SqliteException e) { throw Map(e); }
                catch (Exception e) when (e is not SqlError && e is not CancelledException) { throw new SqlError(50000, e.Message); }
                if (flow != Flow.Next) return flow;
            }
            return Flow.Next;
        }

        /// <summary>SQLite errors as the SQL Server errors a client expects.</summary>
        SqlError Map(SqliteException e)
        {
            var fe = _functionError; _functionError = null;
            if (fe != null) return fe;
            string m = e.Message;
            int i = m.IndexOf("': ", StringComparison.Ordinal); if (i >= 0 && m.StartsWith("SQLite Error")) m = m.Substring(i + 3).TrimEnd('.').TrimEnd('\'');
            var mm = System.Text.RegularExpressions.Regex.Match(m, @"no such table: (?:[^.']+\.)?([^']+)");
            if (mm.Success) return new SqlError(208, $"Invalid object name '{mm.Groups[1].Value}'.");
            mm = System.Text.RegularExpressions.Regex.Match(m, @"no such column: ([^']+)");
            if (mm.Success) return new SqlError(207, $"Invalid column name '{mm.Groups[1].Value.Split('.').Last()}'.");
            // Every UNIQUE failure becomes 2627; SQL Server raises 2601 when a unique index,
            // rather than a constraint, is violated.
            if (m.Contains("UNIQUE constraint failed")) return new SqlError(2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key. ({m})", 14);
            mm = System.Text.RegularExpressions.Regex.Match(m, @"NOT NULL constraint failed: ([^']+)");
            if (mm.Success) return new SqlError(515, $"Cannot insert the value NULL into column '{mm.Groups[1].Value.Split('.').Last()}'; column does not allow nulls. INSERT fails.");
            return new SqlError(50000, m);
        }

        Flow Exec(TSqlStatement st)
        {
            switch (st)
            {
                case BeginEndBlockStatement b: return RunList(b.StatementList.Statements);
                case IfStatement s:
                    if (Test(s.Predicate)) return Exec(s.ThenStatement);
                    return s.ElseStatement != null ? Exec(s.ElseStatement) : Flow.Next;
                case WhileStatement w:
                    for (int guard = 0; Test(w.Predicate); guard++)
                    {
                        CheckCancel();
                        var f = Exec(w.Statement);
                        if (f == Flow.Break) break;
                        if (f == Flow.Return) return f;
                    }
                    return Flow.Next;
                case BreakStatement: return Flow.Break;
                case ContinueStatement: return Flow.Continue;
                case ReturnStatement r:
                    _returnValue = r.Expression == null ? 0 : Convert.ToInt32(SqlType.Int.Coerce(Eval(r.Expression, out _)) ?? 0L);
                    return Flow.Return;
                case DeclareVariableStatement d:
                    foreach (var e in d.Declarations)
                    {
                        var t = TypeOf(e.DataType);
                        F.Vars[e.VariableName.Value] = new Var { Type = t, Value = e.Value == null ? null : t.Coerce(Eval(e.Value, out _)) };
                    }
                    return Flow.Next;
                case DeclareTableVariableStatement dt:
                    {
                        string tname = $"@{dt.Body.VariableName.Value.TrimStart('@')}#{F.Id}";
                        Run($"DROP TABLE IF EXISTS temp.{Q(tname)}");
                        CreateTable("temp", tname, dt.Body.Definition, trackObject: false);
                        F.Vars[dt.Body.VariableName.Value] = new Var { Table = tname };
                        return Flow.Next;
                    }
                case SetVariableStatement sv: SetVariable(sv); return Flow.Next;
                case SelectStatement sel: ExecSelect(sel); return Flow.Next;
                case InsertStatement ins: ExecDml(ins, Tds.CmdInsert); return Flow.Next;
                case UpdateStatement upd: ExecDml(upd, Tds.CmdUpdate); return Flow.Next;
                case DeleteStatement del: ExecDml(del, Tds.CmdDelete); return Flow.Next;
                case TruncateTableStatement tr:
                    Run($"DELETE FROM {TableName(tr.TableName)}"); ApplyFragEvents(); return Flow.Next;
                case ExecuteStatement ex: ExecExecute(ex); return Flow.Next;
                case BeginTransactionStatement: BeginTran(); return Flow.Next;
                case CommitTransactionStatement: CommitTran(false); return Flow.Next;
                case RollbackTransactionStatement rb:
                    if (rb.Name != null && TranCount > 0 && _savepoints.Contains(rb.Name.Value ?? "")) { Run($"ROLLBACK TO {Q(rb.Name.Value)}"); return Flow.Next; }
                    RollbackTran(false); return Flow.Next;
                case SaveTransactionStatement sp:
                    if (TranCount == 0) throw new SqlError(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
                    _savepoints.Add(sp.Name.Value); Run($"SAVEPOINT {Q(sp.Name.Value)}"); return Flow.Next;
                case UseStatement u:
                    if (_procDepth > 0) throw new SqlError(154, "a USE database statement is not allowed in a procedure, function or trigger.");
                    SetDatabase(u.DatabaseName.Value, true); return Flow.Next;
                case PredicateSetStatement ps:
                    // NOCOUNT is the only option acted on. ANSI_NULLS, QUOTED_IDENTIFIER,
                    // XACT_ABORT and the other predicate options are accepted and ignored.
                    if ((ps.Options & SetOptions.NoCount) != 0) _nocount = ps.IsOn;
                    return Flow.Next;
                case PrintStatement pr: Info(Convert.ToString(SqlType.NVarChar.Coerce(Eval(pr.Expression, out _)))); return Flow.Next;
                case RaiseErrorStatement re:
                    {
                        var msg = Eval(re.FirstParameter, out _);
                        int sev = Convert.ToInt32(SqlType.Int.Coerce(Eval(re.SecondParameter, out _)));
                        // A numeric message id gives "Error n" instead of the text SQL Server
                        // takes from sys.messages, and the state argument is not read.
                        string text = msg is long n ? $"Error {n}" : Convert.ToString(msg);
                        var args = re.OptionalParameters.Select(p => Eval(p, out _)).ToArray();
                        int ai = 0;
                        // Width and format are not applied: RAISERROR('%5d', 16, 1, 7) gives "7"
                        // here and "    7" in SQL Server.
                        text = System.Text.RegularExpressions.Regex.Replace(text, "%[-+ 0#]*[0-9]*[dislxXuo]", m => ai < args.Length ? Convert.ToString(args[ai++]) : m.Value);
                        if (sev <= 10) { Info(text); return Flow.Next; }
                        // Severity is capped at 18, so higher severities neither need WITH LOG nor
                        // end the connection as in SQL Server.
                        throw new SqlError(msg is long n2 ? (int)n2 : 50000, text, (byte)Math.Min(sev, 18));
                    }
                case ThrowStatement th:
                    if (th.ErrorNumber == null) throw _caught ?? new SqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
                    // The state is not read and the number is not range-checked; SQL Server
                    // requires 50000 or more.
                    throw new SqlError(Convert.ToInt32(Eval(th.ErrorNumber, out _)), Convert.ToString(Eval(th.Message, out _)));
                case TryCatchStatement tc:
                    {
                        int tran = TranCount;
                        try { return RunList(tc.TryStatements.Statements); }
                        catch (SqlError e)
                        {
                            var prev = _caught; _caught = e; _lastError = e.Number;
                            try { return RunList(tc.CatchStatements.Statements); } finally { _caught = prev; }
                        }
                    }
                case WaitForStatement wf:
                    {
                        var v = Convert.ToString(Eval(wf.Parameter, out _));
                        // Only DELAY waits. WAITFOR TIME, and a delay that TimeSpan cannot parse,
                        // return at once.
                        if (wf.WaitForOption == WaitForOption.Delay && TimeSpan.TryParse(v, out var span))
                        {
                            var until = DateTime.Now + span;
                            bool held = Monitor.IsEntered(S.ExecLock);
                            if (held) Monitor.Exit(S.ExecLock);
                            try { while (DateTime.Now < until) { CheckCancel(); Thread.Sleep(50); } }
                            finally { if (held) Monitor.Enter(S.ExecLock); }
                        }
                        return Flow.Next;
                    }
                case CreateDatabaseStatement cd:
                    if (TranCount > 0) throw new SqlError(226, "CREATE DATABASE statement not allowed within multi-statement transaction.");
                    S.CreateDatabase(cd.DatabaseName.Value); Attach(cd.DatabaseName.Value); return Flow.Next;
                case DropDatabaseStatement dd: foreach (var n in dd.Databases) DropDatabase(n.Value, dd.IsIfExists); return Flow.Next;
                case CreateTableStatement ct:
                    {
                        var name = ct.SchemaObjectName;
                        string baseName = name.BaseIdentifier.Value;
                        string schema = baseName.StartsWith("#") ? "temp" : DbSchema(name.DatabaseIdentifier?.Value);
                        CreateTable(schema, baseName, ct.Definition, trackObject: schema != "temp", schemaName: name.SchemaIdentifier?.Value ?? "dbo");
                        return Flow.Next;
                    }
                case DropTableStatement dt2: foreach (var o in dt2.Objects) DropTable(o, dt2.IsIfExists); return Flow.Next;
                case AlterTableAddTableElementStatement at: AlterTableAdd(at); return Flow.Next;
                case AlterTableStatement: return Flow.Next; // constraints checks etc. are not modelled
                case CreateIndexStatement ci: CreateIndex(ci); return Flow.Next;
                case DropIndexStatement di: DropIndex(di); return Flow.Next;
                case AlterIndexStatement ai2: AlterIndex(ai2); return Flow.Next;
                case UpdateStatisticsStatement us: UpdateStatistics(us); return Flow.Next;
                case ProcedureStatementBody pb: DefineProcedure(pb); return Flow.Next;
                case DropProcedureStatement dp: foreach (var o in dp.Objects) DropObject(o, "P", dp.IsIfExists); return Flow.Next;
                case CreateViewStatement cv: CreateView(cv); return Flow.Next;
                case DropViewStatement dv: foreach (var o in dv.Objects) DropObject(o, "V", dv.IsIfExists); return Flow.Next;
                case DbccStatement db: Dbcc(db); return Flow.Next;
                case ReconfigureStatement: return Flow.Next;
                case CreateLoginStatement { Source: PasswordCreateLoginSource pw } cl:
                    if (S.SqlLogins.ContainsKey(cl.Name.Value)) throw new SqlError(15025, $"The server principal '{cl.Name.Value}' already exists.");
                    S.SqlLogins[cl.Name.Value] = pw.Password.Value; return Flow.Next;
                case AlterServerRoleStatement { Action: AddMemberAlterRoleAction add } ar: S.SetSrvRole(add.Member.Value, ar.Name.Value, true); return Flow.Next;
                case AlterServerRoleStatement { Action: DropMemberAlterRoleAction drop } ar: S.SetSrvRole(drop.Member.Value, ar.Name.Value, false); return Flow.Next;
                // These statements are accepted with no effect. Isolation levels, IDENTITY_INSERT,
                // permissions, users and checkpoints change nothing here, unlike SQL Server.
                case SetTransactionIsolationLevelStatement: case SetIdentityInsertStatement:
                case SetCommandStatement: case SetRowCountStatement: case SetErrorLevelStatement: case SetStatisticsStatement:
                case SetOnOffStatement: case CheckpointStatement: case GrantStatement: case DenyStatement: case RevokeStatement:
                case AlterDatabaseStatement: case CreateLoginStatement: case CreateUserStatement: case AlterLoginStatement:
                case AlterUserStatement: case AlterServerConfigurationStatement:
                    return Flow.Next;
                default:
                    throw new SqlError(40000, $"The SQL Server stand-in does not support {st.GetType().Name} statements.");
            }
        }

        readonly HashSet<string> _savepoints = new(StringComparer.OrdinalIgnoreCase);

        void SetVariable(SetVariableStatement sv)
        {
            var v = Lookup(sv.Variable.Name);
            object value = Eval(sv.Expression, out _);
            if (sv.AssignmentKind != AssignmentKind.Equals)
            {
                var op = sv.AssignmentKind switch { AssignmentKind.AddEquals => "+", AssignmentKind.SubtractEquals => "-", AssignmentKind.MultiplyEquals => "*", AssignmentKind.DivideEquals => "/", _ => "+" };
                value = Scalar(v.Type.IsChar && op == "+" ? "SELECT @a || @b" : $"SELECT @a {op} @b", new Dictionary<string, object> { ["@a"] = v.Value, ["@b"] = value });
            }
            v.Value = v.Type.Coerce(value);
        }

        void DropTableVariables()
        {
            foreach (var v in F.Vars.Values.Where(v => v.Table != null)) { try { Run($"DROP TABLE IF EXISTS temp.{Q(v.Table)}"); } catch { } }
        }

        // ---------------------------------------------------------------- SELECT and DML

        void ExecSelect(SelectStatement sel)
        {
            var spec = sel.QueryExpression as QuerySpecification;
            var ctx = new Ctx();
            if (spec != null && spec.SelectElements.OfType<SelectSetVariable>().Any())
            {
                // SELECT @a = x, @b = y FROM ...: the last row wins; no row leaves the variables as they were
                var sets = spec.SelectElements.Cast<SelectSetVariable>().ToList();
                string sql = Query(sel.QueryExpression, ctx, sel.WithCtesAndXmlNamespaces, sets.Select(s => (ScalarExpression)s.Expression).ToList());
                using var cmd = Command(sql, ctx.Vars);
                using var r = cmd.ExecuteReader();
                long n = 0; object[] last = null;
                while (r.Read()) { last = new object[r.FieldCount]; r.GetValues(last); n++; }
                if (last != null)
                    for (int i = 0; i < sets.Count; i++)
                    {
                        var v = Lookup(sets[i].Variable.Name);
                        object val = last[i] is DBNull ? null : last[i];
                        if (sets[i].AssignmentKind == AssignmentKind.AddEquals) val = v.Type.IsChar ? Convert.ToString(v.Value) + Convert.ToString(val) : (object)(Convert.ToDouble(v.Value) + Convert.ToDouble(val));
                        v.Value = v.Type.Coerce(val);
                    }
                _rowCount = n;
                Done(Tds.CmdSelect, n, true);
                return;
            }
            if (sel.Into != null)
            {
                string target = TableName(sel.Into, forCreate: true);
                string q = Query(sel.QueryExpression, ctx, sel.WithCtesAndXmlNamespaces);
                using var cmd = Command($"CREATE TABLE {target} AS {q}", ctx.Vars);
                cmd.ExecuteNonQuery();
                _rowCount = Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM {target}"));
                Done(Tds.CmdSelect, _rowCount, true);
                return;
            }
            string text = Query(sel.QueryExpression, ctx, sel.WithCtesAndXmlNamespaces);
            SendQuery(text, ctx);
        }

        /// <summary>Runs a query and sends its rows with column types from the declared columns or the expressions.</summary>
        void SendQuery(string sql, Ctx ctx)
        {
            var rows = new List<object[]>();
            string[] decl;
            string[] names;
            using (var cmd = Command(sql, ctx.Vars))
            using (var r = cmd.ExecuteReader())
            {
                decl = new string[r.FieldCount]; names = new string[r.FieldCount];
                for (int i = 0; i < r.FieldCount; i++) { names[i] = r.GetName(i); try { decl[i] = r.GetDataTypeName(i); } catch { } }
                while (r.Read())
                {
                    CheckCancel();
                    var row = new object[r.FieldCount]; r.GetValues(row);
                    for (int i = 0; i < row.Length; i++) if (row[i] is DBNull) row[i] = null;
                    rows.Add(row);
                }
            }
            var cols = new List<Column>();
            for (int i = 0; i < decl.Length; i++)
            {
                SqlType t = null;
                // With only a storage class, the type comes from the first non-null value, or int
                // when there is none. An empty or all-null result therefore reports int where SQL
                // Server reports the expression's type.
                bool storageClass = decl[i] is null or "" or "INTEGER" or "REAL" or "TEXT" or "BLOB";
                if (ctx.Types != null && ctx.Types.Count == decl.Length) t = ctx.Types[i];
                if (t == null && !storageClass) t = SqlType.Parse(decl[i]);
                if (t == null) t = rows.Select(x => SqlType.OfValue(x[i])).FirstOrDefault(x => x != null) ?? SqlType.Int;
                string name = ctx.Names != null && ctx.Names.Count == decl.Length ? ctx.Names[i] : names[i];
                var col = new Column(name, t);
                col.Plp = t.Length < 0 || t.Name is "text" or "ntext" or "image" or "xml" || (t.IsChar || t.IsBinary) && rows.Any(x => x[i] is string s && s.Length > 4000 || x[i] is byte[] b && b.Length > 8000);
                cols.Add(col);
            }
            _rowCount = rows.Count;
            if (Out == null) return;
            Out.ColMetadata(cols);
            foreach (var row in rows) Out.Row(cols, row);
            Done(Tds.CmdSelect, rows.Count, true);
        }

        void ExecDml(TSqlStatement st, ushort cmdType)
        {
            var ctx = new Ctx();
            string sql = Dml(st, ctx, out var identityTable);
            using var cmd = Command(sql, ctx.Vars);
            int n = cmd.ExecuteNonQuery();
            _rowCount = n;
            if (identityTable && n > 0) { _identity = Convert.ToInt64(Scalar("SELECT last_insert_rowid()")); F.ScopeIdentity = _identity; }
            ApplyFragEvents();
            Done(cmdType, n, true);
        }

        void ExecExecute(ExecuteStatement ex)
        {
            var spec = ex.ExecuteSpecification;
            if (spec.ExecutableEntity is ExecutableStringList sl)
            {
                string text = string.Concat(sl.Strings.Select(s => Convert.ToString(Eval(s, out _))));
                var saved = F; F = new Frame { Db = saved.Db, Proc = saved.Proc };
                try
                {
                    var script = Parse(text, out var errors);
                    if (errors.Count > 0) throw ParseFailure(errors);
                    foreach (var b in ((TSqlScript)script).Batches) RunList(b.Statements);
                }
                finally { DropTableVariables(); F = saved; }
                return;
            }
            var pr = (ExecutableProcedureReference)spec.ExecutableEntity;
            string name;
            if (pr.ProcedureReference.ProcedureVariable != null) name = Convert.ToString(Lookup(pr.ProcedureReference.ProcedureVariable.Name).Value);
            else
            {
                var so = pr.ProcedureReference.ProcedureReference.Name;
                name = string.Join(".", new[] { so.DatabaseIdentifier?.Value ?? (so.SchemaIdentifier != null && so.DatabaseIdentifier == null && so.Identifiers.Count >= 3 ? "" : null), so.SchemaIdentifier?.Value ?? (so.DatabaseIdentifier != null ? "dbo" : null), so.BaseIdentifier.Value }.Where(x => x != null));
            }
            var args = new List<Arg>();
            foreach (var p in pr.Parameters)
            {
                var a = new Arg { Name = p.Variable?.Name, Output = p.IsOutput };
                if (p.ParameterValue is DefaultLiteral) a.IsDefault = true;
                else if (p.ParameterValue is ColumnReferenceExpression cr && cr.MultiPartIdentifier?.Identifiers.Count == 1) a.Value = cr.MultiPartIdentifier.Identifiers[0].Value; // bare word argument
                else a.Value = Eval(p.ParameterValue, out a.Type);
                args.Add(a);
            }
            int status = CallProc(name, args);
            for (int i = 0; i < pr.Parameters.Count; i++)
                if (pr.Parameters[i].IsOutput && pr.Parameters[i].ParameterValue is VariableReference ov) { var v = Lookup(ov.Name); v.Value = v.Type == null ? args[i].Value : v.Type.Coerce(args[i].Value); }
            if (spec.Variable != null) Lookup(spec.Variable.Name).Value = (long)status;
            if (_procDepth == 0 && Out != null) { Out.ReturnStatus(status); Out.Done(0xFE, Tds.DoneMore, 0, 0); }
        }

        // ---------------------------------------------------------------- evaluation

        public object Eval(ScalarExpression e, out SqlType type)
        {
            switch (e)
            {
                // Every integer literal is int here; SQL Server types literals beyond int range as
                // numeric.
                case IntegerLiteral i: type = SqlType.Int; return long.Parse(i.Value);
                case StringLiteral s: type = SqlType.NVarChar; return s.Value;
                case NullLiteral: type = null; return null;
                case VariableReference v when F.Vars.TryGetValue(v.Name, out var var): type = var.Type; return var.Value;
                case UnaryExpression { UnaryExpressionType: UnaryExpressionType.Negative, Expression: IntegerLiteral il }: type = SqlType.Int; return -long.Parse(il.Value);
            }
            var ctx = new Ctx();
            string sql = "SELECT " + Expr(e, ctx);
            type = TypeOf(e, ctx);
            using var cmd = Command(sql, ctx.Vars);
            var r = cmd.ExecuteScalar();
            return r is DBNull ? null : r;
        }

        bool Test(BooleanExpression b)
        {
            var ctx = new Ctx();
            string sql = $"SELECT CASE WHEN {Cond(b, ctx)} THEN 1 ELSE 0 END";
            using var cmd = Command(sql, ctx.Vars);
            return Convert.ToInt64(cmd.ExecuteScalar()) == 1;
        }
    }
}
