// Stand-in for SQL Server: translates T-SQL queries and DML (ScriptDom AST) into SQLite SQL and infers result types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    /// <summary>Translation state of one statement.</summary>
    public sealed class Ctx
    {
        public readonly HashSet<string> Vars = new();
        public readonly List<Dictionary<string, (string schema, string table)>> Scopes = new();
        public readonly HashSet<string> Ctes = new(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<TSqlFragment, SqlType> SubTypes = new();
        public List<SqlType> Types;
        public List<string> Names;
        public readonly Dictionary<string, List<(string name, string type, bool pk)>> Columns = new(StringComparer.OrdinalIgnoreCase);
    }

    public sealed partial class Session
    {
        // ---------------------------------------------------------------- queries

        string Query(QueryExpression q, Ctx ctx, WithCtesAndXmlNamespaces with = null, List<ScalarExpression> setElements = null)
        {
            string prefix = "";
            if (with != null && with.CommonTableExpressions.Count > 0)
            {
                foreach (var c in with.CommonTableExpressions) ctx.Ctes.Add(c.ExpressionName.Value);
                prefix = "WITH " + string.Join(", ", with.CommonTableExpressions.Select(c =>
                    Q(c.ExpressionName.Value) + (c.Columns.Count > 0 ? "(" + string.Join(", ", c.Columns.Select(x => Q(x.Value))) + ")" : "") + " AS (" + QueryText(c.QueryExpression, ctx, false, null) + ")")) + " ";
            }
            return prefix + QueryText(q, ctx, true, setElements);
        }

        string QueryText(QueryExpression q, Ctx ctx, bool top, List<ScalarExpression> setElements)
        {
            switch (q)
            {
                case QuerySpecification s: return Spec(s, ctx, top, setElements);
                case QueryParenthesisExpression p: return QueryText(p.QueryExpression, ctx, top, setElements);
                case BinaryQueryExpression b:
                    {
                        string op = b.BinaryQueryExpressionType switch { BinaryQueryExpressionType.Union => b.All ? "UNION ALL" : "UNION", BinaryQueryExpressionType.Except => "EXCEPT", _ => "INTERSECT" };
                        string first = QueryText(b.FirstQueryExpression, ctx, top, null);
                        var types = ctx.Types; var names = ctx.Names;
                        string second = QueryText(b.SecondQueryExpression, ctx, false, null);
                        ctx.Types = types; ctx.Names = names;
                        string sql = $"SELECT * FROM ({first}) {op} SELECT * FROM ({second})";
                        if (b.OrderByClause != null) sql += " ORDER BY " + string.Join(", ", b.OrderByClause.OrderByElements.Select(o => Expr(o.Expression, ctx) + (o.SortOrder == SortOrder.Descending ? " DESC" : "")));
                        return sql;
                    }
            }
            throw new SqlError(40000, $"Unsupported query {q.GetType().Name}.");
        }

        string Spec(QuerySpecification s, Ctx ctx, bool top, List<ScalarExpression> setElements)
        {
            ctx.Scopes.Add(new Dictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase));
            try
            {
                string from = s.FromClause == null ? "" : " FROM " + string.Join(", ", s.FromClause.TableReferences.Select(t => TableRef(t, ctx)));
                var items = new List<string>();
                var types = new List<SqlType>();
                var names = new List<string>();
                bool star = false;
                if (setElements != null)
                    foreach (var e in setElements) { items.Add(Expr(e, ctx)); types.Add(TypeOf(e, ctx)); }
                else
                    foreach (var el in s.SelectElements)
                    {
                        switch (el)
                        {
                            case SelectStarExpression st:
                                star = true;
                                items.Add(st.Qualifier == null ? "*" : Q(st.Qualifier.Identifiers.Last().Value) + ".*");
                                break;
                            case SelectScalarExpression se:
                                {
                                    string name = se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null ? cr.MultiPartIdentifier.Identifiers.Last().Value : "");
                                    items.Add(Expr(se.Expression, ctx) + " AS " + Q(name));
                                    types.Add(TypeOf(se.Expression, ctx)); names.Add(name);
                                    break;
                                }
                            default: throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                        }
                    }
                if (top) { ctx.Types = star ? null : types; ctx.Names = star ? null : names; }
                if (s.SelectElements.Count == 1 && !star && setElements == null) ctx.SubTypes[s] = types[0];
                var sb = new System.Text.StringBuilder("SELECT ");
                if (s.UniqueRowFilter == UniqueRowFilter.Distinct) sb.Append("DISTINCT ");
                sb.Append(string.Join(", ", items)).Append(from);
                if (s.WhereClause != null) sb.Append(" WHERE ").Append(Cond(s.WhereClause.SearchCondition, ctx));
                if (s.GroupByClause != null)
                    sb.Append(" GROUP BY ").Append(string.Join(", ", s.GroupByClause.GroupingSpecifications.Select(g => g is ExpressionGroupingSpecification eg ? Expr(eg.Expression, ctx) : throw new SqlError(40000, "Unsupported GROUP BY."))));
                if (s.HavingClause != null) sb.Append(" HAVING ").Append(Cond(s.HavingClause.SearchCondition, ctx));
                if (s.OrderByClause != null)
                    sb.Append(" ORDER BY ").Append(string.Join(", ", s.OrderByClause.OrderByElements.Select(o => OrderItem(o, s, ctx))));
                // The WithTies flag is never checked, so TOP ... WITH TIES acts as a plain TOP and
                // drops tied rows past the limit. SQL Server returns those tied rows.
                if (s.TopRowFilter != null)
                {
                    string n = Expr(s.TopRowFilter.Expression, ctx);
                    if (s.TopRowFilter.Percent) n = $"(SELECT CAST(((COUNT(*) * ({n})) + 99) / 100 AS INTEGER){from}{(s.WhereClause != null ? " WHERE " + Cond(s.WhereClause.SearchCondition, ctx) : "")})";
                    sb.Append(" LIMIT ").Append(n);
                }
                else if (s.OffsetClause != null)
                    sb.Append(" LIMIT ").Append(s.OffsetClause.FetchExpression != null ? Expr(s.OffsetClause.FetchExpression, ctx) : "-1").Append(" OFFSET ").Append(Expr(s.OffsetClause.OffsetExpression, ctx));
                return sb.ToString();
            }
            finally { ctx.Scopes.RemoveAt(ctx.Scopes.Count - 1); }
        }

        string OrderItem(ExpressionWithSortOrder o, QuerySpecification s, Ctx ctx)
        {
            string e = o.Expression is IntegerLiteral il ? il.Value : Expr(o.Expression, ctx);
            return e + (o.SortOrder == SortOrder.Descending ? " DESC" : "");
        }

        // ---------------------------------------------------------------- tables

        string TableRef(TableReference t, Ctx ctx)
        {
            switch (t)
            {
                case NamedTableReference n:
                    {
                        var (schema, table) = ResolveTable(n.SchemaObject, ctx);
                        string alias = n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value;
                        ctx.Scopes[^1][alias] = (schema, table);
                        return (schema == null ? Q(table) : schema + "." + Q(table)) + " AS " + Q(alias);
                    }
                case VariableTableReference v:
                    {
                        var var = Lookup(v.Variable.Name);
                        if (var.Table == null) throw new SqlError(1087, $"Must declare the table variable \"{v.Variable.Name}\".");
                        string alias = v.Alias?.Value ?? v.Variable.Name;
                        ctx.Scopes[^1][alias] = ("temp", var.Table);
                        return "temp." + Q(var.Table) + " AS " + Q(alias);
                    }
                case QualifiedJoin j:
                    {
                        string kind = j.QualifiedJoinType switch { QualifiedJoinType.LeftOuter => "LEFT JOIN", QualifiedJoinType.RightOuter => "RIGHT JOIN", QualifiedJoinType.FullOuter => "FULL JOIN", _ => "JOIN" };
                        string a = TableRef(j.FirstTableReference, ctx), b = TableRef(j.SecondTableReference, ctx);
                        return $"{a} {kind} {b} ON {Cond(j.SearchCondition, ctx)}";
                    }
                case UnqualifiedJoin u:
                    {
                        // CROSS APPLY and OUTER APPLY raise error 40000 here, while SQL Server
                        // runs them.
                        if (u.UnqualifiedJoinType != UnqualifiedJoinType.CrossJoin) throw new SqlError(40000, "APPLY is not supported by the stand-in.");
                        return $"{TableRef(u.FirstTableReference, ctx)} CROSS JOIN {TableRef(u.SecondTableReference, ctx)}";
                    }
                case JoinParenthesisTableReference jp: return "(" + TableRef(jp.Join, ctx) + ")";
                case QueryDerivedTable d:
                    {
                        var inner = new Ctx(); foreach (var c in ctx.Ctes) inner.Ctes.Add(c);
                        inner.Scopes.AddRange(ctx.Scopes.Take(ctx.Scopes.Count - 1));
                        string sql = QueryText(d.QueryExpression, inner, true, null);
                        foreach (var v in inner.Vars) ctx.Vars.Add(v);
                        string alias = d.Alias.Value;
                        string cols = d.Columns.Count > 0 ? " (" + string.Join(", ", d.Columns.Select(c => Q(c.Value))) + ")" : "";
                        // The derived table's column list is only tested for emptiness and is
                        // never applied, so the inner query's own column names stay visible. SQL
                        // Server instead renames the derived table's columns to that list.
                        if (cols != "") return $"(SELECT * FROM ({sql})) AS {Q(alias)}";
                        return $"({sql}) AS {Q(alias)}";
                    }
                case SchemaObjectFunctionTableReference f:
                    {
                        var args = f.Parameters.Select(p => p is DefaultLiteral ? null : Eval(p, out _)).ToList();
                        string table = Catalog.Function(this, f.SchemaObject.BaseIdentifier.Value, args);
                        string alias = f.Alias?.Value ?? f.SchemaObject.BaseIdentifier.Value;
                        ctx.Scopes[^1][alias] = ("temp", table);
                        return "temp." + Q(table) + " AS " + Q(alias);
                    }
            }
            throw new SqlError(40000, $"Unsupported table source {t.GetType().Name}.");
        }

        static readonly HashSet<string> LegacyViews = new(StringComparer.OrdinalIgnoreCase)
        { "sysprocesses", "sysobjects", "sysindexes", "sysdatabases", "syscolumns", "systypes", "sysusers", "sysfiles", "sysperfinfo", "syslogins", "sysconfigures", "syscurconfigs" };

        /// <summary>The SQLite schema (quoted) and table a T-SQL object name stands for.</summary>
        public (string schema, string table) ResolveTable(SchemaObjectName so, Ctx ctx)
        {
            string name = so.BaseIdentifier.Value, schema = so.SchemaIdentifier?.Value, db = so.DatabaseIdentifier?.Value;
            if (name.StartsWith("#")) return ("temp", name);
            if (db == null && schema == null && ctx != null && ctx.Ctes.Contains(name)) return (null, name);
            if (schema != null && (schema.Equals("sys", StringComparison.OrdinalIgnoreCase) || schema.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase)))
                return ("temp", Catalog.View(this, db ?? F.Db, schema.ToLowerInvariant() + "." + name.ToLowerInvariant()));
            string dbs = DbSchema(db);
            if (LegacyViews.Contains(name) && Scalar($"SELECT 1 FROM {dbs}.sqlite_master WHERE type IN ('table','view') AND name=@n", new Dictionary<string, object> { ["@n"] = name }) == null)
                return ("temp", Catalog.View(this, db ?? F.Db, "sys." + name.ToLowerInvariant()));
            return (dbs, name);
        }

        public string TableName(SchemaObjectName so, bool forCreate = false)
        {
            var (schema, table) = ResolveTable(so, null);
            return schema + "." + Q(table);
        }

        /// <summary>Columns of a SQLite table: name, declared T-SQL type, part of the rowid primary key.</summary>
        public List<(string name, string type, bool pk)> TableColumns(string schema, string table, Ctx ctx = null)
        {
            string key = schema + "." + table;
            if (ctx != null && ctx.Columns.TryGetValue(key, out var cached)) return cached;
            var list = Rows($"PRAGMA {schema}.table_info({Q(table)})").Select(r => ((string)r[1], (string)r[2], Convert.ToInt64(r[5]) > 0)).ToList();
            if (ctx != null) ctx.Columns[key] = list;
            return list;
        }

        // ---------------------------------------------------------------- DML

        string Dml(TSqlStatement st, Ctx ctx, out bool identity)
        {
            identity = false;
            ctx.Scopes.Add(new Dictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase));
            switch (st)
            {
                case InsertStatement ins:
                    {
                        var spec = ins.InsertSpecification;
                        var (schema, table) = Target(spec.Target, ctx, out _);
                        var cols = TableColumns(schema, table);
                        identity = cols.Any(c => c.pk && c.type.Equals("INTEGER", StringComparison.OrdinalIgnoreCase));
                        string target = schema + "." + Q(table);
                        string collist = spec.Columns.Count > 0 ? " (" + string.Join(", ", spec.Columns.Select(c => Q(c.MultiPartIdentifier.Identifiers.Last().Value))) + ")" : "";
                        string prefix = ins.WithCtesAndXmlNamespaces != null ? Query(new QuerySpecification(), ctx, ins.WithCtesAndXmlNamespaces).Replace("SELECT ", "") : "";
                        switch (spec.InsertSource)
                        {
                            case ValuesInsertSource v when v.IsDefaultValues: return $"INSERT INTO {target} DEFAULT VALUES";
                            case ValuesInsertSource v:
                                return $"INSERT INTO {target}{collist} VALUES " + string.Join(", ", v.RowValues.Select(r => "(" + string.Join(", ", r.ColumnValues.Select(x => Expr(x, ctx))) + ")"));
                            case SelectInsertSource s:
                                return $"INSERT INTO {target}{collist} " + Query(s.Select, ctx, ins.WithCtesAndXmlNamespaces);
                        }
                        // INSERT ... EXEC raises error 40000 here, while SQL Server inserts the
                        // result set of the executed procedure or batch.
                        throw new SqlError(40000, "INSERT ... EXEC is not supported by the stand-in.");
                    }
                case UpdateStatement upd:
                    {
                        var spec = upd.UpdateSpecification;
                        return Modify(spec.Target, spec.FromClause, spec.WhereClause, spec.TopRowFilter, ctx, (alias, inner) =>
                            "SET " + string.Join(", ", spec.SetClauses.Select(c =>
                            {
                                if (c is not AssignmentSetClause a || a.Column == null) throw new SqlError(40000, "Unsupported SET clause in UPDATE.");
                                string col = Q(a.Column.MultiPartIdentifier.Identifiers.Last().Value);
                                string value = Expr(a.NewValue, ctx);
                                if (a.AssignmentKind == AssignmentKind.AddEquals) value = $"{col} + {value}";
                                return inner == null ? $"{col} = {value}" : $"{col} = (SELECT {value} {inner} LIMIT 1)";
                            })), "UPDATE");
                    }
                case DeleteStatement del:
                    {
                        var spec = del.DeleteSpecification;
                        return Modify(spec.Target, spec.FromClause, spec.WhereClause, spec.TopRowFilter, ctx, null, "DELETE");
                    }
            }
            throw new SqlError(40000, "Unsupported statement.");
        }

        (string schema, string table) Target(TableReference t, Ctx ctx, out string name)
        {
            switch (t)
            {
                case NamedTableReference n: name = n.SchemaObject.BaseIdentifier.Value; return ResolveTable(n.SchemaObject, ctx);
                case VariableTableReference v: name = v.Variable.Name; return ("temp", Lookup(v.Variable.Name).Table ?? throw new SqlError(1087, $"Must declare the table variable \"{v.Variable.Name}\"."));
            }
            throw new SqlError(40000, "Unsupported DML target.");
        }

        /// <summary>UPDATE/DELETE, with FROM and joins rewritten as correlated subqueries on rowid.</summary>
        string Modify(TableReference targetRef, FromClause from, WhereClause where, TopRowFilter topFilter, Ctx ctx, Func<string, string, string> setClause, string verb)
        {
            // the target may name an alias of the FROM clause
            if (from != null && targetRef is NamedTableReference tn && tn.SchemaObject.SchemaIdentifier == null)
            {
                TableReference byAlias = null;
                void Look(TableReference t)
                {
                    switch (t)
                    {
                        case NamedTableReference n when n.Alias != null && n.Alias.Value.Equals(tn.SchemaObject.BaseIdentifier.Value, StringComparison.OrdinalIgnoreCase): byAlias = n; break;
                        case VariableTableReference v when v.Alias != null && v.Alias.Value.Equals(tn.SchemaObject.BaseIdentifier.Value, StringComparison.OrdinalIgnoreCase): byAlias = v; break;
                        case JoinTableReference j: Look(j.FirstTableReference); Look(j.SecondTableReference); break;
                        case JoinParenthesisTableReference jp: Look(jp.Join); break;
                    }
                }
                foreach (var t in from.TableReferences) Look(t);
                if (byAlias != null) { var (s2, t2) = Target(byAlias, ctx, out _); return ModifyOn(s2, t2, tn.SchemaObject.BaseIdentifier.Value, from, where, topFilter, ctx, setClause, verb); }
            }
            var (schema, table) = Target(targetRef, ctx, out string targetName);
            return ModifyOn(schema, table, targetName, from, where, topFilter, ctx, setClause, verb);
        }

        string ModifyOn(string schema, string table, string targetName, FromClause from, WhereClause where, TopRowFilter topFilter, Ctx ctx, Func<string, string, string> setClause, string verb)
        {
            string target = schema + "." + Q(table);
            if (from == null)
            {
                ctx.Scopes[^1][targetName] = (schema, table);
                ctx.Scopes[^1][table] = (schema, table);
                string w = where != null ? " WHERE " + Cond(where.SearchCondition, ctx) : "";
                if (topFilter != null) w = $" WHERE rowid IN (SELECT rowid FROM {target}{w} LIMIT {Expr(topFilter.Expression, ctx)})";
                string head = verb == "UPDATE" ? $"UPDATE {target} AS {Q(targetName)} " + setClause(targetName, null) : $"DELETE FROM {target} AS {Q(targetName)}";
                return head + w;
            }
            // find the target among the FROM tables (by alias or name)
            string alias = null;
            void Find(TableReference t)
            {
                switch (t)
                {
                    case NamedTableReference n:
                        if ((n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value).Equals(targetName, StringComparison.OrdinalIgnoreCase)
                            || n.Alias == null && n.SchemaObject.BaseIdentifier.Value.Equals(table, StringComparison.OrdinalIgnoreCase) && alias == null)
                            alias = n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value;
                        break;
                    case VariableTableReference v: if ((v.Alias?.Value ?? v.Variable.Name).Equals(targetName, StringComparison.OrdinalIgnoreCase)) alias = v.Alias?.Value ?? v.Variable.Name; break;
                    case JoinTableReference j: Find(j.FirstTableReference); Find(j.SecondTableReference); break;
                    case JoinParenthesisTableReference jp: Find(jp.Join); break;
                }
            }
            foreach (var t in from.TableReferences) Find(t);
            string outer = alias != null ? "__target" : targetName;
            if (alias == null) ctx.Scopes[^1][targetName] = (schema, table);
            string fromSql = " FROM " + string.Join(", ", from.TableReferences.Select(t => TableRef(t, ctx)));
            string cond = where != null ? Cond(where.SearchCondition, ctx) : "1=1";
            string limit = topFilter != null ? " LIMIT " + Expr(topFilter.Expression, ctx) : "";
            string match = alias != null ? $"{Q(alias)}.rowid = {Q(outer)}.rowid AND " : "";
            string inner = $"{fromSql} WHERE {match}({cond})";
            string filter = alias != null ? $" WHERE {Q(outer)}.rowid IN (SELECT {Q(alias)}.rowid{fromSql} WHERE {cond}{limit})" : $" WHERE EXISTS (SELECT 1{fromSql} WHERE {cond})";
            return verb == "UPDATE" ? $"UPDATE {target} AS {Q(outer)} {setClause(outer, inner)}{filter}" : $"DELETE FROM {target} AS {Q(outer)}{filter}";
        }

        // ---------------------------------------------------------------- expressions

        static string Lit(string s) => s == null ? "NULL" : "'" + s.Replace("'", "''") + "'";

        static string Lit(object v) => v switch
        {
            null => "NULL",
            long l => l.ToString(CultureInfo.InvariantCulture),
            int i => i.ToString(CultureInfo.InvariantCulture),
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            byte[] b => "X'" + Convert.ToHexString(b) + "'",
            _ => Lit(Convert.ToString(v, CultureInfo.InvariantCulture))
        };

        public string Expr(ScalarExpression e, Ctx ctx)
        {
            switch (e)
            {
                case IntegerLiteral i: return i.Value;
                case NumericLiteral n: return n.Value;
                case RealLiteral r: return r.Value;
                case MoneyLiteral m: return m.Value.TrimStart('$');
                case StringLiteral s: return Lit(s.Value);
                case NullLiteral: return "NULL";
                case BinaryLiteral b: return "X'" + b.Value.Substring(2) + (b.Value.Length % 2 == 1 ? "0" : "") + "'";
                case DefaultLiteral: return "DEFAULT";
                case VariableReference v:
                    {
                        var var = Lookup(v.Name);
                        string p = "@" + v.Name.TrimStart('@').ToLowerInvariant();
                        ctx.Vars.Add(v.Name.ToLowerInvariant());
                        return var.Type != null && (var.Type.Name is "datetime" or "smalldatetime" or "datetime2" or "date") ? p : p;
                    }
                case GlobalVariableExpression g: return Lit(Global(g.Name));
                case ColumnReferenceExpression c:
                    {
                        if (c.ColumnType == ColumnType.Wildcard) return "*";
                        var ids = c.MultiPartIdentifier.Identifiers;
                        if (ids.Count == 1) return Q(ids[0].Value);
                        return Q(ids[^2].Value) + "." + Q(ids[^1].Value);
                    }
                case ParenthesisExpression p: return "(" + Expr(p.Expression, ctx) + ")";
                case UnaryExpression u:
                    return (u.UnaryExpressionType == UnaryExpressionType.Negative ? "-" : u.UnaryExpressionType == UnaryExpressionType.BitwiseNot ? "~" : "+") + Expr(u.Expression, ctx);
                case BinaryExpression b:
                    {
                        string a = Expr(b.FirstExpression, ctx), c2 = Expr(b.SecondExpression, ctx);
                        switch (b.BinaryExpressionType)
                        {
                            case BinaryExpressionType.Add:
                                {
                                    var ta = TypeOf(b.FirstExpression, ctx); var tb = TypeOf(b.SecondExpression, ctx);
                                    if (ta != null && ta.IsChar || tb != null && tb.IsChar) return $"({a} || {c2})";
                                    if (ta != null && tb != null && ta.IsNumeric && tb.IsNumeric) return $"({a} + {c2})";
                                    return $"tsql_add({a}, {c2})";
                                }
                            case BinaryExpressionType.Subtract: return $"({a} - {c2})";
                            case BinaryExpressionType.Multiply: return $"({a} * {c2})";
                            case BinaryExpressionType.Divide:
                                {
                                    return $"tsql_div({a}, {c2})";
                                }
                            case BinaryExpressionType.Modulo: return $"({a} % {c2})";
                            case BinaryExpressionType.BitwiseAnd: return $"({a} & {c2})";
                            case BinaryExpressionType.BitwiseOr: return $"({a} | {c2})";
                            default: return $"(({a} | {c2}) - ({a} & {c2}))";
                        }
                    }
                case CastCall cc: return $"tsql_cast({Expr(cc.Parameter, ctx)}, {Lit(TypeOf(cc.DataType).ToString())})";
                case TryCastCall tc: return $"tsql_trycast({Expr(tc.Parameter, ctx)}, {Lit(TypeOf(tc.DataType).ToString())})";
                case ConvertCall cv: return $"tsql_convert({Expr(cv.Parameter, ctx)}, {Lit(TypeOf(cv.DataType).ToString())}, {(cv.Style != null ? Expr(cv.Style, ctx) : "0")})";
                case TryConvertCall tcv: return $"tsql_trycast({Expr(tcv.Parameter, ctx)}, {Lit(TypeOf(tcv.DataType).ToString())})";
                case SearchedCaseExpression sc:
                    return "CASE " + string.Join(" ", sc.WhenClauses.Select(w => $"WHEN {Cond(w.WhenExpression, ctx)} THEN {Expr(w.ThenExpression, ctx)}")) + (sc.ElseExpression != null ? " ELSE " + Expr(sc.ElseExpression, ctx) : "") + " END";
                case SimpleCaseExpression sc:
                    return "CASE " + Expr(sc.InputExpression, ctx) + " " + string.Join(" ", sc.WhenClauses.Select(w => $"WHEN {Expr(w.WhenExpression, ctx)} THEN {Expr(w.ThenExpression, ctx)}")) + (sc.ElseExpression != null ? " ELSE " + Expr(sc.ElseExpression, ctx) : "") + " END";
                case CoalesceExpression co: return "coalesce(" + string.Join(", ", co.Expressions.Select(x => Expr(x, ctx))) + (co.Expressions.Count == 1 ? ", NULL" : "") + ")";
                case NullIfExpression ni: return $"nullif({Expr(ni.FirstExpression, ctx)}, {Expr(ni.SecondExpression, ctx)})";
                case IIfCall ii: return $"CASE WHEN {Cond(ii.Predicate, ctx)} THEN {Expr(ii.ThenExpression, ctx)} ELSE {Expr(ii.ElseExpression, ctx)} END";
                case ScalarSubquery sq:
                    {
                        string sql = QueryText(sq.QueryExpression, ctx, false, null);
                        if (sq.QueryExpression is QuerySpecification qs && ctx.SubTypes.TryGetValue(qs, out var t)) ctx.SubTypes[sq] = t;
                        return "(" + sql + ")";
                    }
                case LeftFunctionCall l: return $"substr({Expr(l.Parameters[0], ctx)}, 1, {Expr(l.Parameters[1], ctx)})";
                case RightFunctionCall r: return $"tsql_right({Expr(r.Parameters[0], ctx)}, {Expr(r.Parameters[1], ctx)})";
                case ParameterlessCall pc:
                    return pc.ParameterlessCallType switch
                    {
                        ParameterlessCallType.CurrentTimestamp => "tsql_getdate()",
                        ParameterlessCallType.SystemUser => Lit(Login),
                        _ => Lit("dbo")
                    };
                case FunctionCall f: return Call(f, ctx);
            }
            throw new SqlError(40000, $"The stand-in does not support the expression {e.GetType().Name}.");
        }

        string Call(FunctionCall f, Ctx ctx)
        {
            string name = f.FunctionName.Value.ToUpperInvariant();
            var ps = f.Parameters;
            string Arg(int i) => Expr(ps[i], ctx);
            string Args() => string.Join(", ", ps.Select(p => Expr(p, ctx)));
            string over = "";
            if (f.OverClause != null)
            {
                var parts = new List<string>();
                if (f.OverClause.Partitions.Count > 0) parts.Add("PARTITION BY " + string.Join(", ", f.OverClause.Partitions.Select(p => Expr(p, ctx))));
                if (f.OverClause.OrderByClause != null) parts.Add("ORDER BY " + string.Join(", ", f.OverClause.OrderByClause.OrderByElements.Select(o => Expr(o.Expression, ctx) + (o.SortOrder == SortOrder.Descending ? " DESC" : ""))));
                over = " OVER (" + string.Join(" ", parts) + ")";
            }
            string distinct = f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "";
            switch (name)
            {
                case "ISNULL": return $"ifnull({Arg(0)}, {Arg(1)})";
                case "COUNT": case "COUNT_BIG": return $"count({distinct}{Args()}){over}";
                case "SUM": case "MAX": case "MIN": return $"{name.ToLowerInvariant()}({distinct}{Args()}){over}";
                case "AVG": return $"avg({distinct}{Args()}){over}";
                case "ROW_NUMBER": case "RANK": case "DENSE_RANK": return $"{name.ToLowerInvariant()}(){over}";
                case "SUBSTRING": return $"substr({Args()})";
                case "UPPER": case "LOWER": case "REPLACE": case "ABS": case "NULLIF":
                    return $"{name.ToLowerInvariant()}({Args()})";
                case "LTRIM": case "RTRIM": case "TRIM": return $"{name.ToLowerInvariant()}({Arg(0)}, ' ')";
                case "ROUND": return $"tsql_round({Arg(0)}, {Arg(1)})";
                case "GETDATE": case "SYSDATETIME": case "CURRENT_TIMESTAMP": return "tsql_getdate()";
                case "GETUTCDATE": case "SYSUTCDATETIME": return "tsql_getutcdate()";
                case "DATEADD": case "DATEDIFF": case "DATEPART": case "DATENAME":
                    return $"tsql_{name.ToLowerInvariant()}({Lit(DatePart(ps[0]))}, {string.Join(", ", ps.Skip(1).Select(p => Expr(p, ctx)))})";
                case "YEAR": case "MONTH": case "DAY": return $"tsql_datepart({Lit(name.ToLowerInvariant())}, {Arg(0)})";
                case "SCOPE_IDENTITY": return F.ScopeIdentity?.ToString() ?? "NULL";
                case "ERROR_MESSAGE": return Lit(_caught?.Message);
                case "ERROR_NUMBER": return _caught == null ? "NULL" : _caught.Number.ToString();
                case "ERROR_SEVERITY": return _caught == null ? "NULL" : _caught.Class.ToString();
                case "ERROR_STATE": return _caught == null ? "NULL" : _caught.State.ToString();
                // ERROR_LINE is fixed at 1 whenever an error was caught. SQL Server returns the
                // line on which the error occurred.
                case "ERROR_LINE": return _caught == null ? "NULL" : "1";
                case "ERROR_PROCEDURE": return _caught == null ? "NULL" : Lit(F.Proc);
                // Only 1 or 0 is produced, so XACT_STATE never gives -1 here. SQL Server gives -1
                // when the open transaction cannot be committed.
                case "XACT_STATE": return TranCount > 0 ? "1" : "0";
                case "NEWID": return "tsql_newid()";
                // Any seed argument to RAND is ignored and each call draws a fresh random value.
                // In SQL Server, RAND(seed) restarts the sequence and repeats it for the same
                // seed.
                case "RAND": return "(abs(random()) % 1000000) / 1000000.0";
            }
            return $"tsql_{name.ToLowerInvariant()}({Args()})";
        }

        static string DatePart(ScalarExpression e) => e switch
        {
            ColumnReferenceExpression c => c.MultiPartIdentifier.Identifiers.Last().Value.ToLowerInvariant(),
            StringLiteral s => s.Value.ToLowerInvariant(),
            _ => "day"
        };

        public string Cond(BooleanExpression b, Ctx ctx)
        {
            switch (b)
            {
                case BooleanBinaryExpression bb:
                    return $"({Cond(bb.FirstExpression, ctx)} {(bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? "AND" : "OR")} {Cond(bb.SecondExpression, ctx)})";
                case BooleanNotExpression n: return $"NOT ({Cond(n.Expression, ctx)})";
                case BooleanParenthesisExpression p: return "(" + Cond(p.Expression, ctx) + ")";
                case BooleanComparisonExpression c:
                    {
                        string op = c.ComparisonType switch
                        {
                            BooleanComparisonType.Equals => "=", BooleanComparisonType.GreaterThan => ">", BooleanComparisonType.LessThan => "<",
                            BooleanComparisonType.GreaterThanOrEqualTo => ">=", BooleanComparisonType.LessThanOrEqualTo => "<=",
                            BooleanComparisonType.NotLessThan => ">=", BooleanComparisonType.NotGreaterThan => "<=", _ => "<>"
                        };
                        // Every comparison gets COLLATE NOCASE, so text compares without regard to
                        // case whatever collation the column has. In SQL Server a case-sensitive
                        // collation makes the comparison case-sensitive.
                        return $"({Expr(c.FirstExpression, ctx)} {op} {Expr(c.SecondExpression, ctx)} COLLATE NOCASE)";
                    }
                case BooleanIsNullExpression n: return $"({Expr(n.Expression, ctx)} IS {(n.IsNot ? "NOT " : "")}NULL)";
                case InPredicate i:
                    {
                        string list = i.Subquery != null ? QueryText(i.Subquery.QueryExpression, ctx, false, null) : string.Join(", ", i.Values.Select(v => Expr(v, ctx)));
                        return $"({Expr(i.Expression, ctx)} {(i.NotDefined ? "NOT " : "")}IN ({list}))";
                    }
                case LikePredicate l:
                    // The pattern is passed to SQLite LIKE unchanged, and SQLite LIKE has no [abc]
                    // or [^abc] character classes. SQL Server LIKE supports them.
                    return $"({Expr(l.FirstExpression, ctx)} {(l.NotDefined ? "NOT " : "")}LIKE {Expr(l.SecondExpression, ctx)}{(l.EscapeExpression != null ? " ESCAPE " + Expr(l.EscapeExpression, ctx) : "")})";
                case BooleanTernaryExpression t:
                    return $"({Expr(t.FirstExpression, ctx)} {(t.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? "NOT " : "")}BETWEEN {Expr(t.SecondExpression, ctx)} AND {Expr(t.ThirdExpression, ctx)})";
                case ExistsPredicate ex: return $"EXISTS ({QueryText(ex.Subquery.QueryExpression, ctx, false, null)})";
            }
            throw new SqlError(40000, $"The stand-in does not support the condition {b.GetType().Name}.");
        }

        object Global(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "@@ROWCOUNT": return _rowCount;
                case "@@IDENTITY": return _identity;
                case "@@ERROR": return (long)_lastError;
                case "@@TRANCOUNT": return (long)TranCount;
                case "@@VERSION": return Server.Version;
                case "@@SERVERNAME": return S.Name;
                // @@SERVICENAME is fixed at MSSQLSERVER. SQL Server returns the instance name when
                // it runs as a named instance.
                case "@@SERVICENAME": return "MSSQLSERVER";
                case "@@SPID": return (long)Spid;
                case "@@LANGUAGE": return "us_english";
                case "@@NESTLEVEL": return (long)_procDepth;
                // @@FETCH_STATUS is always -1 in this stub. SQL Server reports the result of the
                // last cursor FETCH, which is 0 when it succeeded.
                case "@@FETCH_STATUS": return -1L;
                case "@@MAX_CONNECTIONS": return 32767L;
                // @@DBTS here is the bytes of the current local clock ticks. SQL Server returns
                // the database's last-used rowversion value.
                case "@@DBTS": return BitConverter.GetBytes(DateTime.Now.Ticks);
                case "@@MAX_PRECISION": return 38L;
                case "@@OPTIONS": return 5496L;
                // @@PROCID is always 0 in this stub, whereas SQL Server returns the object ID of
                // the running module. @@IO_BUSY on the next lines is likewise fixed at 0.
                case "@@PROCID": return 0L;
                case "@@TIMETICKS": return 31250L;
                case "@@CPU_BUSY": return (long)(System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime.TotalMilliseconds / 31.25);
                case "@@IO_BUSY": return 0L;
                case "@@IDLE": return (long)(((DateTime.Now - S.StartTime).TotalMilliseconds * Environment.ProcessorCount - System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime.TotalMilliseconds) / 31.25);
                // @@CONNECTIONS here counts the sessions that are open now. SQL Server counts
                // every connection attempt since the server started.
                case "@@CONNECTIONS": return (long)S.Sessions.Count;
                // An unrecognised @@ name yields 0 in this stub.
                default: return 0L;
            }
        }

        // ---------------------------------------------------------------- types

        public static SqlType TypeOf(DataTypeReference d)
        {
            string name = d.Name.BaseIdentifier.Value;
            if (d is ParameterizedDataTypeReference p && p.Parameters.Count > 0)
                name += "(" + string.Join(",", p.Parameters.Select(x => x.Value)) + ")";
            // A type name that SqlType.Parse cannot read falls back to nvarchar here. SQL Server
            // raises an error for a data type it cannot find.
            return SqlType.Parse(name) ?? SqlType.NVarChar;
        }

        SqlType TypeOf(ScalarExpression e, Ctx ctx)
        {
            switch (e)
            {
                case IntegerLiteral i: return long.TryParse(i.Value, out var l) && l is >= int.MinValue and <= int.MaxValue ? SqlType.Int : SqlType.BigInt;
                case NumericLiteral n:
                    {
                        string v = n.Value.TrimStart('-', '+');
                        int dot = v.IndexOf('.'); int scale = dot < 0 ? 0 : v.Length - dot - 1;
                        return SqlType.Parse($"numeric({Math.Max(v.Replace(".", "").Length, 1)},{scale})");
                    }
                case RealLiteral: return SqlType.Float;
                case MoneyLiteral: return SqlType.Parse("money");
                case StringLiteral s: return SqlType.Parse(s.IsNational ? "nvarchar(4000)" : "varchar(8000)");
                case NullLiteral: return null;
                case VariableReference v: return F.Vars.TryGetValue(v.Name, out var var) ? var.Type : null;
                case GlobalVariableExpression g:
                    return g.Name.ToUpperInvariant() switch
                    {
                        "@@IDENTITY" => SqlType.Numeric38, "@@VERSION" or "@@SERVERNAME" or "@@SERVICENAME" or "@@LANGUAGE" => SqlType.NVarChar,
                        "@@SPID" or "@@NESTLEVEL" => SqlType.Parse("smallint"), "@@DBTS" => SqlType.VarBinary, _ => SqlType.Int
                    };
                case ColumnReferenceExpression c:
                    {
                        if (c.ColumnType == ColumnType.Wildcard || c.MultiPartIdentifier == null) return null;
                        var ids = c.MultiPartIdentifier.Identifiers;
                        string col = ids[^1].Value, alias = ids.Count > 1 ? ids[^2].Value : null;
                        for (int s = ctx.Scopes.Count - 1; s >= 0; s--)
                            foreach (var kv in ctx.Scopes[s])
                            {
                                if (alias != null && !kv.Key.Equals(alias, StringComparison.OrdinalIgnoreCase)) continue;
                                if (kv.Value.schema == null) continue;
                                var hit = TableColumns(kv.Value.schema, kv.Value.table, ctx).FirstOrDefault(x => x.name.Equals(col, StringComparison.OrdinalIgnoreCase));
                                if (hit.name != null) return SqlType.Parse(hit.type);
                            }
                        return null;
                    }
                case ParenthesisExpression p: return TypeOf(p.Expression, ctx);
                case UnaryExpression u: return TypeOf(u.Expression, ctx);
                case BinaryExpression b:
                    {
                        var ta = TypeOf(b.FirstExpression, ctx); var tb = TypeOf(b.SecondExpression, ctx);
                        if (b.BinaryExpressionType == BinaryExpressionType.Add && (ta != null && ta.IsChar || tb != null && tb.IsChar)) return SqlType.NVarChar;
                        if (b.BinaryExpressionType == BinaryExpressionType.Divide && ta != null && tb != null && (ta.Name is "decimal" or "numeric" || tb.Name is "decimal" or "numeric") && !(ta.Name is "float" or "real" || tb.Name is "float" or "real")) return SqlType.Parse("decimal(38,6)");
                        return SqlType.Promote(ta, tb);
                    }
                case CastCall cc: return TypeOf(cc.DataType);
                case ConvertCall cv: return TypeOf(cv.DataType);
                case TryCastCall tc: return TypeOf(tc.DataType);
                case TryConvertCall tcv: return TypeOf(tcv.DataType);
                case SearchedCaseExpression sc: return sc.WhenClauses.Select(w => TypeOf(w.ThenExpression, ctx)).Append(sc.ElseExpression == null ? null : TypeOf(sc.ElseExpression, ctx)).Aggregate((SqlType)null, SqlType.Promote);
                case SimpleCaseExpression sc: return sc.WhenClauses.Select(w => TypeOf(w.ThenExpression, ctx)).Append(sc.ElseExpression == null ? null : TypeOf(sc.ElseExpression, ctx)).Aggregate((SqlType)null, SqlType.Promote);
                case CoalesceExpression co: return co.Expressions.Select(x => TypeOf(x, ctx)).Aggregate((SqlType)null, SqlType.Promote);
                case NullIfExpression ni: return TypeOf(ni.FirstExpression, ctx);
                case IIfCall ii: return SqlType.Promote(TypeOf(ii.ThenExpression, ctx), TypeOf(ii.ElseExpression, ctx));
                case ScalarSubquery sq: return ctx.SubTypes.TryGetValue(sq, out var st) ? st : null;
                case LeftFunctionCall: case RightFunctionCall: return SqlType.NVarChar;
                case ParameterlessCall pc: return pc.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? SqlType.DateTime : SqlType.NVarChar;
                case FunctionCall f:
                    {
                        SqlType A(int i) => f.Parameters.Count > i ? TypeOf(f.Parameters[i], ctx) : null;
                        switch (f.FunctionName.Value.ToUpperInvariant())
                        {
                            case "COUNT": case "LEN": case "DATALENGTH": case "CHARINDEX": case "PATINDEX": case "DATEDIFF": case "DATEPART": case "YEAR": case "MONTH": case "DAY":
                            case "DB_ID": case "OBJECT_ID": case "SCHEMA_ID": case "IS_SRVROLEMEMBER": case "IS_MEMBER": case "ISNUMERIC": case "OBJECTPROPERTY": case "INDEXPROPERTY":
                            case "ERROR_NUMBER": case "ERROR_SEVERITY": case "ERROR_STATE": case "ERROR_LINE": case "ASCII": case "UNICODE": case "SIGN_": case "HAS_DBACCESS": case "COLUMNPROPERTY":
                            case "HAS_PERMS_BY_NAME": case "USER_ID": case "SUSER_ID":
                                return SqlType.Int;
                            case "COUNT_BIG": case "ROW_NUMBER": case "RANK": case "DENSE_RANK": return SqlType.BigInt;
                            case "XACT_STATE": return SqlType.Parse("smallint");
                            case "SUM": { var t = A(0); return t != null && t.IsInteger && t.Name != "bigint" ? SqlType.Int : t != null && t.Name is "decimal" or "numeric" ? SqlType.Parse($"decimal(38,{t.Scale})") : t; }
                            case "AVG": { var t = A(0); return t != null && t.IsInteger ? SqlType.Int : t; }
                            case "MAX": case "MIN": case "ABS": case "ROUND": case "CEILING": case "FLOOR": case "ISNULL": case "SIGN": return A(0);
                            case "GETDATE": case "GETUTCDATE": case "SYSDATETIME": case "SYSUTCDATETIME": case "DATEADD": case "STATS_DATE": case "CURRENT_TIMESTAMP": return SqlType.DateTime;
                            case "POWER": case "SQRT": case "LOG": case "LOG10": case "EXP": case "PI": case "RAND": case "SQUARE": return SqlType.Float;
                            case "NEWID": return SqlType.Guid;
                            case "SCOPE_IDENTITY": case "IDENT_CURRENT": return SqlType.Numeric38;
                            case "SERVERPROPERTY": case "DATABASEPROPERTYEX": return null;
                            default: return SqlType.NVarChar;
                        }
                    }
            }
            return null;
        }
    }
}
