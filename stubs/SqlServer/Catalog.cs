// Stand-in for SQL Server: DDL, the catalog kept in each database file, index maintenance (REBUILD, REORGANIZE,
// statistics) and the fragmentation tracking that feeds sys.dm_db_index_physical_stats.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    /// <summary>
    /// Turns T-SQL DDL into SQLite DDL and keeps a SQL Server style catalog beside each database in
    /// the __objects, __indexes and __frag tables. Table and index creation, drop and alter write
    /// index rows through AddIndexRow and then call Retrack. Retrack recreates insert, delete and
    /// update triggers that report each changed row and its index keys through tsql_fragev.
    /// ApplyFragEvents applies the events queued in _fragEvents after DML to one saved page layout
    /// per index. Each layout is built from the table rows the first time it is needed, and ALTER
    /// INDEX rebuilds or reorganizes it.
    /// </summary>
    public sealed class IndexInfo
    {
        public int Id, Type, FillFactor; public string Name, SqliteName, StatsDate; public bool Unique, Pk, Pad;
        public List<string> Cols = new(); public List<bool> Desc = new();
    }

    public sealed partial class Session
    {
        readonly List<FragEvent> _fragEvents = new();

        string Now() => SqlType.FormatDate(DateTime.Now);

        public long? ObjectId(string schema, string name, string type = null)
        {
            var v = Scalar($"SELECT object_id FROM {schema}.__objects WHERE name=@n" + (type != null ? " AND type=@t" : ""), new Dictionary<string, object> { ["@n"] = name, ["@t"] = type });
            return v == null ? null : Convert.ToInt64(v);
        }

        public List<IndexInfo> Indexes(string schema, long objectId)
        {
            return Rows($"SELECT index_id, type, fill_factor, name, sqlite_name, stats_date, is_unique, is_primary_key, is_padded, columns FROM {schema}.__indexes WHERE object_id={objectId} ORDER BY index_id")
                .Select(r => new IndexInfo
                {
                    Id = Convert.ToInt32(r[0]), Type = Convert.ToInt32(r[1]), FillFactor = Convert.ToInt32(r[2]), Name = (string)r[3], SqliteName = (string)r[4], StatsDate = (string)r[5],
                    Unique = Convert.ToInt64(r[6]) != 0, Pk = Convert.ToInt64(r[7]) != 0, Pad = Convert.ToInt64(r[8]) != 0,
                    Cols = ((string)r[9] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(c => c.TrimEnd('-')).ToList(),
                    Desc = ((string)r[9] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(c => c.EndsWith("-")).ToList()
                }).ToList();
        }

        void AddIndexRow(string schema, long objectId, IndexInfo ix)
        {
            Run($"INSERT INTO {schema}.__indexes(object_id, index_id, name, type, is_unique, is_primary_key, fill_factor, is_padded, columns, sqlite_name, stats_date) VALUES (@o,@i,@n,@t,@u,@p,@f,@pad,@c,@s,@d)",
                new Dictionary<string, object>
                {
                    ["@o"] = objectId, ["@i"] = ix.Id, ["@n"] = ix.Name, ["@t"] = ix.Type, ["@u"] = ix.Unique ? 1 : 0, ["@p"] = ix.Pk ? 1 : 0, ["@f"] = ix.FillFactor, ["@pad"] = ix.Pad ? 1 : 0,
                    ["@c"] = string.Join(",", ix.Cols.Select((c, i) => c + (ix.Desc.Count > i && ix.Desc[i] ? "-" : ""))), ["@s"] = ix.SqliteName, ["@d"] = ix.StatsDate
                });
        }

        // ---------------------------------------------------------------- tables

        void CreateTable(string schema, string table, TableDefinition def, bool trackObject, string schemaName = "dbo")
        {
            if (Scalar($"SELECT 1 FROM {schema}.sqlite_master WHERE type='table' AND name=@n", new Dictionary<string, object> { ["@n"] = table }) != null)
                throw new SqlError(2714, $"There is already an object named '{table}' in the database.");
            var cols = new List<string>();
            var defaults = def.TableConstraints.OfType<DefaultConstraintDefinition>().ToDictionary(d => d.Column.Value, d => d.Expression, StringComparer.OrdinalIgnoreCase);
            string identity = null;
            var keys = new List<(UniqueConstraintDefinition c, List<string> cols, List<bool> desc)>();
            var ctx = new Ctx();
            foreach (var c in def.ColumnDefinitions)
            {
                string name = c.ColumnIdentifier.Value;
                var type = c.DataType == null ? SqlType.NVarChar : TypeOf(c.DataType);
                string decl = type.Decl;
                if (c.IdentityOptions != null)
                {
                    identity = name;
                    // The identity column becomes SQLite's rowid alias and loses its declared
                    // type, so it is also the key and unique here. In SQL Server an IDENTITY
                    // column implies no key.
                    cols.Add($"{Q(name)} INTEGER PRIMARY KEY AUTOINCREMENT");
                    foreach (var u in c.Constraints.OfType<UniqueConstraintDefinition>()) keys.Add((u, new List<string> { name }, new List<bool> { false }));
                    continue;
                }
                var sb = new System.Text.StringBuilder(Q(name) + " " + decl);
                // Comparison uses SQLite NOCASE, which folds ASCII letters only, whatever
                // collation the T-SQL names; SQL Server follows the column or database collation.
                if (type.IsChar || type.Name == "uniqueidentifier") sb.Append(" COLLATE NOCASE");
                foreach (var k in c.Constraints)
                {
                    if (k is NullableConstraintDefinition n && !n.Nullable) sb.Append(" NOT NULL");
                    if (k is UniqueConstraintDefinition u) keys.Add((u, new List<string> { name }, new List<bool> { false }));
                }
                var dflt = c.DefaultConstraint?.Expression ?? (defaults.TryGetValue(name, out var d) ? d : null);
                if (dflt != null) sb.Append(" DEFAULT (" + Expr(dflt, ctx) + ")");
                cols.Add(sb.ToString());
            }
            // Only PRIMARY KEY and UNIQUE constraints reach SQLite. CHECK and FOREIGN KEY
            // definitions are dropped, so rows that SQL Server would reject are stored here.
            foreach (var u in def.TableConstraints.OfType<UniqueConstraintDefinition>())
                keys.Add((u, u.Columns.Select(x => x.Column.MultiPartIdentifier.Identifiers.Last().Value).ToList(), u.Columns.Select(x => x.SortOrder == SortOrder.Descending).ToList()));
            foreach (var k in keys)
                if (!(identity != null && k.cols.Count == 1 && k.cols[0].Equals(identity, StringComparison.OrdinalIgnoreCase)))
                    cols.Add((k.c.IsPrimaryKey && identity == null ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", k.cols.Select(Q)) + ")");
            Run($"CREATE TABLE {schema}.{Q(table)} ({string.Join(", ", cols)})");
            if (identity != null && def.ColumnDefinitions.First(c => c.ColumnIdentifier.Value == identity).IdentityOptions.IdentitySeed is ScalarExpression seed)
            {
                // Only the seed is read. IDENTITY(100,10) stores 99 in sqlite_sequence, so the
                // first row gets 100 and later rows step by 1, where SQL Server steps by 10.
                long s = Convert.ToInt64(Eval(seed, out _));
                if (s != 1) Run($"INSERT INTO {schema}.sqlite_sequence(name, seq) VALUES (@n, @s)", new Dictionary<string, object> { ["@n"] = table, ["@s"] = s - 1 });
            }
            if (!trackObject) return;
            string now = Now();
            Run($"INSERT INTO {schema}.__objects(name, schema_id, type, parent_object_id, create_date, modify_date, identity_col) VALUES (@n, @s, 'U', 0, @d, @d, @i)",
                new Dictionary<string, object> { ["@n"] = table, ["@s"] = SchemaId(schemaName), ["@d"] = now, ["@i"] = identity });
            long oid = ObjectId(schema, table).Value;
            bool clustered = false; int next = 2;
            foreach (var k in keys)
            {
                bool cl = k.c.Clustered ?? k.c.IsPrimaryKey;
                if (cl && clustered) cl = false;
                var ix = new IndexInfo { Id = cl ? 1 : next++, Type = cl ? 1 : 2, Unique = true, Pk = k.c.IsPrimaryKey, Cols = k.cols, Desc = k.desc, Name = k.c.ConstraintIdentifier?.Value ?? $"{(k.c.IsPrimaryKey ? "PK" : "UQ")}__{table}__{oid:X8}", StatsDate = now };
                clustered |= cl;
                AddIndexRow(schema, oid, ix);
                if (k.c.IsPrimaryKey)
                    Run($"INSERT INTO {schema}.__objects(name, schema_id, type, parent_object_id, create_date, modify_date) VALUES (@n, 1, 'PK', @p, @d, @d)", new Dictionary<string, object> { ["@n"] = ix.Name, ["@p"] = oid, ["@d"] = now });
            }
            if (!clustered) AddIndexRow(schema, oid, new IndexInfo { Id = 0, Type = 0, Name = null });
            Retrack(schema, table, oid);
        }

        /// <summary>
        /// User schemas get id 1, the id SQL Server gives dbo; SQL Server gives each created schema
        /// its own id.
        /// </summary>
        static int SchemaId(string name) => name?.ToLowerInvariant() switch { "guest" => 2, "information_schema" => 3, "sys" => 4, _ => 1 };

        void AlterTableAdd(AlterTableAddTableElementStatement at)
        {
            var (schema, table) = ResolveTable(at.SchemaObjectName, null);
            var ctx = new Ctx();
            foreach (var c in at.Definition.ColumnDefinitions)
            {
                var type = TypeOf(c.DataType);
                // Constraints written on the added column, such as NOT NULL or UNIQUE, are not
                // applied here, unlike SQL Server.
                string sql = $"ALTER TABLE {schema}.{Q(table)} ADD COLUMN {Q(c.ColumnIdentifier.Value)} {type.Decl}" + (type.IsChar ? " COLLATE NOCASE" : "");
                if (c.DefaultConstraint != null) sql += " DEFAULT (" + Expr(c.DefaultConstraint.Expression, ctx) + ")";
                Run(sql);
            }
            long? oid = ObjectId(schema, table, "U");
            if (oid == null) return;
            foreach (var u in at.Definition.TableConstraints.OfType<UniqueConstraintDefinition>())
            {
                var cols = u.Columns.Select(x => x.Column.MultiPartIdentifier.Identifiers.Last().Value).ToList();
                bool cl = (u.Clustered ?? u.IsPrimaryKey) && !Indexes(schema, oid.Value).Any(i => i.Id == 1);
                string name = u.ConstraintIdentifier?.Value ?? $"UQ__{table}__{oid:X8}";
                string sqliteName = $"{table}${name}";
                Run($"CREATE UNIQUE INDEX {schema}.{Q(sqliteName)} ON {Q(table)} ({string.Join(", ", cols.Select(Q))})");
                if (cl) Run($"DELETE FROM {schema}.__indexes WHERE object_id={oid} AND index_id=0");
                int id = cl ? 1 : Math.Max(2, Indexes(schema, oid.Value).Select(i => i.Id).DefaultIfEmpty(1).Max() + 1);
                AddIndexRow(schema, oid.Value, new IndexInfo { Id = id, Type = cl ? 1 : 2, Unique = true, Pk = u.IsPrimaryKey, Cols = cols, Desc = cols.Select(_ => false).ToList(), Name = name, SqliteName = sqliteName, StatsDate = Now() });
                Run($"DELETE FROM {schema}.__frag WHERE object_id={oid}");
            }
            Retrack(schema, table, oid.Value);
        }

        void DropTable(SchemaObjectName so, bool ifExists)
        {
            var (schema, table) = ResolveTable(so, null);
            if (Scalar($"SELECT 1 FROM {schema}.sqlite_master WHERE type='table' AND name=@n", new Dictionary<string, object> { ["@n"] = table }) == null)
            {
                if (ifExists) return;
                throw new SqlError(3701, $"Cannot drop the table '{table}', because it does not exist or you do not have permission.");
            }
            Run($"DROP TABLE {schema}.{Q(table)}");
            if (schema == "temp") return;
            long? oid = ObjectId(schema, table, "U");
            if (oid == null) return;
            Run($"DELETE FROM {schema}.__indexes WHERE object_id={oid}; DELETE FROM {schema}.__frag WHERE object_id={oid}; DELETE FROM {schema}.__objects WHERE object_id={oid} OR parent_object_id={oid}");
        }

        void DropDatabase(string name, bool ifExists)
        {
            string canon = S.CanonicalDbName(name);
            if (canon == null) { if (ifExists) return; throw new SqlError(3701, $"Cannot drop the database '{name}', because it does not exist or you do not have permission."); }
            if (F.Db.Equals(canon, StringComparison.OrdinalIgnoreCase)) throw new SqlError(3702, $"Cannot drop database \"{canon}\" because it is currently in use.");
            foreach (var s in S.Sessions.Values) if (s != this && s.Database.Equals(canon, StringComparison.OrdinalIgnoreCase)) throw new SqlError(3702, $"Cannot drop database \"{canon}\" because it is currently in use.");
            if (_attached.Remove(canon)) Run($"DETACH DATABASE {Q(canon)}");
            using (var m = S.Open("master")) using (var cmd = m.CreateCommand()) { cmd.CommandText = "DELETE FROM __databases WHERE name=$n"; cmd.Parameters.AddWithValue("$n", canon); cmd.ExecuteNonQuery(); }
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            foreach (var ext in new[] { "", "-wal", "-shm" }) System.IO.File.Delete(S.DbPath(canon) + ext);
        }

        // ---------------------------------------------------------------- procedures and views

        void DefineProcedure(ProcedureStatementBody pb)
        {
            var so = pb.ProcedureReference.Name;
            string schema = DbSchema(so.DatabaseIdentifier?.Value), name = so.BaseIdentifier.Value;
            string text = pb.ScriptTokenStream == null ? "" : string.Concat(pb.ScriptTokenStream.Skip(pb.FirstTokenIndex).Take(pb.LastTokenIndex - pb.FirstTokenIndex + 1).Select(t => t.Text));
            long? existing = ObjectId(schema, name, "P");
            bool create = pb is CreateProcedureStatement;
            if (create && existing != null) throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
            if (pb is AlterProcedureStatement && existing == null) throw new SqlError(208, $"Invalid object name '{name}'.");
            if (existing != null)
                Run($"UPDATE {schema}.__objects SET definition=@t, modify_date=@d WHERE object_id={existing}", new Dictionary<string, object> { ["@t"] = text, ["@d"] = Now() });
            else
                Run($"INSERT INTO {schema}.__objects(name, schema_id, type, parent_object_id, create_date, modify_date, definition) VALUES (@n, @s, 'P', 0, @d, @d, @t)",
                    new Dictionary<string, object> { ["@n"] = name, ["@s"] = SchemaId(so.SchemaIdentifier?.Value), ["@d"] = Now(), ["@t"] = text });
        }

        void CreateView(CreateViewStatement cv)
        {
            var so = cv.SchemaObjectName;
            string schema = DbSchema(so.DatabaseIdentifier?.Value), name = so.BaseIdentifier.Value;
            var ctx = new Ctx();
            string sql = Query(cv.SelectStatement.QueryExpression, ctx, cv.SelectStatement.WithCtesAndXmlNamespaces);
            if (ctx.Vars.Count > 0) throw new SqlError(40000, "Views cannot reference variables.");
            string cols = cv.Columns.Count > 0 ? "(" + string.Join(", ", cv.Columns.Select(c => Q(c.Value))) + ")" : "";
            Run($"CREATE VIEW {schema}.{Q(name)}{cols} AS {sql}");
            // The named schema is not read, and schema_id is 1 whatever schema the view is created
            // in.
            Run($"INSERT INTO {schema}.__objects(name, schema_id, type, parent_object_id, create_date, modify_date) VALUES (@n, 1, 'V', 0, @d, @d)", new Dictionary<string, object> { ["@n"] = name, ["@d"] = Now() });
        }

        void DropObject(SchemaObjectName so, string type, bool ifExists)
        {
            string schema = DbSchema(so.DatabaseIdentifier?.Value), name = so.BaseIdentifier.Value;
            long? oid = ObjectId(schema, name, type);
            if (oid == null) { if (ifExists) return; throw new SqlError(3701, $"Cannot drop the {(type == "P" ? "procedure" : "view")} '{name}', because it does not exist or you do not have permission."); }
            if (type == "V") Run($"DROP VIEW IF EXISTS {schema}.{Q(name)}");
            Run($"DELETE FROM {schema}.__objects WHERE object_id={oid}");
        }

        // ---------------------------------------------------------------- indexes

        (string schema, string table, long oid) TableOf(SchemaObjectName so)
        {
            var (schema, table) = ResolveTable(so, null);
            long? oid = schema == "temp" ? null : ObjectId(schema, table, "U");
            if (oid == null) throw new SqlError(1088, $"Cannot find the object \"{table}\" because it does not exist or you do not have permissions.");
            return (schema, table, oid.Value);
        }

        void CreateIndex(CreateIndexStatement ci)
        {
            var (schema, table) = ResolveTable(ci.OnName, null);
            var cols = ci.Columns.Select(c => c.Column.MultiPartIdentifier.Identifiers.Last().Value).ToList();
            string name = ci.Name.Value, sqliteName = $"{table}${name}";
            // INCLUDE columns and a filter's WHERE clause are not applied, so a unique filtered
            // index here also rejects duplicates outside its filter.
            Run($"CREATE {(ci.Unique ? "UNIQUE " : "")}INDEX {schema}.{Q(sqliteName)} ON {Q(table)} ({string.Join(", ", ci.Columns.Select(c => Q(c.Column.MultiPartIdentifier.Identifiers.Last().Value) + (c.SortOrder == SortOrder.Descending ? " DESC" : "")))})");
            if (schema == "temp") return;
            long oid = ObjectId(schema, table, "U") ?? throw new SqlError(1088, $"Cannot find the object \"{table}\".");
            var existing = Indexes(schema, oid);
            if (existing.Any(i => name.Equals(i.Name, StringComparison.OrdinalIgnoreCase))) throw new SqlError(1913, $"The operation failed because an index or statistics with name '{name}' already exists on table '{table}'.");
            bool cl = ci.Clustered == true;
            if (cl && existing.Any(i => i.Id == 1)) throw new SqlError(1902, $"Cannot create more than one clustered index on table '{table}'.");
            var ix = new IndexInfo
            {
                Id = cl ? 1 : Math.Max(2, existing.Select(i => i.Id).DefaultIfEmpty(1).Max() + 1), Type = cl ? 1 : 2, Unique = ci.Unique, Name = name, SqliteName = sqliteName,
                Cols = cols, Desc = ci.Columns.Select(c => c.SortOrder == SortOrder.Descending).ToList(), StatsDate = Now()
            };
            ReadIndexOptions(ci.IndexOptions, ix);
            if (cl) Run($"DELETE FROM {schema}.__indexes WHERE object_id={oid} AND index_id=0; DELETE FROM {schema}.__frag WHERE object_id={oid} AND index_id=0");
            AddIndexRow(schema, oid, ix);
            Retrack(schema, table, oid);
        }

        /// <summary>
        /// Only FILLFACTOR given as an integer literal and PAD_INDEX are read. Options such as
        /// IGNORE_DUP_KEY, which change SQL Server's behaviour, have no effect.
        /// </summary>
        static void ReadIndexOptions(IList<IndexOption> options, IndexInfo ix)
        {
            foreach (var o in options)
            {
                if (o.OptionKind == IndexOptionKind.FillFactor && o is IndexExpressionOption e && e.Expression is IntegerLiteral il) ix.FillFactor = int.Parse(il.Value);
                if (o.OptionKind == IndexOptionKind.PadIndex && o is IndexStateOption s) ix.Pad = s.OptionState == OptionState.On;
            }
        }

        void DropIndex(DropIndexStatement di)
        {
            foreach (var clause in di.DropIndexClauses)
            {
                string name; SchemaObjectName obj;
                if (clause is DropIndexClause c) { name = c.Index.Value; obj = c.Object; }
                else { var b = (BackwardsCompatibleDropIndexClause)clause; name = b.Index.BaseIdentifier.Value; obj = new SchemaObjectName(); obj.Identifiers.Add(b.Index.SchemaIdentifier ?? b.Index.BaseIdentifier); if (b.Index.SchemaIdentifier == null) throw new SqlError(159, "Must specify the table name and index name for the DROP INDEX statement."); }
                var (schema, table, oid) = TableOf(obj);
                var ix = Indexes(schema, oid).FirstOrDefault(i => name.Equals(i.Name, StringComparison.OrdinalIgnoreCase));
                if (ix == null) { if (di.IsIfExists) continue; throw new SqlError(3701, $"Cannot drop the index '{table}.{name}', because it does not exist or you do not have permission."); }
                if (ix.SqliteName != null) Run($"DROP INDEX IF EXISTS {schema}.{Q(ix.SqliteName)}");
                Run($"DELETE FROM {schema}.__indexes WHERE object_id={oid} AND index_id={ix.Id}; DELETE FROM {schema}.__frag WHERE object_id={oid} AND index_id={ix.Id}");
                if (ix.Id == 1) AddIndexRow(schema, oid, new IndexInfo { Id = 0, Type = 0 });
                Retrack(schema, table, oid);
            }
        }

        void AlterIndex(AlterIndexStatement ai)
        {
            var (schema, table, oid) = TableOf(ai.OnName);
            var all = Indexes(schema, oid);
            var targets = ai.All ? all.Where(i => i.Id > 0).ToList() : all.Where(i => ai.Name != null && ai.Name.Value.Equals(i.Name, StringComparison.OrdinalIgnoreCase)).ToList();
            if (ai.AlterIndexType == AlterIndexType.Rebuild && ai.All && !all.Any(i => i.Id == 1)) targets.Insert(0, all.First(i => i.Id == 0));
            if (targets.Count == 0) throw new SqlError(1088, $"Cannot find index '{ai.Name?.Value}' on table '{table}'.");
            if (ai.Partition != null && ai.Partition.Number is IntegerLiteral pn && pn.Value != "1")
                throw new SqlError(7732, $"Partition number {pn.Value} is out of range. Partition numbers are from 1 to 1 for this index.");
            foreach (var ix in targets)
            {
                CheckCancel();
                switch (ai.AlterIndexType)
                {
                    case AlterIndexType.Rebuild:
                        {
                            var opts = new IndexInfo { FillFactor = ix.FillFactor, Pad = ix.Pad };
                            ReadIndexOptions(ai.IndexOptions, opts);
                            var layout = LoadLayout(schema, oid, ix) ?? new Layout();
                            layout.Rebuild(ReadEntries(schema, table, ix, all), opts.FillFactor);
                            SaveLayout(schema, oid, ix.Id, layout);
                            Run($"UPDATE {schema}.__indexes SET fill_factor=@f, is_padded=@p, stats_date=@d WHERE object_id={oid} AND index_id={ix.Id}",
                                new Dictionary<string, object> { ["@f"] = opts.FillFactor, ["@p"] = opts.Pad ? 1 : 0, ["@d"] = Now() });
                            break;
                        }
                    case AlterIndexType.Reorganize:
                        {
                            if (ix.Id == 0) break;
                            var layout = LoadLayout(schema, oid, ix) ?? BuildLayout(schema, table, ix, all);
                            layout.Reorganize(ix.FillFactor);
                            SaveLayout(schema, oid, ix.Id, layout);
                            break;
                        }
                    // The index stays in use and its catalog row is unchanged; SQL Server marks it
                    // disabled, and a disabled clustered index makes the table unreadable.
                    case AlterIndexType.Disable:
                        break;
                    default: break; // SET options and the like are accepted
                }
            }
            Done(Tds.CmdOther, 0, false);
        }

        void UpdateStatistics(UpdateStatisticsStatement us)
        {
            var (schema, table, oid) = TableOf(us.SchemaObjectName);
            var names = us.SubElements.Select(s => s.Value).ToList();
            // Only stats_date is stamped, and no statistics are sampled or built.
            Run($"UPDATE {schema}.__indexes SET stats_date=@d WHERE object_id={oid}" + (names.Count > 0 ? " AND name IN (" + string.Join(",", names.Select(Lit)) + ")" : ""),
                new Dictionary<string, object> { ["@d"] = Now() });
        }

        // ---------------------------------------------------------------- fragmentation tracking

        string RowSizeExpr(string schema, string table, string p)
        {
            // The size is an estimate (9 bytes of overhead, fixed sizes, 2 bytes per nvarchar
            // character plus 2) and not SQL Server's record format, so page counts need not match
            // SQL Server's.
            var parts = new List<string> { "9" };
            foreach (var c in TableColumns(schema, table))
            {
                var t = SqlType.Parse(c.type) ?? SqlType.NVarChar;
                string col = p + Q(c.name);
                if (t.FixedSize > 0) parts.Add(t.FixedSize.ToString());
                else if (t.Name is "nvarchar" or "nchar" or "ntext" or "xml") parts.Add($"ifnull(length({col}),0)*2+2");
                else parts.Add($"ifnull(length(CAST({col} AS BLOB)),0)+2");
            }
            return string.Join("+", parts);
        }

        static string KeyExpr(IndexInfo ix, string p) => ix.Id == 0 ? $"json_array({p}rowid)" : "json_array(" + string.Join(", ", ix.Cols.Select(c => p + Q(c))) + ")";

        /// <summary>(Re)creates the triggers that report row changes of a table to the page layout model.</summary>
        void Retrack(string schema, string table, long oid)
        {
            foreach (var s in new[] { "i", "d", "u" }) Run($"DROP TRIGGER IF EXISTS {schema}.{Q(table + "$frag_" + s)}");
            var ixs = Indexes(schema, oid);
            string db = schema.Trim('"').Replace("'", "''");
            string Call(int op, string p) => $"SELECT tsql_fragev('{db}', {oid}, {op}, {p}rowid, {(op == 1 ? RowSizeExpr(schema, table, p) : "0")}{string.Concat(ixs.Select(i => $", {i.Id}, {KeyExpr(i, p)}"))});";
            Run($"CREATE TRIGGER {schema}.{Q(table + "$frag_i")} AFTER INSERT ON {Q(table)} BEGIN {Call(1, "NEW.")} END");
            Run($"CREATE TRIGGER {schema}.{Q(table + "$frag_d")} AFTER DELETE ON {Q(table)} BEGIN {Call(2, "OLD.")} END");
            Run($"CREATE TRIGGER {schema}.{Q(table + "$frag_u")} AFTER UPDATE ON {Q(table)} BEGIN {Call(2, "OLD.")} {Call(1, "NEW.")} END");
        }

        List<Layout.Entry> ReadEntries(string schema, string table, IndexInfo ix, List<IndexInfo> all)
        {
            string size = RowSizeExpr(schema, table, "");
            var list = new List<Layout.Entry>();
            foreach (var r in Rows($"SELECT rowid, {size}, {KeyExpr(ix, "")} FROM {schema}.{Q(table)}"))
            {
                var key = Layout.ParseKey((string)r[2]);
                list.Add(new Layout.Entry { RowId = Convert.ToInt64(r[0]), Key = key, Size = ix.Type == 2 ? Layout.KeySize(key) : Convert.ToInt32(r[1]) });
            }
            return list;
        }

        Layout BuildLayout(string schema, string table, IndexInfo ix, List<IndexInfo> all)
        {
            var l = new Layout { Desc = ix.Desc.ToArray() };
            l.Rebuild(ReadEntries(schema, table, ix, all), ix.FillFactor);
            return l;
        }

        Layout LoadLayout(string schema, long oid, IndexInfo ix)
        {
            var data = Scalar($"SELECT data FROM {schema}.__frag WHERE object_id={oid} AND index_id={ix.Id}") as byte[];
            if (data == null) return null;
            var l = Layout.Load(data); l.Desc = ix.Desc.ToArray();
            return l;
        }

        void SaveLayout(string schema, long oid, int indexId, Layout l)
            => Run($"INSERT OR REPLACE INTO {schema}.__frag(object_id, index_id, data) VALUES ({oid}, {indexId}, @d)", new Dictionary<string, object> { ["@d"] = l.Save() });

        /// <summary>The layout of an index, built from the stored rows when the index has none yet.</summary>
        public Layout GetLayout(string schema, string table, long oid, IndexInfo ix, List<IndexInfo> all)
        {
            var l = LoadLayout(schema, oid, ix);
            if (l != null) return l;
            l = BuildLayout(schema, table, ix, all);
            SaveLayout(schema, oid, ix.Id, l);
            return l;
        }

        void ApplyFragEvents()
        {
            if (_fragEvents.Count == 0) return;
            var events = _fragEvents.ToList(); _fragEvents.Clear();
            foreach (var g in events.GroupBy(e => (e.Db, e.ObjectId)))
            {
                string schema = Q(g.Key.Db);
                string table = (string)Scalar($"SELECT name FROM {schema}.__objects WHERE object_id={g.Key.ObjectId}");
                if (table == null) continue;
                var all = Indexes(schema, g.Key.ObjectId);
                foreach (var ix in all)
                {
                    var l = LoadLayout(schema, g.Key.ObjectId, ix);
                    if (l == null) { SaveLayout(schema, g.Key.ObjectId, ix.Id, BuildLayout(schema, table, ix, all)); continue; }
                    foreach (var e in g)
                    {
                        var k = e.Keys.FirstOrDefault(x => x.indexId == ix.Id);
                        if (k.key == null) continue;
                        var key = Layout.ParseKey(k.key);
                        var entry = new Layout.Entry { RowId = e.RowId, Key = key, Size = ix.Type == 2 ? Layout.KeySize(key) : e.Size };
                        if (e.Op == 1) l.Insert(entry); else l.Delete(entry);
                    }
                    SaveLayout(schema, g.Key.ObjectId, ix.Id, l);
                }
            }
        }

        // ---------------------------------------------------------------- catalog schema

        public static string CreateCatalogSql(int dbid, string schema = "main") => $@"
            PRAGMA {schema}.journal_mode=WAL;
            CREATE TABLE IF NOT EXISTS {schema}.__objects(object_id INTEGER PRIMARY KEY AUTOINCREMENT, name NVARCHAR(128) COLLATE NOCASE, schema_id INT, type CHAR(2),
                parent_object_id INT, create_date DATETIME, modify_date DATETIME, definition NVARCHAR(-1), identity_col NVARCHAR(128));
            INSERT INTO {schema}.sqlite_sequence(name, seq) SELECT '__objects', {dbid * 16777216 + 1000} WHERE NOT EXISTS (SELECT 1 FROM {schema}.sqlite_sequence WHERE name='__objects');
            CREATE TABLE IF NOT EXISTS {schema}.__indexes(object_id INT, index_id INT, name NVARCHAR(128) COLLATE NOCASE, type TINYINT, is_unique BIT, is_primary_key BIT,
                fill_factor TINYINT, is_padded BIT, columns NVARCHAR(4000), sqlite_name NVARCHAR(256), stats_date DATETIME, PRIMARY KEY(object_id, index_id));
            CREATE TABLE IF NOT EXISTS {schema}.__frag(object_id INT, index_id INT, data VARBINARY(-1), PRIMARY KEY(object_id, index_id));";

        /// <summary>
        /// Five msdb job tables with a subset of SQL Server's columns are created; SQL Server's
        /// msdb has more tables and columns.
        /// </summary>
        public const string MsdbSql = @"
            CREATE TABLE dbo.sysjobs(job_id UNIQUEIDENTIFIER PRIMARY KEY, name SYSNAME NOT NULL, enabled TINYINT NOT NULL DEFAULT 1, description NVARCHAR(512), date_created DATETIME DEFAULT GETDATE(), date_modified DATETIME DEFAULT GETDATE());
            CREATE TABLE dbo.syssessions(session_id INT IDENTITY(1,1) PRIMARY KEY, agent_start_date DATETIME NOT NULL);
            CREATE TABLE dbo.sysjobactivity(session_id INT NOT NULL, job_id UNIQUEIDENTIFIER NOT NULL, run_requested_date DATETIME, run_requested_source SYSNAME, queued_date DATETIME,
                start_execution_date DATETIME, last_executed_step_id INT, last_executed_step_date DATETIME, stop_execution_date DATETIME, next_scheduled_run_date DATETIME, job_history_id INT);
            CREATE TABLE dbo.sysjobhistory(instance_id INT IDENTITY(1,1) PRIMARY KEY, job_id UNIQUEIDENTIFIER NOT NULL, step_id INT, step_name SYSNAME, run_status INT, run_date INT, run_time INT, run_duration INT, message NVARCHAR(4000));
            CREATE TABLE dbo.sysjobsteps(job_id UNIQUEIDENTIFIER NOT NULL, step_id INT NOT NULL, step_name SYSNAME, subsystem NVARCHAR(40), command NVARCHAR(MAX), database_name SYSNAME);";
    }
}
