// Part of the SQL Server stand-in (stand-in for Microsoft SQL Server, which cannot be had here).
// Runs T-SQL statements: control of flow, variables, data statements, procedures and dynamic SQL.
using System.Collections.Concurrent;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

sealed class Arg { public string Name; public object Value; public SqlType Type; public bool Output, IsDefault; public Action<object> Back; }

sealed partial class Session
{
    static readonly ConcurrentDictionary<string, IList<TSqlStatement>> parsed = new();

    public static IList<TSqlStatement> Parse(string text)
    {
        if (parsed.TryGetValue(text, out var st)) return st;
        var parser = new TSql160Parser(true);
        var tree = (TSqlScript)parser.Parse(new StringReader(text), out var errors);
        if (errors.Count > 0)
        {
            var e = errors[0];
            // Every syntax error is reported here as number 102, with the parser's own message and
            // state 15. SQL Server picks among several numbers, for example 156 for a misplaced
            // keyword.
            throw new SqlError(102, $"Incorrect syntax near line {e.Line}, column {e.Column}: {e.Message}", 15) { Line = e.Line };
        }
        st = tree.Batches.SelectMany(b => b.Statements).ToList();
        if (parsed.Count > 5000) parsed.Clear();
        parsed[text] = st;
        return st;
    }

    /// <summary>Runs a batch or a piece of dynamic SQL; RETURN ends it.</summary>
    public void RunText(string text, Frame f)
    {
        try { ExecList(Parse(text), f); }
        catch (ReturnSignal) { }
    }

    /// <summary>Runs statements. As in SQL Server, an error that ends only its statement (outside TRY, without
    /// XACT_ABORT) is sent to the client and the batch goes on, with @@ERROR set.</summary>
    void ExecList(IEnumerable<TSqlStatement> list, Frame f)
    {
        foreach (var st in list)
        {
            try { Exec(st, f); }
            catch (SqlError e) when (tryDepth == 0 && !XactAbort && e.Number is 2627 or 2601 or 515 or 547 or 8134 or 8152 or 2628 || e.Raised && tryDepth == 0)
            {
                LastError = e.Number;
                Out.Message(true, e.Number, e.State, e.Class, e.Message, e.Proc, e.Line);
                Out.Done(f.InProc ? 0xFF : 0xFD, TokenWriter.DoneError | TokenWriter.DoneMore, 0, 0);
            }
        }
    }

    int tryDepth;
    public bool XactAbort;

    void EndFrame(Frame f)
    {
        foreach (var t in f.Temps) DropTemp(t);
        f.Temps.Clear();
    }

    void Exec(TSqlStatement st, Frame f)
    {
        try
        {
            ExecOne(st, f);
            if (st is not (IfStatement or WhileStatement or BeginEndBlockStatement or TryCatchStatement)) LastError = 0;
        }
        catch (Exception x) when (x is SqlError or Microsoft.Data.Sqlite.SqliteException)
        {
            var e = AsSqlError(x);
            if (e.Line == 1 && st.StartLine > 1) e.Line = st.StartLine;
            if (e.Proc == "") e.Proc = f.ProcName;
            Trace(e, st);
            if (e == x) throw;
            throw e;
        }
    }

