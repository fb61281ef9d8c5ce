// Part of the SQL Server stand-in (stand-in for Microsoft SQL Server, which cannot be had here).
// Turns ScriptDom's syntax tree of a T-SQL query or data statement into SQLite SQL, typing every result column.
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

readonly record struct E(string S, SqlType T);

/// <summary>A table in a FROM clause: how T-SQL names it, how SQLite names it, its columns.</summary>
sealed class Src
{
    public string Alias, Out, BaseName, ParamPrefix;
    public Dictionary<string, string> ColExpr;   // columns computed from a table-valued function's own columns
    public List<Col> Cols;
    public TableDef Def;
}

sealed class Scope { public readonly List<Src> Srcs = new(); public Scope Outer; }

sealed partial class Translator(Session s, Frame f)
{
    public readonly Dictionary<string, string> Vars = new();        // SQLite parameter name -> T-SQL variable name
    public readonly Dictionary<string, object> Extra = new();       // SQLite parameter name -> value
    readonly Dictionary<string, List<Col>> ctes = new(StringComparer.OrdinalIgnoreCase);
    Scope scope = new();
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static string Q(string id) => Catalog.Q(id);
    static SqlError Lacks(string what) => new(40000, "The SQL Server stand-in does not support " + what + ".", 16);
    static string Text(TSqlFragment f) => f == null ? "" : string.Concat(Enumerable.Range(f.FirstTokenIndex, f.LastTokenIndex - f.FirstTokenIndex + 1).Select(i => f.ScriptTokenStream[i].Text));

    // ================= queries =================
    public string Select(SelectStatement st, out List<Col> cols)
    {
        string with = With(st.WithCtesAndXmlNamespaces);
        return with + Query(st.QueryExpression, out cols);
    }

    public string With(WithCtesAndXmlNamespaces w)
    {
        if (w == null) return "";
        var parts = new List<string>();
        foreach (var cte in w.CommonTableExpressions)
        {
            string name = cte.ExpressionName.Value;
            if (cte.QueryExpression is BinaryQueryExpression bq)
            {   // a recursive CTE: its anchor tells the columns
                var saved = scope; scope = new Scope { Outer = saved.Outer };
                Query(bq.FirstQueryExpression, out var anchor); scope = saved;
                ctes[name] = Rename(anchor, cte.Columns);
            }
            var sql = Query(cte.QueryExpression, out var c);
            ctes[name] = Rename(c, cte.Columns);
            parts.Add(Q(name) + (cte.Columns.Count > 0 ? "(" + string.Join(",", cte.Columns.Select(x => Q(x.Value))) + ")" : "") + " AS (" + sql + ")");
        }
        return "WITH RECURSIVE " + string.Join(", ", parts) + " ";
    }

    static List<Col> Rename(List<Col> c, IList<Identifier> names) =>
        names == null || names.Count == 0 ? c : c.Select((x, i) => new Col(names[i].Value, x.Type)).ToList();

    public string Query(QueryExpression q, out List<Col> cols)
    {
        switch (q)
        {
            case QuerySpecification qs: return Spec(qs, out cols);
            case QueryParenthesisExpression qp:
                {
                    var inner = Query(qp.QueryExpression, out cols);
                    return q.OrderByClause == null && q.OffsetClause == null ? inner : "SELECT * FROM (" + inner + ")" + OrderLimit(q, null, null);
                }
            case BinaryQueryExpression b:
                {
                    string l = Compound(b.FirstQueryExpression, out cols), r = Compound(b.SecondQueryExpression, out var rc);
                    cols = cols.Select((c, i) => new Col(c.Name, SqlType.Wider(c.Type, i < rc.Count ? rc[i].Type : null))).ToList();
                    string op = b.BinaryQueryExpressionType switch
                    {
                        BinaryQueryExpressionType.Union => b.All ? "UNION ALL" : "UNION",
                        BinaryQueryExpressionType.Except => "EXCEPT", _ => "INTERSECT"
                    };
                    var outer = scope; scope = new Scope { Outer = outer.Outer };
                    scope.Srcs.Add(new Src { Alias = "", Out = null, Cols = cols });
                    var tail = OrderLimit(q, null, null); scope = outer;
                    return l + " " + op + " " + r + tail;
                }
        }
        throw Lacks("this query form");
    }

    string Compound(QueryExpression q, out List<Col> cols)
    {
        var sql = Query(q, out cols);
        return q is QuerySpecification { OrderByClause: null, OffsetClause: null, TopRowFilter: null } ? sql : "SELECT * FROM (" + sql + ")";
    }

    string rowidFor;
    List<string> renameNext;
    static string StripAlias(string item, string name) => name != "" && item.EndsWith(" AS " + Q(name)) ? item[..^(" AS " + Q(name)).Length] : item;

