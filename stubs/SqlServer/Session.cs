// Part of the SQL Server stand-in (stand-in for Microsoft SQL Server, which cannot be had here).
// One client session: its SQLite connection, transaction, temp tables, and the requests it runs.
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

sealed class Var { public SqlType Type; public object Value; public TableDef Table; }

/// <summary>A scope of variables: a batch, a procedure call or a piece of dynamic SQL.</summary>
sealed class Frame
{
    public readonly Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
    public bool InProc; public SqlError Error; public string Db; public string ProcName = "";
    public readonly List<string> Temps = new();
    public Var Var(string name) => Vars.TryGetValue(name, out var v) ? v : throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
}

sealed class ReturnSignal(int? value) : Exception { public int? Value = value; }
sealed class LoopSignal(bool brk) : Exception { public bool Break = brk; }

sealed partial class Session : IDisposable
{
    public readonly Engine Engine;
    public string Db { get; private set; }
    readonly string loginDb;
    /// <summary>A SQLite connection with its write transaction, attached databases and savepoints.</summary>
    sealed class Store { public SqliteConnection Conn; public string MainDb; public bool Tx; public readonly Dictionary<string, string> Attached = new(StringComparer.OrdinalIgnoreCase); public readonly HashSet<string> Savepoints = new(StringComparer.OrdinalIgnoreCase); }
    readonly Store own = new();
    Store store;   // the session's own, or that of the global transaction it has joined
    public SqliteConnection Conn => store.Conn;
    bool sqliteTx { get => store.Tx; set => store.Tx = value; }
    Dictionary<string, string> attached => store.Attached;
    HashSet<string> savepoints => store.Savepoints;
    public readonly int Spid;
    public Action Kill;
    public int TranCount; long txDesc; static long txCounter;
    public bool NoCount; public long RowCount; public long? LastIdentity; public int LastError;
    readonly Dictionary<string, TableDef> temps = new(StringComparer.OrdinalIgnoreCase);
    TokenWriter Out;
    List<(List<Col> Cols, List<object[]> Rows)> capture;
    int tableVarSeq;

    public Session(Engine engine, string db)
    {
        Engine = engine; Db = loginDb = db; Spid = engine.NewSpid(); store = own;
        engine.Sessions[this] = 0;
        OpenConnection();
    }

    void OpenConnection()
    {
        if (store != own) { cache.Clear(); return; }   // inside a joined global transaction: Prefix reaches the database
        Conn?.Dispose(); attached.Clear(); temps.Clear();
        own.Conn = Engine.Open(Engine.PathOf(Db)); own.MainDb = Db;
        Functions.Register(Conn);
        // SQL Server's default collation: case-insensitive, trailing spaces ignored
        Conn.CreateCollation("CI", (a, b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase));
        Conn.CreateFunction("fileproperty", (string name, string prop) =>
        {
            var path = Engine.PathOf(Db) + (name != null && name.EndsWith("_log") ? "-wal" : "");
            // The property name is ignored here: every property gives the file's length in 8 KB
            // pages, or 0 where the file does not exist. SQL Server's FILEPROPERTY answers
            // IsReadOnly, IsLogFile and its other properties each in its own way, and gives
            // SpaceUsed as pages in use rather than the file's size.
            return File.Exists(path) ? new FileInfo(path).Length / 8192 : 0L;
        });
        Sql("PRAGMA synchronous=NORMAL; PRAGMA legacy_alter_table=ON; PRAGMA foreign_keys=OFF; PRAGMA case_sensitive_like=OFF;");
        // the catalog tables are written only where missing, so a login does not wait for another session's write
        if (Rows("SELECT 1 FROM sqlite_master WHERE name = '__schemas'").Count == 0) Sql(Catalog.MetaDdl);
    }

    public void Dispose()
    {
        if (Global != null) try { EndGlobal(false); } catch (Exception) { }
        try { if (sqliteTx) Sql("ROLLBACK"); } catch (SqliteException) { }
        Engine.ReleaseAll(this, false);
        Engine.Sessions.TryRemove(this, out _);
        own.Conn?.Dispose();
    }