    void ExecOne(TSqlStatement st, Frame f)
    {
        switch (st)
        {
            case SelectStatement s: Select(s, f); break;
            case InsertStatement i: Insert(i.InsertSpecification, f, i.WithCtesAndXmlNamespaces); break;
            case UpdateStatement u: Dml(f, (Translator t, out List<Col> c, out Src tg) => t.With(u.WithCtesAndXmlNamespaces) + t.Update(u.UpdateSpecification, out c, out tg), u.UpdateSpecification.OutputIntoClause, false); break;
            case DeleteStatement d: Dml(f, (Translator t, out List<Col> c, out Src tg) => t.Delete(d, out c, out tg), d.DeleteSpecification.OutputIntoClause, false); break;
            case MergeStatement m: Merge(m.MergeSpecification, f); break;
            case DeclareVariableStatement dv:
                foreach (var d in dv.Declarations)
                {
                    var t = Translator.TypeOf(d.DataType);
                    f.Vars[d.VariableName.Value] = new Var { Type = t, Value = d.Value == null ? null : t.Coerce(Eval(d.Value, f, out _)) };
                }
                break;
            case DeclareTableVariableStatement dt:
                {
                    var def = TableFromDefinition(dt.Body.Definition, "dbo", "@" + dt.Body.VariableName.Value.TrimStart('@') + "#" + Spid + "_" + (++tableVarSeq), true);
                    CreateTempTable(def, f);
                    f.Vars[dt.Body.VariableName.Value] = new Var { Table = def };
                    break;
                }
            case SetVariableStatement sv: SetVariable(sv, f); break;
            case IfStatement ifs:
                if (Test(ifs.Predicate, f)) Exec(ifs.ThenStatement, f);
                else if (ifs.ElseStatement != null) Exec(ifs.ElseStatement, f);
                break;
            case WhileStatement ws:
                while (Test(ws.Predicate, f))
                {
                    try { Exec(ws.Statement, f); }
                    catch (LoopSignal l) { if (l.Break) break; }
                }
                break;
            case BreakStatement: throw new LoopSignal(true);
            case ContinueStatement: throw new LoopSignal(false);
            case BeginEndBlockStatement be: ExecList(be.StatementList.Statements, f); break;
            case TryCatchStatement tc:
                {
                    SqlError caught = null;
                    tryDepth++;
                    try { ExecList(tc.TryStatements.Statements, f); }
                    catch (Exception e) when (e is not (ReturnSignal or LoopSignal)) { caught = AsSqlError(e); }
                    finally { tryDepth--; }
                    if (caught == null) break;
                    var saved = f.Error;
                    f.Error = caught; LastError = caught.Number;
                    try { ExecList(tc.CatchStatements.Statements, f); } finally { f.Error = saved; }
                    break;
                }
            case ReturnStatement rs:
                throw new ReturnSignal(rs.Expression == null ? 0 : (int?)(long?)SqlType.Int.Coerce(Eval(rs.Expression, f, out _)));
            case ThrowStatement th:
                if (th.ErrorNumber == null) throw f.Error ?? new SqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
                throw new SqlError((int)(long)SqlType.Int.Coerce(Eval(th.ErrorNumber, f, out _)), Convert.ToString(Eval(th.Message, f, out _)), 16,
                    (int)(long)SqlType.Int.Coerce(Eval(th.State, f, out _)));
            case RaiseErrorStatement re: RaiseError(re, f); break;
            case PrintStatement ps: Out.Message(false, 0, 1, 0, Convert.ToString(SqlType.NVarMax.Coerce(Eval(ps.Expression, f, out _))) ?? ""); break;
            case PredicateSetStatement pss:
                if (pss.Options.HasFlag(SetOptions.NoCount)) NoCount = pss.IsOn;
                if (pss.Options.HasFlag(SetOptions.XactAbort)) XactAbort = pss.IsOn;
                break;
            case SetRowCountStatement rc when rc.NumberRows is IntegerLiteral { Value: "0" }: break;
            // In this stub these SET forms are accepted and have no effect. In SQL Server they do,
            // for example SET TRANSACTION ISOLATION LEVEL changes locking and SET IDENTITY_INSERT
            // ON allows explicit identity values.
            case SetTransactionIsolationLevelStatement or SetIdentityInsertStatement or SetCommandStatement or SetTextSizeStatement
                or SetStatisticsStatement or SetErrorLevelStatement or SetOnOffStatement: break;
            case BeginTransactionStatement: BeginTran(); break;
            case CommitTransactionStatement: Commit(); break;
            case RollbackTransactionStatement rb: Rollback(rb.Name?.Value); break;
            case SaveTransactionStatement sav: Save(sav.Name.Value); break;
            case ExecuteStatement ex:
                {
                    int rc = Execute(ex.ExecuteSpecification, f);
                    if (ex.ExecuteSpecification.Variable != null) f.Var(ex.ExecuteSpecification.Variable.Name).Value = (long)rc;
                    break;
                }
            case UseStatement use: Use(use.DatabaseName.Value); break;
            case WaitForStatement wf when wf.WaitForOption == WaitForOption.Delay:
                Thread.Sleep(TimeSpan.Parse(Convert.ToString(Eval(wf.Parameter, f, out _))));
                break;
            case DeclareCursorStatement dc: cursors[dc.Name.Value] = (dc.CursorDefinition.Select, null, 0); break;
            case OpenCursorStatement oc:
                {
                    var (sel, _, _) = Cursor(oc.Cursor);
                    var t = new Translator(this, f);
                    cursors[oc.Cursor.Name.Value] = (sel, Run(t.Select(sel, out _), t, f, out _), 0);
                    break;
                }
            case FetchCursorStatement fc:
                {
                    var (sel, rows, pos) = Cursor(fc.Cursor);
                    if (rows == null) throw new SqlError(16917, $"Cursor is not open.");
                    var kind = fc.FetchType?.Orientation ?? FetchOrientation.Next;
                    // Only FETCH FIRST and FETCH NEXT are served here, and GLOBAL cursors are
                    // refused by Cursor. SQL Server supports GLOBAL cursors and also offers PRIOR,
                    // LAST, ABSOLUTE and RELATIVE on scrollable cursors.
                    pos = kind switch { FetchOrientation.First => 0, FetchOrientation.Next or FetchOrientation.None => pos, _ => throw new SqlError(40000, "The SQL Server stand-in supports only FETCH NEXT and FETCH FIRST.") };
                    FetchStatus = pos < rows.Count ? 0 : -1;
                    if (FetchStatus == 0)
                        for (int i = 0; i < fc.IntoVariables.Count; i++) { var v = f.Var(fc.IntoVariables[i].Name); v.Value = v.Type.Coerce(rows[pos][i]); }
                    cursors[fc.Cursor.Name.Value] = (sel, rows, pos + 1);
                    break;
                }
            case CloseCursorStatement cc: { var (sel, _, _) = Cursor(cc.Cursor); cursors[cc.Cursor.Name.Value] = (sel, null, 0); break; }
            case DeallocateCursorStatement dc: Cursor(dc.Cursor); cursors.Remove(dc.Cursor.Name.Value); break;
            default: Ddl(st, f); break;
        }
    }

