// Part of the SQL Server stand-in (stand-in for Microsoft SQL Server, which cannot be had here).
// INSERT, UPDATE and DELETE (with TOP, FROM and joins, OUTPUT as RETURNING) rewritten for SQLite.
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

sealed partial class Translator
{
    /// <summary>The target of a data statement: SQLite name, its source for column lookup, its definition.</summary>
    public Src Target(TableReference tr, out string sql)
    {
        switch (tr)
        {
            case NamedTableReference nt:
                {
                    var src = ResolveTable(nt.SchemaObject, nt.Alias?.Value, out sql);
                    if (src.Def == null) throw Lacks("changing " + nt.SchemaObject.BaseIdentifier.Value);
                    return src;
                }
            case VariableTableReference vt:
                {
                    var v = f.Var(vt.Variable.Name);
                    if (v.Table == null) throw new SqlError(1087, $"Must declare the table variable \"{vt.Variable.Name}\".");
                    sql = "temp." + Q(v.Table.Name);
                    var alias = vt.Alias?.Value ?? vt.Variable.Name;
                    return new Src { Alias = alias, Out = Q(alias), Cols = v.Table.Cols, Def = v.Table, BaseName = vt.Variable.Name };
                }
        }
        throw Lacks("this statement target");
    }

    /// <summary>OUTPUT columns as a RETURNING clause (INSERTED/DELETED name the changed row).</summary>
    public string Returning(IList<SelectElement> els, Src target, bool deletedOk, bool insertedOk, out List<Col> cols)
    {
        cols = new List<Col>();
        var saved = scope; scope = new Scope { Outer = saved };
        if (insertedOk) scope.Srcs.Add(new Src { Alias = "inserted", Out = null, Cols = target.Cols });
        if (deletedOk) scope.Srcs.Add(new Src { Alias = "deleted", Out = null, Cols = target.Cols });
        try
        {
            var items = new List<string>();
            foreach (var el in els)
            {
                if (el is SelectStarExpression star)
                    foreach (var c in target.Cols) { items.Add(Q(c.Name)); cols.Add(c); }
                else if (el is SelectScalarExpression sc)
                {
                    if (sc.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier?.Count == 2
                        && cr.MultiPartIdentifier[0].Value.Equals(insertedOk ? "deleted" : "inserted", StringComparison.OrdinalIgnoreCase))
                        throw Lacks("OUTPUT " + cr.MultiPartIdentifier[0].Value.ToUpperInvariant() + " in this statement");
                    if (sc.Expression is ColumnReferenceExpression { ColumnType: ColumnType.Wildcard })
                    { foreach (var c in target.Cols) { items.Add(Q(c.Name)); cols.Add(c); } continue; }
                    var e = Expr(sc.Expression);
                    string name = sc.ColumnName?.Value ?? (sc.Expression is ColumnReferenceExpression c2 ? c2.MultiPartIdentifier.Identifiers[^1].Value : "");
                    items.Add(e.S + (name != "" ? " AS " + Q(name) : ""));
                    cols.Add(new Col(name, e.T));
                }
            }
            return " RETURNING " + string.Join(", ", items);
        }
        finally { scope = saved; }
    }