    string Spec(QuerySpecification qs, out List<Col> cols)
    {
        var outer = scope;
        scope = new Scope { Outer = outer };
        try
        {
            string from = qs.FromClause == null ? "" : " FROM " + string.Join(", ", qs.FromClause.TableReferences.Select(TableRef));
            cols = new List<Col>();
            var items = new List<string>();
            var names = renameNext; renameNext = null;
            foreach (var el in qs.SelectElements)
            {
                switch (el)
                {
                    case SelectStarExpression star:
                        foreach (var src in StarSources(star.Qualifier))
                            foreach (var c in src.Cols) { items.Add(ColSql(src, c.Name)); cols.Add(c); }
                        break;
                    case SelectScalarExpression sc:
                        {
                            var e = Expr(sc.Expression);
                            string name = sc.ColumnName?.Value ?? (sc.ColumnName?.ValueExpression is StringLiteral sl ? sl.Value : null)
                                ?? (sc.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null ? cr.MultiPartIdentifier.Identifiers[^1].Value : "");
                            items.Add(name == "" ? e.S : e.S + " AS " + Q(name));
                            cols.Add(new Col(name, e.T));
                            break;
                        }
                    case SelectSetVariable sv:
                        {
                            var e = Expr(sv.Expression);
                            items.Add(e.S + " AS " + Q(sv.Variable.Name));
                            cols.Add(new Col(sv.Variable.Name, e.T));
                            break;
                        }
                    default: throw Lacks("this select item");
                }
            }
            if (names != null)
            {   // a derived table's column list names the select items
                if (names.Count != items.Count) throw new SqlError(8158, "The derived table has more or fewer columns than were specified in the column list.");
                for (int i = 0; i < items.Count; i++) items[i] = StripAlias(items[i], cols[i].Name) + " AS " + Q(names[i]);
            }
            if (rowidFor != null) { items.Add(scope.Srcs[0].Out + ".rowid AS \"__rowid\""); rowidFor = null; }
            string sql = "SELECT " + (qs.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + string.Join(", ", items) + from;
            if (qs.WhereClause != null) sql += " WHERE " + Bool(qs.WhereClause.SearchCondition);
            if (qs.GroupByClause != null)
                sql += " GROUP BY " + string.Join(", ", qs.GroupByClause.GroupingSpecifications.Select(g =>
                    g is ExpressionGroupingSpecification eg ? Expr(eg.Expression).S : throw Lacks("GROUPING SETS, ROLLUP or CUBE")));
            if (qs.HavingClause != null) sql += " HAVING " + Bool(qs.HavingClause.SearchCondition);
            sql += OrderLimit(qs, qs.TopRowFilter, cols);
            return sql;
        }
        finally { scope = outer; }
    }

    string OrderLimit(QueryExpression q, TopRowFilter top, List<Col> cols)
    {
        string sql = "";
        if (q.OrderByClause != null)
            sql += " ORDER BY " + string.Join(", ", q.OrderByClause.OrderByElements.Select(o =>
            {
                string e = o.Expression is IntegerLiteral il ? il.Value : OrderExpr(o.Expression, cols);
                return e + (o.SortOrder == SortOrder.Descending ? " DESC" : "");
            }));
        if (top != null)
        {
            if (top.Percent) throw Lacks("TOP ... PERCENT");
            sql += " LIMIT " + Expr(top.Expression).S;
        }
        else if (q.OffsetClause != null)
            sql += " LIMIT " + (q.OffsetClause.FetchExpression != null ? Expr(q.OffsetClause.FetchExpression).S : "-1") + " OFFSET " + Expr(q.OffsetClause.OffsetExpression).S;
        return sql;
    }

    string OrderExpr(ScalarExpression e, List<Col> cols)
    {
        // ORDER BY may name a select-list alias
        if (e is ColumnReferenceExpression { MultiPartIdentifier.Count: 1 } c && cols != null
            && cols.Any(x => x.Name.Equals(c.MultiPartIdentifier.Identifiers[0].Value, StringComparison.OrdinalIgnoreCase))
            && !scope.Srcs.Any(s => s.Cols.Any(x => x.Name.Equals(c.MultiPartIdentifier.Identifiers[0].Value, StringComparison.OrdinalIgnoreCase))))
            return Q(c.MultiPartIdentifier.Identifiers[0].Value);
        return Expr(e).S;
    }

    IEnumerable<Src> StarSources(MultiPartIdentifier qual)
    {
        if (qual == null) return scope.Srcs;
        var name = qual.Identifiers[^1].Value;
        var src = scope.Srcs.FirstOrDefault(s => s.Alias.Equals(name, StringComparison.OrdinalIgnoreCase));
        return src == null ? throw new SqlError(4104, $"The multi-part identifier \"{string.Join(".", qual.Identifiers.Select(i => i.Value))}\" could not be bound.") : [src];
    }

    static string ColSql(Src src, string col) =>
        src.ColExpr != null && src.ColExpr.TryGetValue(col, out var ce) ? ce
        : src.ParamPrefix != null ? "@" + src.ParamPrefix + Sanitize(col) : src.Out == null ? Q(col) : src.Out + "." + Q(col);

    public static string Sanitize(string n) => new(n.ToLowerInvariant().Select(ch => char.IsAsciiLetterOrDigit(ch) ? ch : '_').ToArray());

    // ================= FROM =================
    public string TableRef(TableReference tr)
    {
        switch (tr)
        {
            case NamedTableReference nt:
                {
                    var src = ResolveTable(nt.SchemaObject, nt.Alias?.Value, out var sql);
                    scope.Srcs.Add(src);
                    return sql + " AS " + src.Out;
                }
            case VariableTableReference vt:
                {
                    var v = f.Var(vt.Variable.Name);
                    if (v.Table == null) throw new SqlError(1087, $"Must declare the table variable \"{vt.Variable.Name}\".");
                    var alias = vt.Alias?.Value ?? vt.Variable.Name;
                    scope.Srcs.Add(new Src { Alias = alias, Out = Q(alias), Cols = v.Table.Cols, Def = v.Table, BaseName = vt.Variable.Name });
                    return "temp." + Q(v.Table.Name) + " AS " + Q(alias);
                }
            case QueryDerivedTable qd:
                {
                    var saved = scope; scope = new Scope { Outer = saved.Outer };
                    if (qd.Columns.Count > 0) renameNext = qd.Columns.Select(c => c.Value).ToList();
                    var sql = Query(qd.QueryExpression, out var cols);
                    scope = saved;
                    cols = Rename(cols, qd.Columns);
                    var alias = qd.Alias.Value;
                    scope.Srcs.Add(new Src { Alias = alias, Out = Q(alias), Cols = cols });
                    return "(" + sql + ") AS " + Q(alias);
                }
            case InlineDerivedTable id:
                {
                    var (sql, cols) = Values(id);
                    var alias = id.Alias.Value;
                    scope.Srcs.Add(new Src { Alias = alias, Out = Q(alias), Cols = cols });
                    return "(" + sql + ") AS " + Q(alias);
                }
            case QualifiedJoin qj:
                {
                    string l = TableRef(qj.FirstTableReference), r = TableRef(qj.SecondTableReference);
                    string kind = qj.QualifiedJoinType switch
                    {
                        QualifiedJoinType.Inner => "INNER JOIN", QualifiedJoinType.LeftOuter => "LEFT JOIN",
                        QualifiedJoinType.RightOuter => "RIGHT JOIN", _ => "FULL JOIN"
                    };
                    return l + " " + kind + " " + r + " ON " + Bool(qj.SearchCondition);
                }
            case UnqualifiedJoin { SecondTableReference: QueryDerivedTable qd } uj when uj.UnqualifiedJoinType != UnqualifiedJoinType.CrossJoin:
                {
                    // APPLY of a subquery giving at most one row: its columns become correlated scalar subqueries
                    if (!SingleRow(qd.QueryExpression)) throw Lacks("CROSS or OUTER APPLY of a subquery that may give more than one row");
                    var left = TableRef(uj.FirstTableReference);
                    var saved = scope; scope = new Scope { Outer = saved };
                    var sub = Query(qd.QueryExpression, out var cols); scope = saved;
                    cols = Rename(cols, qd.Columns);
                    var alias = qd.Alias.Value;
                    var src = new Src { Alias = alias, Out = Q(alias), Cols = cols, ColExpr = new(StringComparer.OrdinalIgnoreCase) };
                    foreach (var c in cols.Where(c => c.Name != "")) src.ColExpr.TryAdd(c.Name, $"(SELECT {Q(c.Name)} FROM ({sub}) AS {Q(alias)})");
                    scope.Srcs.Add(src);
                    return uj.UnqualifiedJoinType == UnqualifiedJoinType.CrossApply ? $"{left} INNER JOIN (SELECT 1) AS {Q(alias + "__apply")} ON EXISTS ({sub})" : left;
                }
            case UnqualifiedJoin uj:
                if (uj.UnqualifiedJoinType != UnqualifiedJoinType.CrossJoin && uj.SecondTableReference is not (GlobalFunctionTableReference or OpenJsonTableReference))
                    throw Lacks("CROSS APPLY and OUTER APPLY over anything but STRING_SPLIT and OPENJSON");
                return TableRef(uj.FirstTableReference) + (uj.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply ? " LEFT JOIN " : " CROSS JOIN ")
                    + TableRef(uj.SecondTableReference) + (uj.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply ? " ON 1" : "");
            case GlobalFunctionTableReference g when g.Name.Value.Equals("STRING_SPLIT", StringComparison.OrdinalIgnoreCase):
                {
                    // The ordinal column is always offered here, computed from json_each's
                    // zero-based key plus one, and any third argument is not read. In SQL Server,
                    // ordinal exists only when the third argument, enable_ordinal, is 1.
                    var x = Expr(g.Parameters[0]); var alias = g.Alias?.Value ?? "STRING_SPLIT";
                    scope.Srcs.Add(new Src { Alias = alias, Out = Q(alias), Cols = [new("value", x.T?.IsString == true ? x.T with { Len = -1 } : SqlType.NVarMax), new("ordinal", SqlType.BigInt)],
                        ColExpr = new(StringComparer.OrdinalIgnoreCase) { ["ordinal"] = $"({Q(alias)}.\"key\" + 1)" } });
                    return $"json_each(tssplit({x.S}, {Expr(g.Parameters[1]).S})) AS {Q(alias)}";
                }
            case OpenJsonTableReference oj:
                {
                    var x = Expr(oj.Variable); var alias = oj.Alias?.Value ?? "OPENJSON"; string a = Q(alias);
                    // The lax and strict prefixes are dropped here and in each column path below.
                    // A strict path that finds nothing therefore gives NULL, as json_extract does,
                    // where SQL Server raises an error.
                    string root = oj.RowPattern != null ? $"json_extract({x.S}, {Catalog.Lit(((StringLiteral)oj.RowPattern).Value.Replace("lax ", "").Replace("strict ", ""))})" : x.S;
                    var src = new Src { Alias = alias, Out = a, ColExpr = new(StringComparer.OrdinalIgnoreCase) };
                    if (oj.SchemaDeclarationItems.Count == 0)
                    {
                        src.Cols = [new("key", SqlType.NVar4000), new("value", SqlType.NVarMax), new("type", new SqlType(K.TinyInt))];
                        src.ColExpr["key"] = $"CAST({a}.\"key\" AS TEXT)";
                        src.ColExpr["type"] = $"(CASE {a}.\"type\" WHEN 'null' THEN 0 WHEN 'text' THEN 1 WHEN 'integer' THEN 2 WHEN 'real' THEN 2 WHEN 'true' THEN 3 WHEN 'false' THEN 3 WHEN 'array' THEN 4 ELSE 5 END)";
                        scope.Srcs.Add(src);
                        return $"json_each({root}) AS {a}";
                    }
                    src.Cols = new();
                    foreach (var item in oj.SchemaDeclarationItems)
                    {
                        var name = item.ColumnDefinition.ColumnIdentifier.Value; var t = Type(item.ColumnDefinition.DataType);
                        var path = item.Mapping is StringLiteral pl ? pl.Value.Replace("lax ", "").Replace("strict ", "") : "$." + name;
                        src.Cols.Add(new(name, t));
                        src.ColExpr[name] = item.AsJson ? $"json_extract({a}.\"value\", {Catalog.Lit(path)})" : $"tsconv(json_extract({a}.\"value\", {Catalog.Lit(path)}), {Catalog.Lit(t.ToString())}, NULL, 1, NULL)";
                    }
                    scope.Srcs.Add(src);
                    return $"json_each(CASE WHEN json_type({root}) = 'array' THEN {root} ELSE json_array(json({root})) END) AS {a}";
                }
            case JoinParenthesisTableReference jp: return "(" + TableRef(jp.Join) + ")";
        }
        throw Lacks("the table source " + tr.GetType().Name);
    }

    static bool SingleRow(QueryExpression q) => q is QuerySpecification qs &&
        (qs.TopRowFilter?.Expression is IntegerLiteral { Value: "1" } || qs.OffsetClause?.FetchExpression is IntegerLiteral { Value: "1" }
         || qs.GroupByClause == null && qs.SelectElements.All(e => e is SelectScalarExpression { Expression: FunctionCall fc }
                && fc.FunctionName.Value.ToUpperInvariant() is "COUNT" or "COUNT_BIG" or "SUM" or "MIN" or "MAX" or "AVG" or "STRING_AGG"));

    (string, List<Col>) Values(InlineDerivedTable id)
    {
        var rows = id.RowValues.Select(r => r.ColumnValues.Select(Expr).ToList()).ToList();
        var names = id.Columns.Select(c => c.Value).ToList();
        var cols = names.Select((n, i) => new Col(n, rows.Select(r => r[i].T).Aggregate((SqlType)null, SqlType.Wider) ?? SqlType.Int)).ToList();
        var first = "SELECT " + string.Join(", ", rows[0].Select((e, i) => e.S + " AS " + Q(names[i])));
        return (first + string.Concat(rows.Skip(1).Select(r => " UNION ALL SELECT " + string.Join(", ", r.Select(e => e.S)))), cols);
    }

    /// <summary>Finds a table, temp table or catalog view; returns its source and the SQLite text naming it.</summary>
    public Src ResolveTable(SchemaObjectName so, string alias, out string sql)
    {
        string name = so.BaseIdentifier.Value, schema = so.SchemaIdentifier?.Value, db = so.DatabaseIdentifier?.Value ?? f.Db;
        alias ??= name;
        if (schema == null && db == null && ctes.TryGetValue(name, out var cc))
        {
            sql = Q(name);
            return new Src { Alias = alias, Out = Q(alias), Cols = cc, BaseName = name };
        }
        if (name.StartsWith('#'))
        {
            var t = s.TempTable(name) ?? throw new SqlError(208, $"Invalid object name '{name}'.");
            sql = "temp." + Q(t.Name);
            return new Src { Alias = alias, Out = Q(alias), Cols = t.Cols, Def = t, BaseName = name };
        }
        if (name.Equals("sysobjects", StringComparison.OrdinalIgnoreCase) && (schema == null || schema.Equals("dbo", StringComparison.OrdinalIgnoreCase) || schema.Equals("sys", StringComparison.OrdinalIgnoreCase)))
        {
            // The old compatibility view (dbo.sysobjects): sys.objects under its old column names.
            var (osql, ocols) = s.CatalogView(db, "sys", "objects");
            (string Old, string New)[] names = [("name", "name"), ("id", "object_id"), ("xtype", "type"), ("type", "type"), ("uid", "schema_id"), ("parent_obj", "parent_object_id"), ("crdate", "create_date")];
            sql = $"(SELECT {string.Join(", ", names.Select(n => $"{Q(n.New)} AS {Q(n.Old)}"))} FROM {osql})";
            var ncols = names.Select(n => new Col(n.Old, ocols.First(c => c.Name == n.New).Type)).ToList();
            return new Src { Alias = alias, Out = Q(alias), Cols = ncols, BaseName = name };
        }
        if (schema != null && (schema.Equals("sys", StringComparison.OrdinalIgnoreCase) || schema.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase)))
        {
            var (vsql, vcols) = s.CatalogView(db, schema, name);
            sql = vsql;
            return new Src { Alias = alias, Out = Q(alias), Cols = vcols, BaseName = name };
        }
        var def = s.Table(db, schema, name) ?? throw new SqlError(208, $"Invalid object name '{string.Join(".", new[] { db, schema, name }.Where(x => x != null))}'.");
        sql = s.Prefix(db) + Q(def.SqliteName);
        return new Src { Alias = alias, Out = Q(alias), Cols = def.Cols, Def = def, BaseName = name };
    }