    public int FetchStatus = -1;
    readonly Dictionary<string, (SelectStatement Select, List<object[]> Rows, int Pos)> cursors = new(StringComparer.OrdinalIgnoreCase);
    (SelectStatement, List<object[]>, int) Cursor(CursorId id) =>
        id.IsGlobal || id.Name.Value == null || !cursors.TryGetValue(id.Name.Value, out var c) ? throw new SqlError(16916, $"A cursor with the name '{id.Name.Value}' does not exist.") : c;

    void Trace(SqlError e, TSqlStatement st)
    {
        if (e.Message.Contains("SQL Server stand-in") && !e.Data.Contains("traced")) { e.Data["traced"] = 1; Console.Error.WriteLine($"[{Spid}] {e.Message}\n    in: {Shorten(TextOf(st))}"); }
    }

    void Use(string db)
    {
        var real = Engine.FindDatabase(db) ?? throw new SqlError(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
        if (real.Equals(Db, StringComparison.OrdinalIgnoreCase)) return;
        // Changing database inside an open transaction fails in this stub, whereas SQL Server
        // allows USE within a transaction.
        if (TranCount > 0) throw new SqlError(40000, "The SQL Server stand-in cannot change database inside a transaction.");
        var old = Db; Db = real; OpenConnection(); cache.Clear();
        Out.EnvChange(1, real, old);
        Out.Message(false, 5701, 2, 0, $"Changed database context to '{real}'.");
    }

    void SetVariable(SetVariableStatement sv, Frame f)
    {
        // Cursor variables (SET @c = CURSOR ...) are refused here, though SQL Server supports
        // them.
        if (sv.CursorDefinition != null || sv.Identifier != null) throw new SqlError(40000, "The SQL Server stand-in does not support cursors or property assignments in SET.");
        var v = f.Var(sv.Variable.Name);
        var val = Eval(sv.Expression, f, out _);
        v.Value = v.Type.Coerce(Compound(sv.AssignmentKind, v, val));
    }

    static object Compound(AssignmentKind k, Var v, object val)
    {
        if (k == AssignmentKind.Equals) return val;
        if (v.Value == null || val == null) return null;
        if (v.Type.IsString) return k == AssignmentKind.AddEquals ? (string)v.Value + Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture)
            : throw new SqlError(402, "The data types are incompatible in this operator.");
        // The arithmetic runs in double, so decimal and large bigint values can lose precision
        // that SQL Server's exact arithmetic keeps. The %=, &=, |= and ^= forms, which SQL Server
        // accepts, reach the error below.
        double a = SqlType.ToDouble(v.Value), b = SqlType.ToDouble(val);
        return k switch
        {
            AssignmentKind.AddEquals => a + b, AssignmentKind.SubtractEquals => a - b, AssignmentKind.MultiplyEquals => a * b,
            AssignmentKind.DivideEquals => v.Type.IsInteger ? Math.Truncate(a / b) : a / b, _ => throw new SqlError(40000, "This compound assignment is not supported by the SQL Server stand-in.")
        };
    }

