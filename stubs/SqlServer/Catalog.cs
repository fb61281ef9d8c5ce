// Part of the SQL Server stand-in (stand-in for Microsoft SQL Server, which cannot be had here).
// Table definitions as T-SQL declared them (kept beside the data in each database), the SQLite tables made
// from them, and the catalog views (sys.*, INFORMATION_SCHEMA.*) computed from them.
using System.Text;
using System.Text.Json;

namespace SqlServerStandIn;

/// <summary>
/// Keeps each table's T-SQL definition as JSON beside its data and turns it into SQLite statements.
/// dbo tables keep their bare name, and tables in other schemas get the schema and name joined by a
/// dot as one SQLite name. Index names are prefixed with the table's because SQLite index names are
/// database-wide, not per table as in SQL Server. Identity and ON DELETE CASCADE become triggers.
/// View builds each catalog view as a constant VALUES subquery, so it holds only what these
/// definitions record.
/// </summary>
sealed class ColumnDef
{
    public string Name { get; set; }
    public string Type { get; set; }
    public bool Nullable { get; set; } = true;
    public bool Identity { get; set; }
    public long Seed { get; set; } = 1;
    public string Default { get; set; }       // SQLite expression
    public string DefaultName { get; set; }
    public SqlType T => SqlType.Parse(Type);
}

sealed class ConstraintDef
{
    public string Name { get; set; }
    public string Kind { get; set; }          // PK, UQ, FK, CK
    public List<string> Columns { get; set; } = new();
    public string RefTable { get; set; }      // SQLite name of the referenced table
    public List<string> RefColumns { get; set; } = new();
    public bool CascadeDelete { get; set; }
    public string Check { get; set; }
}

sealed class IndexDef
{
    public string Name { get; set; }
    public bool Unique { get; set; }
    public List<string> Columns { get; set; } = new();
    public string Where { get; set; }
}

sealed class TableDef
{
    public long Id { get; set; }
    public string Schema { get; set; } = "dbo";
    public string Name { get; set; }
    public List<ColumnDef> Columns { get; set; } = new();
    public List<ConstraintDef> Constraints { get; set; } = new();
    public List<IndexDef> Indexes { get; set; } = new();
    public bool Temp { get; set; }
    public bool View { get; set; }
    public bool IgnoreDupKey { get; set; }
    public string SqliteName => Temp ? Name : Catalog.Stored(Schema, Name);
    public ColumnDef Column(string n) => Columns.FirstOrDefault(c => c.Name.Equals(n, StringComparison.OrdinalIgnoreCase));
    public List<Col> Cols => Columns.Select(c => new Col(c.Name, c.T)).ToList();
    public ConstraintDef Pk => Constraints.FirstOrDefault(c => c.Kind == "PK");
    public TableDef Clone() => JsonSerializer.Deserialize<TableDef>(JsonSerializer.Serialize(this));
}

sealed class ProcDef { public long Id; public string Schema, Name, Text; }

static class Catalog
{
    public const string MetaDdl =
        "CREATE TABLE IF NOT EXISTS __objects(id INTEGER PRIMARY KEY AUTOINCREMENT, schema TEXT COLLATE NOCASE, name TEXT COLLATE NOCASE, type TEXT, definition TEXT, created TEXT);" +
        "CREATE TABLE IF NOT EXISTS __schemas(id INTEGER PRIMARY KEY, name TEXT UNIQUE COLLATE NOCASE);" +
        "INSERT OR IGNORE INTO __schemas VALUES (1,'dbo'),(2,'guest'),(3,'INFORMATION_SCHEMA'),(4,'sys');" +
        "INSERT OR IGNORE INTO sqlite_sequence(name, seq) SELECT '__objects', 1000000 WHERE NOT EXISTS (SELECT 1 FROM sqlite_sequence WHERE name='__objects');";

    public static string Q(string id) => "\"" + id.Replace("\"", "\"\"") + "\"";
    public static string Lit(string s) => s == null ? "NULL" : "'" + s.Replace("'", "''") + "'";
    public static string Stored(string schema, string name) =>
        schema == null || schema.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? name : schema + "." + name;