    // ================= expressions =================
    public E Expr(ScalarExpression e)
    {
        switch (e)
        {
            case null: return new("NULL", null);
            case ColumnReferenceExpression c: return Column(c);
            case IntegerLiteral i:
                // An integer literal outside the int range is typed decimal(19,0) whatever its
                // digit count. SQL Server types such a literal as numeric with precision equal to
                // its digits, so 3000000000 is numeric(10,0) there.
                return long.TryParse(i.Value, out var lv) && lv is >= int.MinValue and <= int.MaxValue ? new(i.Value, SqlType.Int) : new(i.Value, new SqlType(K.Decimal, 0, 19, 0));
            case NumericLiteral n:
                {
                    int dot = n.Value.IndexOf('.'); int scale = dot < 0 ? 0 : n.Value.Length - dot - 1;
                    return new(n.Value.StartsWith('.') ? "0" + n.Value : n.Value, new SqlType(K.Decimal, 0, (byte)Math.Max(n.Value.Length - 1, scale + 1), (byte)scale));
                }
            case RealLiteral r: return new(r.Value, SqlType.Float);
            case MoneyLiteral m: return new(m.Value.TrimStart('$'), SqlType.Money);
            case StringLiteral sl: return new(Catalog.Lit(sl.Value), new SqlType(sl.IsNational ? K.NVarChar : K.VarChar, Math.Max(sl.Value.Length, 1)));
            case NullLiteral: return new("NULL", null);
            case BinaryLiteral bl: return new("X'" + (bl.Value.Length > 2 ? bl.Value[2..] : "") + "'", new SqlType(K.VarBinary, Math.Max((bl.Value.Length - 2) / 2, 1)));
            case DefaultLiteral: throw Lacks("DEFAULT here");
            case VariableReference v: return Variable(v.Name);
            case GlobalVariableExpression g: return Global(g.Name);
            case ParenthesisExpression p: { var x = Expr(p.Expression); return new("(" + x.S + ")", x.T); }
            case UnaryExpression u:
                {
                    var x = Expr(u.Expression);
                    return u.UnaryExpressionType switch
                    {
                        UnaryExpressionType.Negative => new("(-" + x.S + ")", x.T),
                        UnaryExpressionType.BitwiseNot => new("(~" + x.S + ")", x.T),
                        _ => x
                    };
                }
            case BinaryExpression b: return Binary(b);
            case ScalarSubquery sq:
                {
                    var sql = Sub(sq.QueryExpression, out var cols);
                    return new("(" + sql + ")", cols.Count > 0 ? cols[0].Type : null);
                }
            case SearchedCaseExpression sc:
                {
                    var parts = sc.WhenClauses.Select(w => (Bool(w.WhenExpression), Expr(w.ThenExpression))).ToList();
                    var el = sc.ElseExpression == null ? (E?)null : Expr(sc.ElseExpression);
                    var t = parts.Select(p => p.Item2.T).Append(el?.T).Aggregate((SqlType)null, SqlType.Wider);
                    return new("(CASE" + string.Concat(parts.Select(p => " WHEN " + p.Item1 + " THEN " + p.Item2.S)) + (el != null ? " ELSE " + el.Value.S : "") + " END)", t);
                }
            case SimpleCaseExpression sc:
                {
                    var input = Expr(sc.InputExpression);
                    var parts = sc.WhenClauses.Select(w => (Expr(w.WhenExpression), Expr(w.ThenExpression))).ToList();
                    var el = sc.ElseExpression == null ? (E?)null : Expr(sc.ElseExpression);
                    var t = parts.Select(p => p.Item2.T).Append(el?.T).Aggregate((SqlType)null, SqlType.Wider);
                    string nc = input.T?.NoCase == true ? " COLLATE CI" : "";
                    return new("(CASE " + input.S + nc + string.Concat(parts.Select(p => " WHEN " + p.Item1.S + " THEN " + p.Item2.S)) + (el != null ? " ELSE " + el.Value.S : "") + " END)", t);
                }
            case CoalesceExpression co:
                {
                    var xs = co.Expressions.Select(Expr).ToList();
                    return new("coalesce(" + string.Join(", ", xs.Select(x => x.S)) + ")", xs.Select(x => x.T).Aggregate((SqlType)null, SqlType.Wider));
                }
            case NullIfExpression ni: { var a = Expr(ni.FirstExpression); return new("nullif(" + a.S + ", " + Expr(ni.SecondExpression).S + ")", a.T); }
            case IIfCall iif:
                {
                    E a = Expr(iif.ThenExpression), b = Expr(iif.ElseExpression);
                    return new("(CASE WHEN " + Bool(iif.Predicate) + " THEN " + a.S + " ELSE " + b.S + " END)", SqlType.Wider(a.T, b.T));
                }
            case CastCall cc: return Cast(Expr(cc.Parameter), Type(cc.DataType), null, false);
            case TryCastCall tc: return Cast(Expr(tc.Parameter), Type(tc.DataType), null, true);
            case ConvertCall cv: return Cast(Expr(cv.Parameter), Type(cv.DataType), cv.Style == null ? null : Expr(cv.Style).S, false);
            case TryConvertCall tcv: return Cast(Expr(tcv.Parameter), Type(tcv.DataType), tcv.Style == null ? null : Expr(tcv.Style).S, true);
            case LeftFunctionCall lf: return Function("LEFT", lf.Parameters, null, null, false);
            case RightFunctionCall rf: return Function("RIGHT", rf.Parameters, null, null, false);
            case ParameterlessCall pc:
                // Every parameterless call other than CURRENT_TIMESTAMP yields the fixed text
                // 'dbo' here, SYSTEM_USER and SESSION_USER included. SQL Server returns the
                // current login or database user name for these.
                return pc.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? Now(false, SqlType.DateTime) : new("'dbo'", SqlType.SysName);
            case FunctionCall fc:
                if (fc.CallTarget != null) throw Lacks("method calls on expressions");
                return Function(fc.FunctionName.Value.ToUpperInvariant(), fc.Parameters, fc.OverClause, fc, fc.UniqueRowFilter == UniqueRowFilter.Distinct);
        }
        throw Lacks("the expression " + e.GetType().Name + " (" + Text(e) + ")");
    }