    // ================= requests =================
    public void Handle(byte type, byte[] msg, TokenWriter w)
    {
        Out = w;
        TellEnded(w);
        var r = new TdsReader(msg);
        switch (type)
        {
            case 0x01:
                r.SkipAllHeaders();
                var text = Encoding.Unicode.GetString(msg, r.Pos, msg.Length - r.Pos);
                var f = new Frame();
                try { RunText(text, f); w.Done(0xFD, 0, 0, 0); }
                catch (Exception e) { Fail(e, f); w.Done(0xFD, TokenWriter.DoneError, 0, 0); }
                finally { EndFrame(f); }
                break;
            case 0x03: Rpc(r); break;
            case 0x0E: Tm(r); break;
            default: throw new SqlError(40000, $"The SQL Server stand-in does not handle TDS messages of type {type}.");
        }
    }

    /// <summary>Writes an ERROR token for a failure.</summary>
    void Fail(Exception e, Frame f)
    {
        var err = AsSqlError(e);
        LastError = err.Number;
        if ((XactAbort || err.Number == 1205) && TranCount > 0) try { Rollback(null); } catch (Exception) { }
        Out.Message(true, err.Number, err.State, err.Class, err.Message, err.Proc, err.Line);
    }

    public static SqlError AsSqlError(Exception e) => e switch
    {
        SqlError se => se,
        SqliteException sx => FromSqlite(sx),
        ReturnSignal or LoopSignal => new SqlError(40000, "RETURN, BREAK or CONTINUE outside their place."),
        _ => new SqlError(50001, "SQL Server stand-in internal error: " + e, 16)
    };

    static SqlError FromSqlite(SqliteException sx)
    {
        string m = sx.Message;
        var raised = System.Text.RegularExpressions.Regex.Match(m, @"#(\d+)# (.*?)'?\.?$");
        if (raised.Success) return new SqlError(int.Parse(raised.Groups[1].Value), raised.Groups[2].Value.TrimEnd('.', '\'') + ".");
        return sx.SqliteExtendedErrorCode switch
        {
            1555 => new SqlError(2627, $"Violation of PRIMARY KEY constraint. Cannot insert duplicate key in object. ({m})", 14),
            2067 => new SqlError(2601, $"Cannot insert duplicate key row in object with unique index. ({m})", 14),
            1299 => new SqlError(515, $"Cannot insert the value NULL into column; column does not allow nulls. ({m})", 16, 2),
            275 => new SqlError(547, $"The statement conflicted with a CHECK constraint. ({m})"),
            _ when sx.SqliteErrorCode is 5 or 6 => new SqlError(1205, "Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.", 13, 51),
            _ when m.Contains("no such table") => new SqlError(208, "Invalid object name. (" + m + ")"),
            _ when m.Contains("no such column") => new SqlError(207, "Invalid column name. (" + m + ")"),
            _ => new SqlError(50001, "SQL Server stand-in: SQLite refused the statement: " + m)
        };
    }

    public void Reset(TokenWriter w, bool keepTran)
    {
        TellEnded(w);
        Out = w;
        if (!keepTran && Global != null) EndGlobal(false);
        if (!keepTran && TranCount > 0) { TranCount = 0; EndSqliteTx(false); Engine.ReleaseAll(this, true); }
        foreach (var t in temps.Values.ToList()) DropTemp(t.Name);
        NoCount = XactAbort = false; RowCount = 0; LastIdentity = null; LastError = 0; tryDepth = 0; cursors.Clear();
        Engine.ReleaseAll(this, false);
        if (!Db.Equals(loginDb, StringComparison.OrdinalIgnoreCase))
        {
            if (TranCount == 0) { Db = loginDb; OpenConnection(); w.EnvChange(1, Db, Db); }
        }
        w.EnvChangeBytes(18, [], []);
    }

    // ---------------- RPC ----------------
    sealed class RpcParam { public string Name; public bool Output; public SqlType Type; public object Value; public int Ordinal; }