    static bool SolePkIdentity(TableDef t, ColumnDef c) =>
        c.Identity && t.Pk is { } pk && pk.Columns.Count == 1 && pk.Columns[0].Equals(c.Name, StringComparison.OrdinalIgnoreCase);

    /// <summary>The SQLite statements that create the table, its indexes and its identity trigger.</summary>
    public static List<string> CreateSql(TableDef t, string prefix, string asName = null)
    {
        string name = asName ?? t.SqliteName, full = prefix + Q(name);
        var sb = new StringBuilder($"CREATE TABLE {full} (");
        var parts = new List<string>();
        foreach (var c in t.Columns)
        {
            var ct = c.T;
            string s = Q(c.Name) + " " + (SolePkIdentity(t, c) ? "INTEGER PRIMARY KEY AUTOINCREMENT" : c.Type.Replace("(max)", "_max"));
            if (ct.NoCase) s += " COLLATE CI";
            if (!c.Nullable && !c.Identity) s += " NOT NULL";
            if (c.Default != null) s += " DEFAULT (" + c.Default + ")";
            parts.Add(s);
        }
        foreach (var k in t.Constraints)
        {
            if (k.Kind == "PK" && t.Columns.Any(c => SolePkIdentity(t, c))) continue;
            if (k.Kind is "PK" or "UQ")
                parts.Add($"CONSTRAINT {Q(k.Name)} {(k.Kind == "PK" ? "PRIMARY KEY" : "UNIQUE")} ({string.Join(",", k.Columns.Select(Q))})");
            else if (k.Kind == "CK") parts.Add($"CONSTRAINT {Q(k.Name)} CHECK ({k.Check})");
        }
        sb.Append(string.Join(", ", parts)).Append(')');
        var list = new List<string> { sb.ToString() };
        if (asName == null) list.AddRange(IndexAndTriggerSql(t, prefix));
        return list;
    }

    public static List<string> IndexAndTriggerSql(TableDef t, string prefix)
    {
        var list = new List<string>();
        string full = prefix + Q(t.SqliteName);
        foreach (var ix in t.Indexes)
            list.Add($"CREATE {(ix.Unique ? "UNIQUE " : "")}INDEX {prefix}{Q(t.SqliteName + "." + ix.Name)} ON {Q(t.SqliteName)} ({string.Join(",", ix.Columns.Select(Q))})" + (ix.Where != null ? " WHERE " + ix.Where : ""));
        // An identity column that is not the sole primary key takes the row's SQLite rowid when
        // inserted as NULL, not a value counted from a seed and increment as in SQL Server.
        foreach (var c in t.Columns.Where(c => c.Identity && !SolePkIdentity(t, c)))
            list.Add($"CREATE TRIGGER {prefix}{Q(t.SqliteName + ".identity")} AFTER INSERT ON {Q(t.SqliteName)} FOR EACH ROW WHEN NEW.{Q(c.Name)} IS NULL BEGIN " +
                     $"UPDATE {Q(t.SqliteName)} SET {Q(c.Name)} = NEW.rowid WHERE rowid = NEW.rowid; END");
        return list;
    }

    /// <summary>Triggers that carry out ON DELETE CASCADE of the foreign keys that point at a table.</summary>
    public static List<string> CascadeSql(IEnumerable<TableDef> all, string prefix)
    {
        var list = new List<string>();
        foreach (var child in all)
            foreach (var fk in child.Constraints.Where(k => k.Kind == "FK" && k.CascadeDelete))
            {
                var cond = string.Join(" AND ", fk.Columns.Select((c, i) => $"{Q(c)} = OLD.{Q(fk.RefColumns[i])}"));
                list.Add($"CREATE TRIGGER IF NOT EXISTS {prefix}{Q("cascade." + child.SqliteName + "." + fk.Name)} AFTER DELETE ON {Q(fk.RefTable)} " +
                         $"FOR EACH ROW BEGIN DELETE FROM {Q(child.SqliteName)} WHERE {cond}; END");
            }
        return list;
    }