    void RaiseError(RaiseErrorStatement re, Frame f)
    {
        var first = Eval(re.FirstParameter, f, out _);
        // A numeric message id is turned into the text "Error n" here. SQL Server looks the id up
        // in sys.messages and raises error 2732 when it is not defined there.
        string msg = first is string s ? s : $"Error {first}";
        var args = re.OptionalParameters.Select(p => Eval(p, f, out _)).ToList();
        int ai = 0;
        // Each format specification is replaced by the argument's plain invariant text, ignoring
        // flags, width and precision, so %x prints decimal. SQL Server's RAISERROR honours width
        // and precision and prints %x in hexadecimal.
        msg = System.Text.RegularExpressions.Regex.Replace(msg, @"%[-+ 0#]*\d*(?:\.\d+)?[sdiuxXo]", m => ai < args.Count ? Convert.ToString(args[ai++], System.Globalization.CultureInfo.InvariantCulture) ?? "(null)" : m.Value);
        int sev = (int)(long)SqlType.Int.Coerce(Eval(re.SecondParameter, f, out _));
        int state = (int)(long)SqlType.Int.Coerce(Eval(re.ThirdParameter, f, out _));
        if (sev <= 10) { Out.Message(false, 50000, state, 0, msg); return; }
        throw new SqlError(first is long n ? (int)n : 50000, msg, sev, state) { Raised = true };
    }

    // ---------------- data statements ----------------
    void Select(SelectStatement s, Frame f)
    {
        var t = new Translator(this, f);
        var sql = t.Select(s, out var cols);
        var qs = s.QueryExpression as QuerySpecification;
        if (s.Into != null)
        {
            var name = s.Into.BaseIdentifier.Value;
            var def = new TableDef { Name = name, Schema = s.Into.SchemaIdentifier?.Value ?? "dbo", Temp = name.StartsWith('#') };
            def.Columns = cols.Select(c => new ColumnDef { Name = c.Name, Type = (c.Type ?? SqlType.NVarMax).ToString() }).ToList();
            Atomic(() =>
            {
                if (def.Temp) CreateTempTable(def, f); else CreateTable(def, null);
                Run($"INSERT INTO {(def.Temp ? "temp." : "")}{Catalog.Q(def.SqliteName)} {sql}", t, f, out int n);
                RowCount = n;
            });
            Done(f, RowCount);
            return;
        }
        if (qs != null && qs.SelectElements.Any(e => e is SelectSetVariable))
        {
            var rows = Run(sql, t, f, out _);
            var sets = qs.SelectElements.Cast<SelectSetVariable>().ToList();
            foreach (var r in rows)
                for (int i = 0; i < sets.Count; i++)
                {
                    var v = f.Var(sets[i].Variable.Name);
                    v.Value = v.Type.Coerce(Compound(sets[i].AssignmentKind, v, r[i]));
                }
            RowCount = rows.Count;
            return;
        }
        Send(cols, Run(sql, t, f, out _), f);
    }

    delegate string DmlTranslation(Translator t, out List<Col> cols, out Src target);