    void Rpc(TdsReader r)
    {
        r.SkipAllHeaders();
        while (r.More)
        {
            string name; int nlen = r.U16();
            if (nlen == 0xFFFF)
            {
                int id = r.U16();
                name = id switch { 10 => "sp_executesql", 12 => "sp_execute", 13 => "sp_prepexec", 11 => "sp_prepare", 15 => "sp_unprepare", _ => "proc#" + id };
            }
            else name = r.Ucs2(nlen);
            r.U16();
            var ps = new List<RpcParam>();
            while (r.More && r.Peek() is not (0xFF or 0xFE or 0x80))
            {
                var p = new RpcParam { Name = r.BVarChar(), Ordinal = ps.Count };
                p.Output = (r.U8() & 1) != 0;
                p.Type = r.TypeInfo();
                p.Value = SqlType.ToStore(r.Value(p.Type));
                ps.Add(p);
            }
            bool last = !r.More;
            if (!last) r.U8();
            var f = new Frame { InProc = true };
            int status = 0; bool failed = false, noCount = NoCount;
            try
            {
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    if (ps.Count == 0) throw new SqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
                    // The @params declaration (the second parameter) is never read. Each value
                    // keeps the type its RPC type info gave, and names need not be declared there.
                    // SQL Server types the parameters by that declaration and rejects a parameter
                    // it does not list.
                    foreach (var p in ps.Skip(2)) f.Vars[p.Name] = new Var { Type = p.Type, Value = p.Type.Coerce(p.Value) };
                    RunText((string)ps[0].Value, f);
                    foreach (var p in ps.Skip(2)) p.Value = f.Vars[p.Name].Value;
                }
                else
                {
                    var args = ps.Select(p => new Arg { Name = p.Name == "" ? null : p.Name, Value = p.Value, Type = p.Type, Output = p.Output, Back = v => p.Value = v }).ToList();
                    status = CallProc(ParseName(name), args, f);
                }
            }
            catch (Exception e) { Fail(e, f); failed = true; }
            finally { EndFrame(f); NoCount = noCount; }
            Out.ReturnStatus(status);
            if (!failed)
                foreach (var p in ps.Where(p => p.Output))
                    Out.ReturnValue(p.Ordinal, p.Name, p.Type, p.Type.ToClr(p.Value));
            Out.Done(0xFE, (last ? 0 : TokenWriter.DoneMore) | (failed ? TokenWriter.DoneError : 0), 0, 0);
        }
    }

    static SchemaObjectName ParseName(string name)
    {
        var parts = new List<string>(); var sb = new StringBuilder(); bool br = false;
        foreach (var ch in name)
        {
            if (ch == '[' && !br) br = true;
            else if (ch == ']' && br) br = false;
            else if (ch == '.' && !br) { parts.Add(sb.ToString()); sb.Clear(); }
            else sb.Append(ch);
        }
        parts.Add(sb.ToString());
        var so = new SchemaObjectName();
        foreach (var p in parts) so.Identifiers.Add(new Identifier { Value = p });
        return so;
    }

    // ---------------- transactions ----------------
    void Tm(TdsReader r)
    {
        r.SkipAllHeaders();
        int req = r.U16();
        try
        {
            switch (req)
            {
                // The isolation level byte and the transaction name are read and dropped here. SQL
                // Server applies the isolation level a TM_BEGIN_XACT request carries and names the
                // transaction with the given name.
                case 5: r.U8(); r.BVarChar(); BeginTran(); break;
                case 7: r.BVarChar(); if (CommitAndMaybeBegin(r, true)) { } break;
                case 8: r.BVarChar(); CommitAndMaybeBegin(r, false); break;
                case 9: Save(r.BVarChar()); break;
                case 6: Promote(); break;
                case 1: Join(r.Bytes(r.U16())); break;
                // TM_GET_DTC_ADDRESS (request 0), and any request not matched above, fails here
                // with 8509. SQL Server answers a DTC address request with the address of its
                // transaction coordinator.
                default: throw new SqlError(8509, "MSDTC is not available in the SQL Server stand-in; transactions over several connections are promoted as global transactions.");
            }
            Out.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e) { Fail(e, new Frame()); Out.Done(0xFD, TokenWriter.DoneError, 0, 0); }
    }

    bool CommitAndMaybeBegin(TdsReader r, bool commit)
    {
        bool again = r.More && (r.U8() & 1) != 0;
        if (commit) { while (TranCount > 0) Commit(); } else Rollback(null);
        if (again) { r.U8(); r.BVarChar(); BeginTran(); }
        return again;
    }

    void BeginTran()
    {
        if (++TranCount == 1)
        {
            txDesc = Interlocked.Increment(ref txCounter);
            Out.EnvChangeBytes(8, BitConverter.GetBytes(txDesc), []);
        }
    }

    void Commit()
    {
        if (TranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--TranCount > 0) return;
        if (Global != null) { EndGlobal(true); return; }
        EndSqliteTx(true);
        Engine.ReleaseAll(this, true);
        Out.EnvChangeBytes(9, [], BitConverter.GetBytes(txDesc));
    }

    void Rollback(string savepoint)
    {
        if (TranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        // Any name that is not a known savepoint, including null, falls through and rolls back the
        // whole transaction here. SQL Server rolls back everything only when no name is given or
        // the name is that of the outermost transaction; for any other unknown name it raises an
        // error.
        if (savepoint != null && savepoints.Contains(savepoint))
        {
            if (sqliteTx) Sql("ROLLBACK TO " + Catalog.Q(savepoint));
            schemaDirty = true;
            return;
        }
        if (Global != null) { EndGlobal(false); return; }
        TranCount = 0;
        EndSqliteTx(false);
        Engine.ReleaseAll(this, true);
        Out.EnvChangeBytes(10, [], BitConverter.GetBytes(txDesc));
    }

    void Save(string name)
    {
        if (TranCount == 0) throw new SqlError(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
        BeforeWrite();
        Sql("SAVEPOINT " + Catalog.Q(name)); savepoints.Add(name);
    }

    void EndSqliteTx(bool commit)
    {
        savepoints.Clear();
        if (!sqliteTx) return;
        sqliteTx = false;
        try { Sql(commit ? "COMMIT" : "ROLLBACK"); }
        finally { if (schemaDirty) { schemaDirty = false; Interlocked.Increment(ref Engine.SchemaGeneration); } }
        cache.Clear();
        if (!commit)
        {   // temp tables made inside the transaction are gone with it
            var left = Rows("SELECT name FROM temp.sqlite_master WHERE type = 'table'").Select(r => (string)r[0]).ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (var t in temps.Where(t => !left.Contains(t.Value.SqliteName)).Select(t => t.Key).ToList()) temps.Remove(t);
        }
    }

    /// <summary>Called before any change: a transaction holds SQLite's write lock from its first write to its end.</summary>
    public void BeforeWrite()
    {
        if (TranCount == 0 || sqliteTx) return;
        try { Sql("BEGIN IMMEDIATE"); }
        catch (SqliteException e) when (e.SqliteErrorCode is 5 or 6) { throw FromSqlite(e); }
        sqliteTx = true;
    }

    /// <summary>Runs several SQLite statements as one change.</summary>
    public void Atomic(Action a)
    {
        BeforeWrite();
        if (sqliteTx)
        {
            Sql("SAVEPOINT atomic");
            try { a(); Sql("RELEASE atomic"); }
            catch { Sql("ROLLBACK TO atomic"); Sql("RELEASE atomic"); throw; }
        }
        else
        {
            Sql("BEGIN IMMEDIATE");
            try { a(); Sql("COMMIT"); }
            catch { Sql("ROLLBACK"); throw; }
        }
    }

    // ================= SQLite access =================
    public void Sql(string sql, Dictionary<string, object> ps = null)
    {
        using var cmd = Conn.CreateCommand();
        cmd.CommandText = sql; cmd.CommandTimeout = 30;
        if (ps != null) foreach (var (k, v) in ps) cmd.Parameters.AddWithValue(k, v ?? DBNull.Value);
        cmd.ExecuteNonQuery();
    }

    public List<object[]> Rows(string sql, Dictionary<string, object> ps = null) => Run(sql, ps, out _);

    List<object[]> Run(string sql, Dictionary<string, object> ps, out int changes)
    {
        using var cmd = Conn.CreateCommand();
        cmd.CommandText = sql; cmd.CommandTimeout = 30;
        if (ps != null) foreach (var (k, v) in ps) cmd.Parameters.AddWithValue(k, v ?? DBNull.Value);
        var rows = new List<object[]>();
        using (var rd = cmd.ExecuteReader())
        {
            do
            {
                while (rd.Read())
                {
                    var row = new object[rd.FieldCount];
                    for (int i = 0; i < row.Length; i++) { var v = rd.GetValue(i); row[i] = v is DBNull ? null : v; }
                    rows.Add(row);
                }
            } while (rd.NextResult());
            changes = rd.RecordsAffected;
        }
        return rows;
    }

    Dictionary<string, object> Params(Translator t, Frame f)
    {
        var d = new Dictionary<string, object>();
        foreach (var (p, v) in t.Vars) d["@" + p] = f.Var(v).Value;
        foreach (var (p, v) in t.Extra) d["@" + p] = v;
        return d;
    }

    List<object[]> Run(string sql, Translator t, Frame f, out int changes)
    {
        try { return Run(sql, Params(t, f), out changes); }
        catch (SqliteException e) when (e.SqliteErrorCode == 1 && !e.Message.Contains("no such") && !e.Message.Contains("#"))
        {
            Console.Error.WriteLine($"[{Spid}] SQLite: {e.Message}\n  {sql}");
            throw;
        }
    }

    /// <summary>Evaluates one T-SQL expression.</summary>
    public object Eval(ScalarExpression e, Frame f, out SqlType type)
    {
        switch (e)
        {
            case IntegerLiteral il when long.TryParse(il.Value, out var l): type = SqlType.Int; return l;
            case StringLiteral sl: type = new SqlType(sl.IsNational ? K.NVarChar : K.VarChar, Math.Max(1, sl.Value.Length)); return sl.Value;
            case NullLiteral: type = null; return null;
            case VariableReference v: { var x = f.Var(v.Name); type = x.Type; return x.Value; }
        }
        var t = new Translator(this, f);
        var x2 = t.Expr(e);
        type = x2.T;
        var rows = Run("SELECT " + x2.S, t, f, out _);
        return rows.Count > 0 ? rows[0][0] : null;
    }

    public bool Test(BooleanExpression b, Frame f)
    {
        var t = new Translator(this, f);
        var sql = "SELECT CASE WHEN " + t.Bool(b) + " THEN 1 ELSE 0 END";
        return (long)Run(sql, t, f, out _)[0][0] == 1;
    }

    // ================= results =================
    /// <summary>Ends a statement; SqlClient adds the counts of statements other than SELECT (0xC1) to RecordsAffected.</summary>
    void Done(Frame f, long count, int curCmd = 0xC5) =>
        Out.Done(f.InProc ? 0xFF : 0xFD, TokenWriter.DoneMore | (!NoCount ? TokenWriter.DoneCount : 0), curCmd, count);

    void Send(List<Col> cols, List<object[]> rows, Frame f)
    {
        cols = cols.Select((c, i) => c.Type != null ? c : new Col(c.Name, rows.Select(r => SqlType.OfValue(r[i])).FirstOrDefault(t => t != null) ?? SqlType.Int)).ToList();
        RowCount = rows.Count;
        if (capture != null) { capture.Add((cols, rows)); return; }
        var clr = rows.Select(r => cols.Select((c, i) => c.Type.ToClr(r[i])).ToArray()).ToList();
        Out.ColMetadata(cols);
        foreach (var r in clr) Out.Row(cols, r);
        Done(f, rows.Count, 0xC1);
    }

    // ================= metadata =================
    sealed class DbMeta { public int Gen; public Dictionary<string, TableDef> Tables = new(StringComparer.OrdinalIgnoreCase); public List<ProcDef> Procs = new(); public List<(int Id, string Name)> Schemas = new(); }
    readonly Dictionary<string, DbMeta> cache = new(StringComparer.OrdinalIgnoreCase);
    bool schemaDirty;

    /// <summary>The database a name refers to: null means the frame's (or the session's) own.</summary>
    public string DbOf(string db, Frame f = null) => db ?? f?.Db ?? Db;

    /// <summary>The SQLite schema prefix of a database ("" for the session's own).</summary>
    public string Prefix(string db)
    {
        db ??= Db;
        if (db.Equals(store.MainDb, StringComparison.OrdinalIgnoreCase)) return "";
        if (db.Equals("tempdb", StringComparison.OrdinalIgnoreCase)) return "temp.";
        if (attached.TryGetValue(db, out var alias)) return Catalog.Q(alias) + ".";
        var real = Engine.FindDatabase(db) ?? throw new SqlError(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
        alias = "db_" + real.ToLowerInvariant();
        Sql($"ATTACH DATABASE {Catalog.Lit(Engine.PathOf(real))} AS {Catalog.Q(alias)}");
        if (!sqliteTx) Sql($"PRAGMA {Catalog.Q(alias)}.synchronous=NORMAL");
        attached[db] = alias;
        return Catalog.Q(alias) + ".";
    }

    DbMeta Meta(string db)
    {
        db ??= Db;
        string key = db.Equals(Db, StringComparison.OrdinalIgnoreCase) ? "" : db;
        if (cache.TryGetValue(key, out var m) && m.Gen == Engine.SchemaGeneration) return m;
        var p = Prefix(db);
        m = new DbMeta { Gen = Engine.SchemaGeneration };
        foreach (var r in Rows($"SELECT id, schema, name, type, definition FROM {p}__objects"))
        {
            if ((string)r[3] == "P") m.Procs.Add(new ProcDef { Id = (long)r[0], Schema = (string)r[1], Name = (string)r[2], Text = (string)r[4] });
            else { var t = Catalog.FromJson((string)r[4]); t.Id = (long)r[0]; m.Tables[t.SqliteName] = t; }
        }
        foreach (var r in Rows($"SELECT id, name FROM {p}__schemas ORDER BY id")) m.Schemas.Add(((int)(long)r[0], (string)r[1]));
        cache[key] = m;
        return m;
    }

    public void Invalidate() { cache.Clear(); schemaDirty = true; Interlocked.Increment(ref Engine.SchemaGeneration); }

    public TableDef Table(string db, string schema, string name) =>
        Meta(db).Tables.GetValueOrDefault(Catalog.Stored(schema, name));

    public TableDef TempTable(string name) => temps.GetValueOrDefault(name);
    public List<(int Id, string Name)> Schemas(string db) => Meta(db).Schemas;
    public ProcDef Proc(string db, string schema, string name) =>
        Meta(db).Procs.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && p.Schema.Equals(schema ?? "dbo", StringComparison.OrdinalIgnoreCase));

    /// <summary>A table named in a string, as OBJECT_ID and IDENT_CURRENT take it.</summary>
    public TableDef TableByName(string text)
    {
        if (text == null) return null;
        var so = ParseName(text);
        var ids = so.Identifiers.Select(i => i.Value).ToList();
        string name = ids[^1], schema = ids.Count > 1 && ids[^2] != "" ? ids[^2] : null, db = ids.Count > 2 && ids[^3] != "" ? ids[^3] : null;
        if (name.StartsWith('#')) return TempTable(name);
        return Table(db, schema, name);
    }

    public long? ObjectId(string text, string type)
    {
        var so = ParseName(text);
        var ids = so.Identifiers.Select(i => i.Value).ToList();
        string name = ids[^1], schema = ids.Count > 1 && ids[^2] != "" ? ids[^2] : null, db = ids.Count > 2 && ids[^3] != "" ? ids[^3] : null;
        if (name.StartsWith('#')) return temps.ContainsKey(name) ? -(Math.Abs((long)name.ToLowerInvariant().GetHashCode()) % 1000000000) - 1 : null;
        if (db != null && Engine.FindDatabase(db) == null) return null;
        type = type?.Trim().ToUpperInvariant();
        // Only tables, procedures and the constraint types listed below are looked up. Any other
        // type code, such as V or FN, gives null here, as does a name that is a view, function or
        // trigger. SQL Server's OBJECT_ID finds those objects as well.
        if (type is null or "U") { var t = Table(db, schema, name); if (t != null) return t.Id; }
        if (type is null or "P") { var p = Proc(db, schema, name); if (p != null) return p.Id; }
        if (type is null or "PK" or "UQ" or "F" or "D" or "C")
            foreach (var t in Meta(db).Tables.Values)
                for (int i = 0; i < t.Constraints.Count; i++)
                    if (t.Constraints[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase)) return t.Id * 1000 + i + 1;
        return null;
    }

    public (string, List<Col>) CatalogView(string db, string schema, string name)
    {
        db ??= Db;
        if (Engine.FindDatabase(db) is not { } real) throw new SqlError(911, $"Database '{db}' does not exist.");
        var m = Meta(real);
        return Catalog.View(schema, name, real, m.Tables.Values.ToList(), m.Procs, m.Schemas, Engine, this);
    }
}

static class ReaderExt
{
    public static int Peek(this TdsReader r) { int v = r.U8(); r.Pos--; return v; }
}