    string Sub(QueryExpression q, out List<Col> cols)
    {
        return Query(q, out cols);
    }

    public E Variable(string name)
    {
        var v = f.Var(name);
        if (v.Table != null) throw Lacks("a table variable used as a value");
        string p = "v_" + Sanitize(name.TrimStart('@'));
        Vars[p] = name;
        return new("@" + p, v.Type);
    }

    public E Param(object value, SqlType t)
    {
        string p = "x" + Extra.Count;
        Extra[p] = value;
        return new("@" + p, t);
    }

    E Global(string name) => name.ToUpperInvariant() switch
    {
        "@@ROWCOUNT" => new(s.RowCount.ToString(), SqlType.Int),
        "@@TRANCOUNT" => new(s.TranCount.ToString(), SqlType.Int),
        "@@IDENTITY" => new(s.LastIdentity?.ToString() ?? "NULL", SqlType.Numeric38),
        "@@ERROR" => new(s.LastError.ToString(), SqlType.Int),
        "@@SPID" => new(s.Spid.ToString(), new SqlType(K.SmallInt)),
        "@@VERSION" => new("'Microsoft SQL Server 2022 (SQL Server stand-in on SQLite)'", SqlType.NVar4000),
        "@@SERVERNAME" => new("'SQLSTANDIN'", SqlType.SysName),
        "@@FETCH_STATUS" => new(s.FetchStatus.ToString(), SqlType.Int),
        "@@LANGUAGE" => new("'us_english'", SqlType.SysName),
        "@@MAX_PRECISION" => new("38", new SqlType(K.TinyInt)),
        "@@OPTIONS" => new("5496", SqlType.Int),
        "@@LOCK_TIMEOUT" => new("-1", SqlType.Int),
        "@@DBTS" => new("X'0000000000000001'", new SqlType(K.VarBinary, 8)),
        _ => throw Lacks("the global variable " + name)
    };