    void Dml(Frame f, DmlTranslation make, OutputIntoClause into, bool insert)
    {
        BeforeWrite();
        var t = new Translator(this, f);
        var sql = make(t, out var cols, out var target);
        List<object[]> rows = null; int n = 0;
        void Go()
        {
            rows = Run(sql, t, f, out n);
            if (cols != null || t.VarSets.Count > 0) n = rows.Count;
            if (t.VarSets.Count > 0 && rows.Count > 0)
                for (int i = 0; i < t.VarSets.Count; i++) { var v = f.Var(t.VarSets[i].Var); v.Value = v.Type.Coerce(rows[^1][i]); }
            if (into != null) InsertRows(into.IntoTable, into.IntoTableColumns, rows, f);
        }
        if (into != null) Atomic(Go); else Go();
        if (insert && target.Def.Columns.Any(c => c.Identity) && n > 0) LastIdentity = (long)Rows("SELECT last_insert_rowid()")[0][0];
        RowCount = n;
        if (cols != null && into == null) Send(cols, rows, f);
        else Done(f, n);
    }

    void Insert(InsertSpecification ins, Frame f, WithCtesAndXmlNamespaces with)
    {
        if (ins.InsertSource is ExecuteInsertSource es)
        {
            var saved = capture; capture = new();
            List<(List<Col> Cols, List<object[]> Rows)> got;
            try { Execute(es.Execute, f); got = capture; } finally { capture = saved; }
            BeforeWrite();
            var rows = got.SelectMany(g => g.Rows).ToList();
            Atomic(() => InsertRows(ins.Target, ins.Columns, rows, f));
            RowCount = rows.Count;
            Done(f, rows.Count);
            return;
        }
        Dml(f, (Translator t, out List<Col> c, out Src tg) => t.With(with) + t.Insert(ins, out c, out tg), ins.OutputIntoClause, true);
    }

    /// <summary>Inserts rows already computed (OUTPUT INTO, INSERT ... EXEC) into a table, temp table or table variable.</summary>
    void InsertRows(TableReference target, IList<ColumnReferenceExpression> columns, List<object[]> rows, Frame f)
    {
        var t = new Translator(this, f);
        var src = t.Target(target, out var tsql);
        var names = columns.Count > 0 ? columns.Select(c => c.MultiPartIdentifier.Identifiers[^1].Value).ToList()
            : src.Def.Columns.Where(c => !c.Identity).Select(c => c.Name).ToList();
        var sql = $"INSERT INTO {tsql} ({string.Join(", ", names.Select(Catalog.Q))}) VALUES ({string.Join(", ", names.Select((_, i) => "@c" + i))})";
        foreach (var r in rows)
        {
            if (r.Length != names.Count) throw new SqlError(213, "Column name or number of supplied values does not match table definition.");
            Sql(sql, names.Select((n, i) => ("@c" + i, src.Def.Column(n).T.Coerce(r[i]))).ToDictionary(x => x.Item1, x => x.Item2));
        }
    }