    public static string Json(TableDef t) => JsonSerializer.Serialize(t);
    public static TableDef FromJson(string s) => JsonSerializer.Deserialize<TableDef>(s);

    // ---------------- catalog views ----------------
    public static readonly string[] TypeNames = ["int", "bigint", "smallint", "tinyint", "bit", "decimal", "money", "smallmoney", "float", "real",
        "varchar", "nvarchar", "char", "nchar", "datetime", "smalldatetime", "datetime2", "date", "time", "datetimeoffset", "uniqueidentifier", "varbinary", "binary"];
    public static readonly int[] TypeIds = [56, 127, 52, 48, 104, 106, 60, 122, 62, 59, 167, 231, 175, 239, 61, 58, 42, 40, 41, 43, 36, 165, 173];

    static int MaxLength(SqlType t) => t.Kind switch
    {
        K.Int => 4, K.BigInt => 8, K.SmallInt => 2, K.TinyInt or K.Bit => 1, K.Decimal => 9, K.Money or K.Float or K.DateTime => 8,
        K.SmallMoney or K.Real or K.SmallDateTime => 4, K.Date => 3, K.Time => 5, K.DateTime2 => 8, K.DateTimeOffset => 10, K.Guid => 16,
        _ => t.Len < 0 ? -1 : t.IsUnicode ? t.Len * 2 : t.Len
    };