    E Column(ColumnReferenceExpression c)
    {
        if (c.ColumnType == ColumnType.Wildcard) return new("*", null);
        if (c.ColumnType is ColumnType.IdentityCol or ColumnType.RowGuidCol) throw Lacks("$IDENTITY and $ROWGUID");
        var ids = c.MultiPartIdentifier.Identifiers;
        string col = ids[^1].Value;
        if (col.Equals("$action", StringComparison.OrdinalIgnoreCase) && mergeAction != null) return new(Catalog.Lit(mergeAction), new SqlType(K.NVarChar, 10));
        string qual = ids.Count > 1 ? ids[^2].Value : null;
        for (var sc = scope; sc != null; sc = sc.Outer)
            foreach (var src in sc.Srcs)
            {
                if (qual != null && !src.Alias.Equals(qual, StringComparison.OrdinalIgnoreCase)
                    && !(src.BaseName ?? "").Equals(qual, StringComparison.OrdinalIgnoreCase)) continue;
                var cd = src.Cols.FirstOrDefault(x => x.Name.Equals(col, StringComparison.OrdinalIgnoreCase));
                if (cd != null) return new(ColSql(src, cd.Name), cd.Type);
            }
        throw new SqlError(207, $"Invalid column name '{col}'.");
    }

    E Binary(BinaryExpression b)
    {
        E l = Expr(b.FirstExpression), r = Expr(b.SecondExpression);
        var t = SqlType.Wider(l.T, r.T);
        switch (b.BinaryExpressionType)
        {
            case BinaryExpressionType.Add:
                if (l.T?.IsString == true || r.T?.IsString == true)
                {
                    if (l.T?.IsString == true && r.T?.IsString == true || l.T == null || r.T == null)
                        return new("(" + l.S + " || " + r.S + ")", t?.IsString == true ? t with { Len = l.T == null || r.T == null || l.T.Len < 0 || r.T.Len < 0 ? -1 : Math.Min(l.T.Len + r.T.Len, 4000) } : SqlType.NVar4000);
                    return new("(" + l.S + " + " + r.S + ")", l.T.IsString ? r.T : l.T);
                }
                if (l.T?.IsDateLike == true && r.T?.IsNumeric == true) return new($"dateadd('day', {r.S}, {l.S})", l.T);
                return new("(" + l.S + " + " + r.S + ")", t);
            case BinaryExpressionType.Subtract:
                if (l.T?.IsDateLike == true && r.T?.IsNumeric == true) return new($"dateadd('day', -({r.S}), {l.S})", l.T);
                return new("(" + l.S + " - " + r.S + ")", t);
            case BinaryExpressionType.Multiply: return new("(" + l.S + " * " + r.S + ")", t);
            case BinaryExpressionType.Divide:
                return new("tsdiv(" + l.S + ", " + (t?.IsInteger == true ? r.S : "CAST(" + r.S + " AS REAL)") + ")", t);
            case BinaryExpressionType.Modulo: return new("(" + l.S + " % " + r.S + ")", t);
            case BinaryExpressionType.BitwiseAnd: return new("(" + l.S + " & " + r.S + ")", t);
            case BinaryExpressionType.BitwiseOr: return new("(" + l.S + " | " + r.S + ")", t);
            case BinaryExpressionType.BitwiseXor: return new($"(({l.S} | {r.S}) - ({l.S} & {r.S}))", t);
        }
        throw Lacks("this operator");
    }