    /// <summary>MERGE, one source row at a time: find the matching target rows, then update, delete or insert.</summary>
    void Merge(MergeSpecification m, Frame f)
    {
        BeforeWrite();
        var t0 = new Translator(this, f);
        var srcSql = t0.TableRef(m.TableReference);
        var rows = Run("SELECT * FROM " + srcSql, t0, f, out _);
        var srcAlias = m.TableReference switch { InlineDerivedTable i => i.Alias.Value, QueryDerivedTable q => q.Alias.Value, NamedTableReference n => n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value, _ => "source" };
        var probe = new Translator(this, f);
        var target = probe.Target(m.Target, out var tsql);
        if (m.TableAlias != null) { target.Alias = m.TableAlias.Value; target.Out = Catalog.Q(m.TableAlias.Value); }
        var srcCols = SourceCols(m.TableReference, f);
        // SQL Server supports WHEN NOT MATCHED BY SOURCE, but this stub raises an error for it.
        if (m.ActionClauses.Any(a => a.Condition == MergeCondition.NotMatchedBySource)) throw new SqlError(40000, "The SQL Server stand-in does not support WHEN NOT MATCHED BY SOURCE.");
        var output = m.OutputClause?.SelectColumns ?? m.OutputIntoClause?.SelectColumns;
        List<Col> outCols = null; var outRows = new List<object[]>(); int count = 0;
        Atomic(() =>
        {
            // Each source row is matched and acted on separately, so a target row matched by two
            // source rows can be updated more than once. SQL Server instead fails the whole MERGE
            // with error 8672.
            foreach (var row in rows)
            {
                Translator T()
                {
                    var t = new Translator(this, f);
                    t.AddParamSource(srcAlias, srcCols, "s_");
                    for (int i = 0; i < srcCols.Count; i++) t.Extra["s_" + Translator.Sanitize(srcCols[i].Name)] = row[i];
                    t.AddSource(target);
                    return t;
                }
                var tm = T();
                var matched = Run($"SELECT {target.Out}.rowid FROM {tsql} AS {target.Out} WHERE {tm.Bool(m.SearchCondition)}", tm, f, out _);
                foreach (var clause in m.ActionClauses)
                {
                    bool want = clause.Condition == MergeCondition.Matched;
                    if (want != matched.Count > 0) continue;
                    var t = T();
                    string cond = clause.SearchCondition != null ? " AND " + t.Bool(clause.SearchCondition) : "";
                    string sql;
                    switch (clause.Action)
                    {
                        case UpdateMergeAction u:
                            t.MergeAction = "UPDATE";
                            sql = $"UPDATE {tsql} AS {target.Out} SET {string.Join(", ", t.Sets(u.SetClauses, target))} WHERE rowid IN ({string.Join(",", matched.Select(r => r[0]))}){cond}";
                            if (output != null) sql += t.Returning(output, target, false, true, out outCols);
                            break;
                        case DeleteMergeAction:
                            t.MergeAction = "DELETE";
                            sql = $"DELETE FROM {tsql} AS {target.Out} WHERE rowid IN ({string.Join(",", matched.Select(r => r[0]))}){cond}";
                            if (output != null) sql += t.Returning(output, target, true, false, out outCols);
                            break;
                        case InsertMergeAction ins:
                            {
                                t.MergeAction = "INSERT";
                                if (cond != "" && !Test(clause.SearchCondition, f, t)) continue;
                                var names = ins.Columns.Count > 0 ? ins.Columns.Select(c => c.MultiPartIdentifier.Identifiers[^1].Value).ToList()
                                    : target.Def.Columns.Where(c => !c.Identity).Select(c => c.Name).ToList();
                                var vals = ins.Source.IsDefaultValues ? null : ins.Source.RowValues[0].ColumnValues.Select(v => t.Expr(v).S).ToList();
                                sql = vals == null ? $"INSERT INTO {tsql} DEFAULT VALUES" : $"INSERT INTO {tsql} ({string.Join(", ", names.Select(Catalog.Q))}) VALUES ({string.Join(", ", vals)})";
                                if (output != null) sql += t.Returning(output, target, false, true, out outCols);
                                break;
                            }
                        default: throw new SqlError(40000, "The SQL Server stand-in does not support this MERGE action.");
                    }
                    var got = Run(sql, t, f, out int n);
                    count += output != null ? got.Count : n;
                    outRows.AddRange(got);
                    if (clause.Action is InsertMergeAction && target.Def.Columns.Any(c => c.Identity)) LastIdentity = (long)Rows("SELECT last_insert_rowid()")[0][0];
                    break;
                }
            }
            if (m.OutputIntoClause != null) InsertRows(m.OutputIntoClause.IntoTable, m.OutputIntoClause.IntoTableColumns, outRows, f);
        });
        RowCount = count;
        if (m.OutputClause != null)
        {
            if (outCols == null) { var t = new Translator(this, f); t.AddParamSource(srcAlias, srcCols, "s_"); t.MergeAction = "INSERT"; t.Returning(output, target, true, true, out outCols); }
            Send(outCols, outRows, f);
        }
        else Done(f, count);
    }

    bool Test(BooleanExpression b, Frame f, Translator t)
    {
        var sql = "SELECT CASE WHEN " + t.Bool(b) + " THEN 1 ELSE 0 END";
        return (long)Run(sql, t, f, out _)[0][0] == 1;
    }

    List<Col> SourceCols(TableReference tr, Frame f)
    {
        var t = new Translator(this, f);
        var q = new QuerySpecification();
        q.SelectElements.Add(new SelectStarExpression());
        q.FromClause = new FromClause(); q.FromClause.TableReferences.Add(tr);
        t.Query(q, out var cols);
        return cols;
    }