    public string Insert(InsertSpecification ins, out List<Col> outCols, out Src target)
    {
        target = Target(ins.Target, out var tsql);
        var def = target.Def;
        var names = ins.Columns.Count > 0 ? ins.Columns.Select(c => c.MultiPartIdentifier.Identifiers[^1].Value).ToList()
            : def.Columns.Where(c => !c.Identity).Select(c => c.Name).ToList();
        foreach (var n in names) if (def.Column(n) == null) throw new SqlError(207, $"Invalid column name '{n}'.");
        string body;
        switch (ins.InsertSource)
        {
            case ValuesInsertSource v when v.IsDefaultValues: body = " DEFAULT VALUES"; names.Clear(); break;
            case ValuesInsertSource v:
                body = " VALUES " + string.Join(", ", v.RowValues.Select(r =>
                {
                    if (r.ColumnValues.Count != names.Count)
                        throw new SqlError(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause.");
                    return "(" + string.Join(", ", r.ColumnValues.Select((x, i) =>
                    {
                        var cd = def.Column(names[i]);
                        return x is DefaultLiteral ? cd.Default ?? "NULL" : Lit(x, cd.T);
                    })) + ")";
                }));
                break;
            case SelectInsertSource sel:
                body = " " + Query(sel.Select, out var qc);
                // A SELECT with more items than the insert list also gets error 120 here, whereas
                // SQL Server raises 121 for that case.
                if (qc.Count != names.Count) throw new SqlError(120, "The select list for the INSERT statement contains fewer items than the insert list. The number of SELECT values must match the number of INSERT columns.");
                break;
            default: throw Lacks("this INSERT source");
        }
        // SQLite's OR IGNORE skips rows that break NOT NULL or CHECK constraints as well as
        // duplicate keys, while SQL Server's IGNORE_DUP_KEY skips only duplicate-key rows.
        string sql = (def.IgnoreDupKey ? "INSERT OR IGNORE INTO " : "INSERT INTO ") + tsql + (names.Count > 0 ? " (" + string.Join(", ", names.Select(Q)) + ")" : "") + body;
        var output = ins.OutputClause?.SelectColumns ?? ins.OutputIntoClause?.SelectColumns;
        outCols = null;
        if (output != null) sql += Returning(output, target, false, true, out outCols);
        return sql;
    }

    /// <summary>Finds the statement's target inside its FROM clause and splits off the other tables.</summary>
    (NamedTableReference tgt, List<TableReference> others, List<BooleanExpression> conds) SplitFrom(FromClause from, string targetName)
    {
        NamedTableReference tgt = null; var others = new List<TableReference>(); var conds = new List<BooleanExpression>();
        bool IsTarget(TableReference t) => t is NamedTableReference n &&
            ((n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value).Equals(targetName, StringComparison.OrdinalIgnoreCase)
             || n.SchemaObject.BaseIdentifier.Value.Equals(targetName, StringComparison.OrdinalIgnoreCase));
        bool Contains(TableReference t) => IsTarget(t) || t is JoinTableReference j && (Contains(j.FirstTableReference) || Contains(j.SecondTableReference))
            || t is JoinParenthesisTableReference p && Contains(p.Join);
        void Walk(TableReference t)
        {
            if (IsTarget(t) && tgt == null) { tgt = (NamedTableReference)t; return; }
            if (t is JoinParenthesisTableReference p && Contains(p.Join)) { Walk(p.Join); return; }
            if (t is QualifiedJoin qj && Contains(qj))
            {
                // SQL Server accepts an UPDATE or DELETE whose target sits in an outer join; here
                // that is refused.
                if (qj.QualifiedJoinType != QualifiedJoinType.Inner) throw Lacks("UPDATE or DELETE whose target sits in an outer join");
                Walk(qj.FirstTableReference); Walk(qj.SecondTableReference); conds.Add(qj.SearchCondition); return;
            }
            if (t is UnqualifiedJoin uj && uj.UnqualifiedJoinType == UnqualifiedJoinType.CrossJoin && Contains(uj))
            { Walk(uj.FirstTableReference); Walk(uj.SecondTableReference); return; }
            others.Add(t);
        }
        foreach (var t in from.TableReferences) Walk(t);
        return (tgt, others, conds);
    }

    public string Update(UpdateSpecification u, out List<Col> outCols, out Src target)
    {
        string targetName = u.Target is NamedTableReference nt ? nt.SchemaObject.BaseIdentifier.Value : null;
        NamedTableReference tgt = u.Target as NamedTableReference; List<TableReference> others = new(); List<BooleanExpression> conds = new();
        if (u.FromClause != null && targetName != null)
        {
            (var t, others, conds) = SplitFrom(u.FromClause, targetName);
            if (t != null) tgt = t; else others = u.FromClause.TableReferences.ToList();
        }
        target = tgt != null ? Target(tgt, out var tsql) : Target(u.Target, out tsql);
        scope.Srcs.Add(target);
        string fromSql = others.Count > 0 ? " FROM " + string.Join(", ", others.Select(TableRef)) : "";
        var sets = Sets(u.SetClauses, target);
        var where = conds.Select(Bool).ToList();
        if (u.WhereClause != null) where.Add(Bool(u.WhereClause.SearchCondition));
        string whereSql = where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "";
        string sql;
        if (u.TopRowFilter != null)
        {
            // SQL Server accepts UPDATE TOP together with FROM and joins; here that is refused.
            if (others.Count > 0) throw Lacks("UPDATE TOP with joins");
            // TOP (n) PERCENT is read as a plain count of n rows here, unlike SQL Server, which
            // takes that share of the rows.
            sql = $"UPDATE {tsql} AS {target.Out} SET {string.Join(", ", sets)} WHERE rowid IN (SELECT rowid FROM {tsql} AS {target.Out}{whereSql} LIMIT {Expr(u.TopRowFilter.Expression).S})";
        }
        else sql = $"UPDATE {tsql} AS {target.Out} SET {string.Join(", ", sets)}{fromSql}{whereSql}";
        var output = u.OutputClause?.SelectColumns ?? u.OutputIntoClause?.SelectColumns;
        outCols = null;
        if (output != null && VarSets.Count > 0) throw Lacks("OUTPUT together with variable assignment in UPDATE");
        // For UPDATE, OUTPUT offers only INSERTED here, so a DELETED column is refused, though SQL
        // Server gives the old values through DELETED.
        if (output != null) sql += Returning(output, target, false, true, out outCols);
        if (VarSets.Count > 0) sql += " RETURNING " + string.Join(", ", VarSets.Select(v => v.Sql));
        // SQL Server accepts an UPDATE whose SET list only assigns variables; here that is
        // refused.
        if (sets.Count == 0) throw Lacks("UPDATE that sets only variables");
        return sql;
    }

    /// <summary>DELETE whose target is a common table expression over one table (as Hangfire deletes old rows).</summary>
    public string Delete(DeleteStatement st, out List<Col> outCols, out Src target)
    {
        var d = st.DeleteSpecification; var w = st.WithCtesAndXmlNamespaces;
        var cte = d.Target is NamedTableReference { SchemaObject.SchemaIdentifier: null } nt && w != null
            ? w.CommonTableExpressions.FirstOrDefault(c => c.ExpressionName.Value.Equals(nt.SchemaObject.BaseIdentifier.Value, StringComparison.OrdinalIgnoreCase)) : null;
        if (cte == null) return With(w) + Delete(d, out outCols, out target);
        if (cte.QueryExpression is not QuerySpecification { FromClause.TableReferences: [NamedTableReference baseRef] } qs || d.FromClause != null || d.OutputClause != null)
            throw Lacks("DELETE from this common table expression");
        rowidFor = "x";
        var saved = scope; scope = new Scope { Outer = saved };
        var cteSql = Spec(qs, out var cols);
        target = scope.Srcs.Count > 0 ? scope.Srcs[0] : null;
        scope = saved;
        var baseSrc = ResolveTable(baseRef.SchemaObject, null, out var baseSql);
        var name = cte.ExpressionName.Value;
        cols = Rename(cols, cte.Columns);
        scope.Srcs.Add(new Src { Alias = name, Out = Q(name), Cols = cols });
        string where = d.WhereClause != null ? " WHERE " + Bool(d.WhereClause.SearchCondition) : "";
        string limit = d.TopRowFilter != null ? " LIMIT " + Expr(d.TopRowFilter.Expression).S : "";
        outCols = null; target = baseSrc;
        return $"DELETE FROM {baseSql} WHERE rowid IN (SELECT \"__rowid\" FROM ({cteSql}) AS {Q(name)}{where}{limit})";
    }

    public string Delete(DeleteSpecification d, out List<Col> outCols, out Src target)
    {
        string targetName = d.Target is NamedTableReference nt ? (nt.Alias?.Value ?? nt.SchemaObject.BaseIdentifier.Value) : null;
        string sql, tsql;
        if (d.FromClause != null && targetName != null)
        {
            string fromSql = string.Join(", ", d.FromClause.TableReferences.Select(TableRef));
            target = scope.Srcs.FirstOrDefault(x => x.Alias.Equals(targetName, StringComparison.OrdinalIgnoreCase))
                     ?? scope.Srcs.FirstOrDefault(x => (x.BaseName ?? "").Equals(targetName, StringComparison.OrdinalIgnoreCase))
                     ?? throw new SqlError(4104, $"The multi-part identifier \"{targetName}\" could not be bound.");
            if (target.Def == null) throw Lacks("deleting from this source");
            tsql = (target.Def.Temp ? "temp." : s.Prefix(((NamedTableReference)d.Target).SchemaObject.DatabaseIdentifier?.Value ?? f.Db)) + Q(target.Def.SqliteName);
            string where = d.WhereClause != null ? " WHERE " + Bool(d.WhereClause.SearchCondition) : "";
            string limit = d.TopRowFilter != null ? " LIMIT " + Expr(d.TopRowFilter.Expression).S : "";
            sql = $"DELETE FROM {tsql} WHERE rowid IN (SELECT {target.Out}.rowid FROM {fromSql}{where}{limit})";
        }
        else
        {
            target = Target(d.Target, out tsql);
            scope.Srcs.Add(target);
            string where = d.WhereClause != null ? " WHERE " + Bool(d.WhereClause.SearchCondition) : "";
            sql = d.TopRowFilter != null
                ? $"DELETE FROM {tsql} WHERE rowid IN (SELECT rowid FROM {tsql} AS {target.Out}{where} LIMIT {Expr(d.TopRowFilter.Expression).S})"
                : $"DELETE FROM {tsql} AS {target.Out}{where}";
        }
        var output = d.OutputClause?.SelectColumns ?? d.OutputIntoClause?.SelectColumns;
        outCols = null;
        if (output != null) sql += Returning(output, target, true, false, out outCols);
        return sql;
    }

    /// <summary>Variables set by UPDATE (SET @v = col = expr, SET @v = expr): read back through RETURNING.</summary>
    public readonly List<(string Var, string Sql)> VarSets = new();

    public List<string> Sets(IList<SetClause> clauses, Src target)
    {
        var list = new List<string>();
        foreach (var sc in clauses)
        {
            if (sc is not AssignmentSetClause a) throw Lacks("this SET clause in UPDATE");
            if (a.Column == null)
            {
                if (a.Variable == null) throw Lacks("this SET clause in UPDATE");
                var saved = scope; scope = new Scope { Outer = saved };
                scope.Srcs.Add(new Src { Alias = target.Alias, Out = null, Cols = target.Cols, BaseName = target.BaseName });
                VarSets.Add((a.Variable.Name, Expr(a.NewValue).S));
                scope = saved;
                continue;
            }
            var col = a.Column.MultiPartIdentifier.Identifiers[^1].Value;
            var cd = target.Def.Column(col) ?? throw new SqlError(207, $"Invalid column name '{col}'.");
            var v = a.NewValue is DefaultLiteral ? cd.Default ?? "NULL" : Lit(a.NewValue, cd.T);
            string cur = (target.Out ?? "") + (target.Out != null ? "." : "") + Q(cd.Name);
            v = a.AssignmentKind switch
            {
                AssignmentKind.Equals => v, AssignmentKind.AddEquals => cd.T.IsString ? $"{cur} || {v}" : $"{cur} + {v}",
                AssignmentKind.SubtractEquals => $"{cur} - {v}", AssignmentKind.MultiplyEquals => $"{cur} * {v}", AssignmentKind.DivideEquals => $"{cur} / {v}",
                _ => throw Lacks("this compound assignment")
            };
            if (a.Variable != null) VarSets.Add((a.Variable.Name, Q(cd.Name)));
            list.Add(Q(cd.Name) + " = " + v);
        }
        return list;
    }

    // ---------------- MERGE, run one source row at a time ----------------
    /// <summary>Makes the MERGE source's columns read as parameters bound to the current source row.</summary>
    public void AddParamSource(string alias, List<Col> cols, string prefix) =>
        scope.Srcs.Add(new Src { Alias = alias, Out = null, Cols = cols, ParamPrefix = prefix });

    public void AddSource(Src src) => scope.Srcs.Add(src);
    public void ClearScope() => scope = new Scope();
}