    static SqlType Type(DataTypeReference d)
    {
        if (d is SqlDataTypeReference sd)
            return SqlType.FromName(sd.SqlDataTypeOption.ToString() switch { "Sql_Variant" => "sql_variant", var x => x },
                sd.Parameters.Select(p => p.Value).ToList());
        if (d is UserDataTypeReference ud) return SqlType.FromName(ud.Name.BaseIdentifier.Value, ud.Parameters.Select(p => p.Value).ToList());
        if (d is XmlDataTypeReference) return SqlType.NVarMax;
        throw Lacks("the data type " + d.GetType().Name);
    }
    public static SqlType TypeOf(DataTypeReference d) => Type(d);

    E Cast(E x, SqlType t, string style, bool tryIt)
    {
        // SQLite's CAST AS INTEGER does no range check, so CAST(300 AS tinyint) yields 300 here,
        // where SQL Server raises an arithmetic overflow error. TRY_CAST and TRY_CONVERT skip this
        // branch and go to tsconv.
        if (t.Kind is K.Int or K.BigInt or K.SmallInt or K.TinyInt && x.T?.IsNumeric == true && !tryIt) return new("CAST(" + x.S + " AS INTEGER)", t);
        if (t.Kind is K.Float or K.Real && x.T?.IsNumeric == true) return new("CAST(" + x.S + " AS REAL)", t);
        if (t.IsString && t.Len == 1 && x.T is { } xt && !xt.IsString) t = t with { Len = 30 };  // CAST(x AS nvarchar) without length
        if (t.IsString && (x.T?.IsString ?? false) && style == null) return new(t.Len > 0 ? $"substr({x.S}, 1, {t.Len})" : x.S, t);
        return new($"tsconv({x.S}, {Catalog.Lit(t.ToString())}, {style ?? "NULL"}, {(tryIt ? 1 : 0)}, {Catalog.Lit(x.T?.ToString())})", t);
    }