    /// <summary>A catalog view as a SQLite subquery over VALUES, with its columns typed.</summary>
    public static (string Sql, List<Col> Cols) View(string schema, string name, string db, List<TableDef> tables, List<ProcDef> procs,
        List<(int Id, string Name)> schemas, Engine engine, Session current)
    {
        var I = SqlType.Int; var N = SqlType.SysName; var B = SqlType.Bit; var C = new SqlType(K.Char, 2); var D = SqlType.DateTime;
        var T = new SqlType(K.TinyInt); var S = new SqlType(K.SmallInt); var V = new SqlType(K.NVarChar, 60);
        var rows = new List<object[]>(); List<Col> cols;
        int schemaId(string s) => schemas.FirstOrDefault(x => x.Name.Equals(s, StringComparison.OrdinalIgnoreCase)).Id;
        // create_date and modify_date of every object are this one fixed time, not when the object
        // was made or last changed, as SQL Server reports them.
        const string now = "2024-01-01 00:00:00.0000000";
        string key = (schema + "." + name).ToLowerInvariant();
        switch (key)
        {
            case "sys.schemas":
                cols = [new("name", N), new("schema_id", I), new("principal_id", I)];
                rows.AddRange(schemas.Select(s => new object[] { s.Name, (long)s.Id, 1L }));
                break;
            case "sys.views":
                cols = [new("name", N), new("object_id", I), new("schema_id", I), new("type", C), new("is_ms_shipped", B)];
                rows.AddRange(tables.Where(t => t.View).Select(t => new object[] { t.Name, t.Id, (long)schemaId(t.Schema), "V", 0L }));
                break;
            case "sys.tables": case "sys.objects": case "sys.procedures": case "sys.all_objects":
                cols = [new("name", N), new("object_id", I), new("principal_id", I), new("schema_id", I), new("parent_object_id", I), new("type", C),
                    new("type_desc", V), new("create_date", D), new("modify_date", D), new("is_ms_shipped", B), new("is_published", B), new("is_schema_published", B),
                    new("temporal_type", T), new("is_memory_optimized", B)];
                if (key != "sys.procedures")
                    rows.AddRange(tables.Where(t => key != "sys.tables" || !t.View).Select(t => new object[] { t.Name, t.Id, null, (long)schemaId(t.Schema), 0L, t.View ? "V" : "U", t.View ? "VIEW" : "USER_TABLE", now, now, 0L, 0L, 0L, 0L, 0L }));
                if (key != "sys.tables")
                    rows.AddRange(procs.Select(p => new object[] { p.Name, p.Id, null, (long)schemaId(p.Schema), 0L, "P", "SQL_STORED_PROCEDURE", now, now, 0L, 0L, 0L, 0L, 0L }));
                // Default constraints and indexes get no rows, though SQL Server lists default
                // constraints in sys.objects. sys.all_objects gets no system objects either. A
                // constraint's object_id is made from its table's id and position, e.g. the second
                // constraint of table 1000001 gets 1000001002.
                if (key is "sys.objects" or "sys.all_objects")
                    foreach (var t in tables)
                        foreach (var (k, i) in t.Constraints.Select((k, i) => (k, i)))
                            rows.Add([k.Name, t.Id * 1000 + i + 1, null, (long)schemaId(t.Schema), t.Id, k.Kind == "FK" ? "F" : k.Kind == "CK" ? "C" : k.Kind,
                                k.Kind switch { "PK" => "PRIMARY_KEY_CONSTRAINT", "UQ" => "UNIQUE_CONSTRAINT", "FK" => "FOREIGN_KEY_CONSTRAINT", _ => "CHECK_CONSTRAINT" },
                                now, now, 0L, 0L, 0L, 0L, 0L]);
                break;
            case "sys.columns": case "sys.all_columns":
                cols = [new("object_id", I), new("name", N), new("column_id", I), new("system_type_id", T), new("user_type_id", I), new("max_length", S),
                    new("precision", T), new("scale", T), new("collation_name", N), new("is_nullable", B), new("is_identity", B), new("is_computed", B),
                    new("default_object_id", I)];
                foreach (var t in tables)
                    foreach (var (c, i) in t.Columns.Select((c, i) => (c, i)))
                    {
                        var ct = c.T; long tid = TypeIds[(int)ct.Kind];
                        // is_computed and default_object_id are always 0, even for a column with a
                        // default, where SQL Server gives the default constraint's object id.
                        // Every string column reports the one fixed collation.
                        rows.Add([t.Id, c.Name, (long)(i + 1), tid, tid, (long)MaxLength(ct), (long)ct.Prec, (long)ct.Scale,
                            ct.IsString ? "SQL_Latin1_General_CP1_CI_AS" : null, c.Nullable ? 1L : 0L, c.Identity ? 1L : 0L, 0L, 0L]);
                    }
                break;
            case "sys.indexes":
                cols = [new("object_id", I), new("name", N), new("index_id", I), new("type", T), new("type_desc", V), new("is_unique", B),
                    new("is_primary_key", B), new("is_unique_constraint", B), new("has_filter", B), new("filter_definition", SqlType.NVarMax),
                    new("is_disabled", B), new("is_hypothetical", B), new("ignore_dup_key", B)];
                foreach (var t in tables)
                {
                    int next = 2;
                    var pk = t.Pk;
                    // A primary key is always reported as clustered index 1, though in SQL Server
                    // a primary key can be nonclustered.
                    rows.Add(pk != null ? [t.Id, pk.Name, 1L, 1L, "CLUSTERED", 1L, 1L, 0L, 0L, null, 0L, 0L, 0L] : [t.Id, null, 0L, 0L, "HEAP", 0L, 0L, 0L, 0L, null, 0L, 0L, 0L]);
                    foreach (var u in t.Constraints.Where(k => k.Kind == "UQ"))
                        rows.Add([t.Id, u.Name, (long)next++, 2L, "NONCLUSTERED", 1L, 0L, 1L, 0L, null, 0L, 0L, 0L]);
                    foreach (var ix in t.Indexes)
                        rows.Add([t.Id, ix.Name, (long)next++, 2L, "NONCLUSTERED", ix.Unique ? 1L : 0L, 0L, 0L, ix.Where != null ? 1L : 0L, ix.Where, 0L, 0L, 0L]);
                }
                break;
            case "sys.key_constraints": case "sys.foreign_keys": case "sys.check_constraints": case "sys.default_constraints":
                cols = [new("name", N), new("object_id", I), new("schema_id", I), new("parent_object_id", I), new("type", C), new("type_desc", V),
                    new("unique_index_id", I), new("referenced_object_id", I), new("parent_column_id", I), new("definition", SqlType.NVarMax)];
                foreach (var t in tables)
                {
                    if (key == "sys.default_constraints")
                    {
                        foreach (var (c, i) in t.Columns.Select((c, i) => (c, i)).Where(x => x.c.Default != null))
                            rows.Add([c.DefaultName ?? $"DF_{t.Name}_{c.Name}", t.Id * 1000 + 500 + i, (long)schemaId(t.Schema), t.Id, "D", "DEFAULT_CONSTRAINT", null, null, (long)(i + 1), "(" + c.Default + ")"]);
                        continue;
                    }
                    string want = key switch { "sys.key_constraints" => "PK|UQ", "sys.foreign_keys" => "FK", _ => "CK" };
                    foreach (var (k, i) in t.Constraints.Select((k, i) => (k, i)).Where(x => want.Split('|').Contains(x.k.Kind)))
                    {
                        var refT = tables.FirstOrDefault(x => x.SqliteName.Equals(k.RefTable ?? "", StringComparison.OrdinalIgnoreCase));
                        rows.Add([k.Name, t.Id * 1000 + i + 1, (long)schemaId(t.Schema), t.Id, k.Kind == "FK" ? "F" : k.Kind == "CK" ? "C" : k.Kind,
                            k.Kind switch { "PK" => "PRIMARY_KEY_CONSTRAINT", "UQ" => "UNIQUE_CONSTRAINT", "FK" => "FOREIGN_KEY_CONSTRAINT", _ => "CHECK_CONSTRAINT" },
                            k.Kind == "PK" ? 1L : 2L, refT?.Id, 0L, k.Check]);
                    }
                }
                break;
            case "sys.databases":
                cols = [new("name", N), new("database_id", I), new("create_date", D), new("compatibility_level", T), new("collation_name", N),
                    new("state", T), new("state_desc", V), new("is_read_committed_snapshot_on", B), new("snapshot_isolation_state", T), new("user_access", T), new("is_read_only", B)];
                foreach (var d in engine.Databases())
                    rows.Add([d, (long)engine.DatabaseId(d), now, 160L, "SQL_Latin1_General_CP1_CI_AS", 0L, "ONLINE", 1L, 0L, 0L, 0L]);
                break;
            case "sys.sysprocesses": case "sys.dm_exec_sessions":
                cols = [new("spid", S), new("session_id", S), new("dbid", S), new("database_id", S), new("status", new SqlType(K.NChar, 30)), new("loginame", new SqlType(K.NChar, 128)), new("login_name", N), new("program_name", new SqlType(K.NChar, 128)), new("open_tran", S)];
                foreach (var s in engine.Sessions.Keys)
                    rows.Add([(long)s.Spid, (long)s.Spid, (long)engine.DatabaseId(s.Db), (long)engine.DatabaseId(s.Db), s == current ? "runnable" : "sleeping", "sa", "sa", "", (long)s.TranCount]);
                break;
            case "sys.database_files":
                {
                    cols = [new("file_id", I), new("name", N), new("type", T), new("type_desc", V), new("size", I), new("physical_name", new SqlType(K.NVarChar, 260))];
                    string path = engine.PathOf(db);
                    long Pages(string p) => File.Exists(p) ? new FileInfo(p).Length / 8192 : 0;
                    // The sizes are the SQLite file and its WAL file in 8 KB pages, so the log row
                    // stands for the WAL, not a transaction log.
                    rows.Add([1L, db, 0L, "ROWS", Pages(path), path]);
                    rows.Add([2L, db + "_log", 1L, "LOG", Pages(path + "-wal"), path + "-wal"]);
                    break;
                }
            case "sys.dm_os_performance_counters":
                cols = [new("object_name", new SqlType(K.NChar, 128)), new("counter_name", new SqlType(K.NChar, 128)), new("instance_name", new SqlType(K.NChar, 128)), new("cntr_value", SqlType.BigInt), new("cntr_type", I)];
                // This view is always empty here, whereas SQL Server fills it with counters.
                break;
            case "sys.sql_modules":
                cols = [new("object_id", I), new("definition", SqlType.NVarMax)];
                rows.AddRange(procs.Select(p => new object[] { p.Id, p.Text }));
                break;
            case "sys.extended_properties":
                cols = [new("class", T), new("major_id", I), new("minor_id", I), new("name", N), new("value", SqlType.NVarMax)];
                break;
            case "sys.types":
                cols = [new("name", N), new("system_type_id", T), new("user_type_id", I), new("is_user_defined", B), new("schema_id", I)];
                // Only these types are listed, fewer than SQL Server's, which also has xml, text
                // and others.
                for (int i = 0; i < TypeNames.Length; i++) rows.Add([TypeNames[i], (long)TypeIds[i], (long)TypeIds[i], 0L, 4L]);
                break;
            case "information_schema.tables":
                cols = [new("TABLE_CATALOG", N), new("TABLE_SCHEMA", N), new("TABLE_NAME", N), new("TABLE_TYPE", new SqlType(K.VarChar, 10))];
                rows.AddRange(tables.Select(t => new object[] { db, t.Schema, t.Name, t.View ? "VIEW" : "BASE TABLE" }));
                break;
            case "information_schema.columns":
                cols = [new("TABLE_CATALOG", N), new("TABLE_SCHEMA", N), new("TABLE_NAME", N), new("COLUMN_NAME", N), new("ORDINAL_POSITION", I),
                    new("COLUMN_DEFAULT", new SqlType(K.NVarChar, 4000)), new("IS_NULLABLE", new SqlType(K.VarChar, 3)), new("DATA_TYPE", N),
                    new("CHARACTER_MAXIMUM_LENGTH", I), new("NUMERIC_PRECISION", T), new("NUMERIC_SCALE", I), new("DATETIME_PRECISION", S)];
                foreach (var t in tables)
                    foreach (var (c, i) in t.Columns.Select((c, i) => (c, i)))
                    {
                        var ct = c.T;
                        // DATETIME_PRECISION is always NULL, which SQL Server fills for date and
                        // time columns.
                        rows.Add([db, t.Schema, t.Name, c.Name, (long)(i + 1), c.Default == null ? null : "(" + c.Default + ")", c.Nullable ? "YES" : "NO",
                            TypeNames[(int)ct.Kind], ct.IsString || ct.IsBinary ? (long)ct.Len : null, ct.IsNumeric ? (long)ct.Prec : null, ct.IsNumeric ? (long)ct.Scale : null, null]);
                    }
                break;
            case "information_schema.routines":
                cols = [new("ROUTINE_CATALOG", N), new("ROUTINE_SCHEMA", N), new("ROUTINE_NAME", N), new("ROUTINE_TYPE", new SqlType(K.NVarChar, 20)), new("ROUTINE_DEFINITION", SqlType.NVarMax)];
                rows.AddRange(procs.Select(p => new object[] { db, p.Schema, p.Name, "PROCEDURE", p.Text }));
                break;
            default:
                throw new SqlError(208, $"Invalid object name '{schema}.{name}'. The SQL Server stand-in has no such catalog view.");
        }
        var sb = new StringBuilder("(SELECT ");
        if (rows.Count == 0)
        {
            sb.Append(string.Join(", ", cols.Select(c => "NULL AS " + Q(c.Name)))).Append(" WHERE 0");
            return (sb.Append(')').ToString(), cols);
        }
        // A multi-row VALUES is not bound by SQLite's limit on compound SELECT terms.
        sb.Append(string.Join(", ", cols.Select((c, i) => $"column{i + 1} AS " + Q(c.Name)))).Append(" FROM (VALUES ");
        sb.Append(string.Join(", ", rows.Select(r => "(" + string.Join(", ", r.Select(v => v switch { null => "NULL", string s => Lit(s), _ => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) })) + ")")));
        return (sb.Append("))").ToString(), cols);
    }
}