    // ---------------- EXEC ----------------
    int Execute(ExecuteSpecification spec, Frame f)
    {
        switch (spec.ExecutableEntity)
        {
            case ExecutableStringList sl:
                {
                    var text = string.Concat(sl.Strings.Select(s => Convert.ToString(Eval(s, f, out _))));
                    var inner = new Frame { InProc = f.InProc, Db = f.Db };
                    try { RunText(text, inner); } finally { EndFrame(inner); }
                    return 0;
                }
            case ExecutableProcedureReference pr:
                {
                    // SQL Server can run EXEC @variable, where the variable holds a procedure
                    // name, but this stub refuses that form.
                    if (pr.ProcedureReference.ProcedureVariable != null) throw new SqlError(40000, "The SQL Server stand-in does not support EXEC @procedure_variable.");
                    var name = pr.ProcedureReference.ProcedureReference.Name;
                    var args = pr.Parameters.Select(p =>
                    {
                        var a = new Arg { Name = p.Variable?.Name, Output = p.IsOutput };
                        if (p.ParameterValue is DefaultLiteral) a.IsDefault = true;
                        else if (p.ParameterValue is ColumnReferenceExpression c && c.MultiPartIdentifier?.Count == 1)
                        { a.Value = c.MultiPartIdentifier[0].Value; a.Type = SqlType.NVar4000; }  // a bare word, as in EXEC p @x = abc
                        else a.Value = Eval(p.ParameterValue, f, out a.Type);
                        if (p.IsOutput && p.ParameterValue is VariableReference vr) { var v = f.Var(vr.Name); a.Back = x => v.Value = v.Type.Coerce(x); }
                        return a;
                    }).ToList();
                    return CallProc(name, args, f);
                }
        }
        throw new SqlError(40000, "The SQL Server stand-in does not support this EXEC form.");
    }

    static readonly ConcurrentDictionary<string, ProcedureStatementBody> procCache = new();

    /// <summary>Calls a system or stored procedure; returns its return status.</summary>
    int CallProc(SchemaObjectName name, List<Arg> args, Frame caller)
    {
        bool noCount = NoCount, xactAbort = XactAbort;   // SET options made inside a procedure or dynamic SQL end with it
        try { return CallProcInner(name, args, caller); }
        finally { NoCount = noCount; XactAbort = xactAbort; }
    }