    E Now(bool utc, SqlType t) => new("strftime('%Y-%m-%d %H:%M:%f0000', 'now'" + (utc ? "" : ", 'localtime'") + ")", t);

    // ================= predicates =================
    public string Bool(BooleanExpression b)
    {
        switch (b)
        {
            case BooleanBinaryExpression bb:
                return "(" + Bool(bb.FirstExpression) + (bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + Bool(bb.SecondExpression) + ")";
            case BooleanNotExpression n: return "(NOT " + Bool(n.Expression) + ")";
            case BooleanParenthesisExpression p: return "(" + Bool(p.Expression) + ")";
            case BooleanIsNullExpression isn: return "(" + Expr(isn.Expression).S + (isn.IsNot ? " IS NOT NULL)" : " IS NULL)");
            case BooleanComparisonExpression c:
                {
                    var (l, r) = Compared(c.FirstExpression, c.SecondExpression);
                    string op = c.ComparisonType switch
                    {
                        BooleanComparisonType.Equals => "=", BooleanComparisonType.GreaterThan => ">", BooleanComparisonType.LessThan => "<",
                        BooleanComparisonType.GreaterThanOrEqualTo or BooleanComparisonType.NotLessThan => ">=",
                        BooleanComparisonType.LessThanOrEqualTo or BooleanComparisonType.NotGreaterThan => "<=",
                        _ => "<>"
                    };
                    return "(" + l + " " + op + " " + r + ")";
                }
            case InPredicate ip:
                {
                    var x = Expr(ip.Expression);
                    string nc = x.T?.NoCase == true ? " COLLATE CI" : "";
                    string list = ip.Subquery != null ? Sub(ip.Subquery.QueryExpression, out _) : string.Join(", ", ip.Values.Select(v => Lit(v, x.T)));
                    return "(" + x.S + nc + (ip.NotDefined ? " NOT IN (" : " IN (") + list + "))";
                }
            case LikePredicate lp:
                {
                    var x = Expr(lp.FirstExpression); var pat = Expr(lp.SecondExpression);
                    string esc = lp.EscapeExpression != null ? " ESCAPE " + Expr(lp.EscapeExpression).S : "";
                    string sql = pat.S.Contains('[') && lp.SecondExpression is StringLiteral ? $"tslike({x.S}, {pat.S})" : x.S + " LIKE " + pat.S + esc;
                    return "(" + (lp.NotDefined ? "NOT " : "") + sql + ")";
                }
            case ExistsPredicate ex: return "EXISTS (" + Sub(ex.Subquery.QueryExpression, out _) + ")";
            case BooleanTernaryExpression bt:
                {
                    var x = Expr(bt.FirstExpression);
                    E lo = Expr(bt.SecondExpression), hi = Expr(bt.ThirdExpression);
                    string xs = Midnight(x.S, x.T, lo.T ?? hi.T);
                    string between = xs + " BETWEEN " + Midnight(Lit(bt.SecondExpression, x.T, lo), lo.T, x.T) + " AND " + Midnight(Lit(bt.ThirdExpression, x.T, hi), hi.T, x.T);
                    return "(" + (bt.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? "NOT " : "") + between + ")";
                }
            case SubqueryComparisonPredicate scp:
                {
                    var x = Expr(scp.Expression);
                    var sub = Sub(scp.Subquery.QueryExpression, out _);
                    string op = scp.ComparisonType switch
                    {
                        BooleanComparisonType.Equals => "=", BooleanComparisonType.GreaterThan => ">", BooleanComparisonType.LessThan => "<",
                        BooleanComparisonType.GreaterThanOrEqualTo => ">=", BooleanComparisonType.LessThanOrEqualTo => "<=", _ => "<>"
                    };
                    if (scp.SubqueryComparisonPredicateType == SubqueryComparisonPredicateType.Any)
                        return op == "=" ? $"({x.S} IN ({sub}))" : throw Lacks("ANY with " + op);
                    return op == "<>" ? $"({x.S} NOT IN ({sub}))" : throw Lacks("ALL with " + op);
                }
        }
        throw Lacks("the predicate " + b.GetType().Name);
    }

    /// <summary>Both sides of a comparison; text compares without regard to case, string literals meet dates as dates.</summary>
    (string, string) Compared(ScalarExpression a, ScalarExpression b)
    {
        var l = Expr(a); var r = Expr(b);
        string rs = Midnight(Lit(b, l.T, r), r.T, l.T), ls = Midnight(Lit(a, r.T, l), l.T, r.T);
        if (l.T?.NoCase == true || r.T?.NoCase == true) rs += " COLLATE CI";
        return (ls, rs);
    }

    /// <summary>A date compared with a date and time is taken as its midnight, as SQL Server converts it.</summary>
    static string Midnight(string sql, SqlType t, SqlType other) =>
        t?.Kind == K.Date && other?.Kind is K.DateTime or K.DateTime2 or K.SmallDateTime ? $"({sql} || ' 00:00:00.0000000')" : sql;

    /// <summary>A string compared with a date, time or uniqueidentifier becomes that type's stored form (a literal at once,
    /// other strings as they are read), as SQL Server converts the string by data type precedence.</summary>
    string Lit(ScalarExpression e, SqlType other, E? done = null)
    {
        var x = done ?? Expr(e);
        if (e is StringLiteral sl && other != null && (other.IsDateLike || other.Kind is K.Time or K.Guid))
            return Catalog.Lit((string)other.Coerce(sl.Value));
        if (x.T?.IsString == true && other != null && (other.IsDateLike || other.Kind == K.Time)) return Cast(x, other, null, false).S;
        return x.S;
    }
}