    int CallProcInner(SchemaObjectName name, List<Arg> args, Frame caller)
    {
        string proc = name.BaseIdentifier.Value, schema = name.SchemaIdentifier?.Value, db = name.DatabaseIdentifier?.Value;
        object A(int i, string n) { var a = args.FirstOrDefault(x => x.Name != null && x.Name.Equals(n, StringComparison.OrdinalIgnoreCase)) ?? (i < args.Count && args[i].Name == null ? args[i] : null); return a?.Value; }
        switch (proc.ToLowerInvariant())
        {
            case "sp_executesql":
                {
                    var text = (string)A(0, "@stmt") ?? (string)A(0, "@statement");
                    var decl = (string)A(1, "@params");
                    var inner = new Frame { InProc = true, Db = caller.Db };
                    var rest = args.Skip(decl == null ? 1 : 2).ToList();
                    if (!string.IsNullOrWhiteSpace(decl))
                    {
                        var body = ParseProcBody("CREATE PROCEDURE __p " + decl + " AS RETURN");
                        Bind(body.Parameters, rest, inner, "sp_executesql");
                        try { if (text != null) RunText(text, inner); }
                        finally { EndFrame(inner); }
                        foreach (var (p, a) in Pairs(body.Parameters, rest)) if (a?.Output == true) a.Back?.Invoke(inner.Vars[p.VariableName.Value].Value);
                        return 0;
                    }
                    try { if (text != null) RunText(text, inner); } finally { EndFrame(inner); }
                    return 0;
                }
            case "sp_getapplock":
                {
                    string res = (string)A(0, "@Resource"), mode = (string)A(1, "@LockMode") ?? "Exclusive", owner = (string)A(2, "@LockOwner") ?? "Transaction";
                    int timeout = A(3, "@LockTimeout") is { } to ? (int)SqlType.ToDouble(to) : -1;
                    bool tx = owner.Equals("Transaction", StringComparison.OrdinalIgnoreCase);
                    if (tx && TranCount == 0) throw new SqlError(1223, "Cannot obtain a Transaction lock without an active transaction.");
                    return Engine.GetAppLock(this, res, mode, tx, timeout);
                }
            case "sp_releaseapplock":
                {
                    string res = (string)A(0, "@Resource"), owner = (string)A(1, "@LockOwner") ?? "Transaction";
                    int rc = Engine.ReleaseAppLock(this, res, owner.Equals("Transaction", StringComparison.OrdinalIgnoreCase));
                    if (rc != 0) throw new SqlError(1223, $"Cannot release the application lock (Database Principal: 'public', Resource: '{res}') because it is not currently held.");
                    return 0;
                }
            // These procedures return 0 and store nothing in this stub. SQL Server keeps session
            // context values for SESSION_CONTEXT and saves extended properties.
            case "sp_set_session_context": case "sp_addextendedproperty": case "sp_updateextendedproperty": return 0;
            case "sp_rename":
                Rename((string)A(0, "@objname"), (string)A(1, "@newname"), (string)A(2, "@objtype"));
                return 0;
        }
        var pd = Proc(DbOf(db, caller), schema, proc) ?? throw new SqlError(2812, $"Could not find stored procedure '{proc}'.");
        var bodyP = ParseProcBody(pd.Text);
        var f = new Frame { InProc = true, ProcName = proc, Db = db != null ? Engine.FindDatabase(db) : caller.Db };
        if (f.Db != null && f.Db.Equals(Db, StringComparison.OrdinalIgnoreCase)) f.Db = null;
        Bind(bodyP.Parameters, args, f, proc);
        int status = 0;
        try { ExecList(bodyP.StatementList?.Statements ?? [], f); }
        catch (ReturnSignal r) { status = r.Value ?? 0; }
        finally { EndFrame(f); }
        foreach (var (p, a) in Pairs(bodyP.Parameters, args)) if (a?.Output == true) a.Back?.Invoke(f.Vars[p.VariableName.Value].Value);
        return status;
    }

    static IEnumerable<(ProcedureParameter, Arg)> Pairs(IList<ProcedureParameter> ps, List<Arg> args)
    {
        for (int i = 0; i < ps.Count; i++)
        {
            var p = ps[i];
            var a = args.FirstOrDefault(x => x.Name != null && x.Name.Equals(p.VariableName.Value, StringComparison.OrdinalIgnoreCase))
                    ?? (i < args.Count && args[i].Name == null ? args[i] : null);
            yield return (p, a);
        }
    }

    void Bind(IList<ProcedureParameter> ps, List<Arg> args, Frame f, string proc)
    {
        foreach (var a in args.Where(a => a.Name != null))
            if (!ps.Any(p => p.VariableName.Value.Equals(a.Name, StringComparison.OrdinalIgnoreCase)))
                throw new SqlError(8145, $"{a.Name} is not a parameter for procedure {proc}.");
        if (args.Count(a => a.Name == null) > ps.Count) throw new SqlError(8144, $"Procedure or function {proc} has too many arguments specified.");
        foreach (var (p, a) in Pairs(ps, args))
        {
            var t = Translator.TypeOf(p.DataType);
            object v;
            if (a != null && !a.IsDefault) v = a.Value;
            else if (p.Value != null) v = Eval(p.Value, f, out _);
            else if (p.Modifier == ParameterModifier.Output && a != null) v = null;
            else throw new SqlError(201, $"Procedure or function '{proc}' expects parameter '{p.VariableName.Value}', which was not supplied.");
            f.Vars[p.VariableName.Value] = new Var { Type = t, Value = t.Coerce(v) };
        }
    }

    static ProcedureStatementBody ParseProcBody(string text) => procCache.GetOrAdd(text, x =>
    {
        var st = Parse(x);
        return st.Count == 1 && st[0] is ProcedureStatementBody b ? b : throw new SqlError(40000, "A stored procedure's text does not parse as one procedure.");
    });
}
