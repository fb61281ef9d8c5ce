// Part of the SQL Server stand-in (stand-in for Microsoft SQL Server, which cannot be had here).
// The built-in functions callers use, as SQLite expressions (some run in Functions.cs).
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

sealed partial class Translator
{
    string mergeAction;
    public string MergeAction { set => mergeAction = value; }

    static readonly Dictionary<string, string> Parts = new(StringComparer.OrdinalIgnoreCase)
    {
        ["yy"] = "year", ["yyyy"] = "year", ["year"] = "year", ["qq"] = "quarter", ["q"] = "quarter", ["quarter"] = "quarter",
        ["mm"] = "month", ["m"] = "month", ["month"] = "month", ["dy"] = "dayofyear", ["y"] = "dayofyear", ["dayofyear"] = "dayofyear",
        ["dd"] = "day", ["d"] = "day", ["day"] = "day", ["wk"] = "week", ["ww"] = "week", ["week"] = "week", ["dw"] = "weekday",
        ["w"] = "weekday", ["weekday"] = "weekday", ["hh"] = "hour", ["hour"] = "hour", ["mi"] = "minute", ["n"] = "minute",
        ["minute"] = "minute", ["ss"] = "second", ["s"] = "second", ["second"] = "second", ["ms"] = "millisecond",
        ["millisecond"] = "millisecond", ["mcs"] = "microsecond", ["microsecond"] = "microsecond", ["ns"] = "nanosecond", ["nanosecond"] = "nanosecond"
    };

    string Part(ScalarExpression e)
    {
        string p = e switch { StringLiteral sl => sl.Value, _ => Text(e).Trim().Trim('[', ']') };
        return Parts.TryGetValue(p, out var n) ? "'" + n + "'" : throw Lacks("the date part " + p);
    }

    /// <summary>The value of an argument known before the statement runs (literal or variable), else null.</summary>
    object Const(ScalarExpression e, out bool known)
    {
        known = true;
        switch (e)
        {
            case StringLiteral sl: return sl.Value;
            case IntegerLiteral il: return long.Parse(il.Value);
            case NullLiteral: return null;
            case VariableReference v: return f.Var(v.Name).Value;
            case ParenthesisExpression p: return Const(p.Expression, out known);
            case CastCall c: return Const(c.Parameter, out known);
        }
        var refs = new ColumnFinder(); e.Accept(refs);
        if (refs.Found) { known = false; return null; }
        return s.Eval(e, f, out _);
    }

    sealed class ColumnFinder : TSqlFragmentVisitor
    {
        public bool Found;
        public override void Visit(ColumnReferenceExpression node) => Found = true;
        public override void Visit(ScalarSubquery node) => Found = true;
    }

    E Function(string name, IList<ScalarExpression> ps, OverClause over, FunctionCall fc, bool distinct)
    {
        E A(int i) => Expr(ps[i]);
        string Args() => string.Join(", ", ps.Select(p => Expr(p).S));
        E Win(E x)
        {
            if (over == null) return x;
            // ROWS and RANGE window frames, which SQL Server supports, are refused here.
            if (over.WindowFrameClause != null) throw Lacks("window frames");
            var parts = new List<string>();
            if (over.Partitions.Count > 0) parts.Add("PARTITION BY " + string.Join(", ", over.Partitions.Select(p => Expr(p).S)));
            if (over.OrderByClause != null)
                parts.Add("ORDER BY " + string.Join(", ", over.OrderByClause.OrderByElements.Select(o => Expr(o.Expression).S + (o.SortOrder == SortOrder.Descending ? " DESC" : ""))));
            return new(x.S + " OVER (" + string.Join(" ", parts) + ")", x.T);
        }
        string D = distinct ? "DISTINCT " : "";
        switch (name)
        {
            // aggregates and window functions
            case "COUNT": case "COUNT_BIG":
                return Win(new("count(" + (ps[0] is ColumnReferenceExpression { ColumnType: ColumnType.Wildcard } ? "*" : D + A(0).S) + ")", name == "COUNT" ? SqlType.Int : SqlType.BigInt));
            case "SUM":
                {
                    var x = A(0);
                    var t = x.T == null ? SqlType.Int : x.T.Kind is K.TinyInt or K.SmallInt or K.Bit ? SqlType.Int : x.T.Kind == K.Decimal ? new SqlType(K.Decimal, 0, 38, x.T.Scale) : x.T;
                    return Win(new("sum(" + D + x.S + ")", t));
                }
            case "AVG":
                {
                    var x = A(0);
                    return Win(x.T?.IsInteger == true ? new("CAST(avg(" + D + x.S + ") AS INTEGER)", x.T.Kind is K.BigInt ? x.T : SqlType.Int)
                        : new("avg(" + D + x.S + ")", x.T?.Kind == K.Decimal ? new SqlType(K.Decimal, 0, 38, Math.Max(x.T.Scale, (byte)6)) : x.T ?? SqlType.Float));
                }
            case "MIN": case "MAX": { var x = A(0); return Win(new(name.ToLowerInvariant() + "(" + D + x.S + ")", x.T)); }
            case "ROW_NUMBER": case "RANK": case "DENSE_RANK": return Win(new(name.ToLowerInvariant() + "()", SqlType.BigInt));
            case "NTILE": return Win(new("ntile(" + A(0).S + ")", SqlType.BigInt));
            case "LAG": case "LEAD": case "FIRST_VALUE": case "LAST_VALUE": return Win(new(name.ToLowerInvariant() + "(" + Args() + ")", A(0).T));
            case "STRING_AGG":
                {
                    string order = fc?.WithinGroupClause?.OrderByClause is { } ob
                        ? " ORDER BY " + string.Join(", ", ob.OrderByElements.Select(o => Expr(o.Expression).S + (o.SortOrder == SortOrder.Descending ? " DESC" : ""))) : "";
                    var x = A(0);
                    return new("group_concat(" + x.S + ", " + A(1).S + order + ")", x.T?.IsUnicode == false ? new SqlType(K.VarChar, -1) : SqlType.NVarMax);
                }
            // null handling and logic
            case "ISNULL": { var a = A(0); var b = A(1); return new("ifnull(" + a.S + ", " + b.S + ")", a.T ?? b.T); }
            case "CHOOSE": return new("(CASE " + A(0).S + string.Concat(ps.Skip(1).Select((p, i) => " WHEN " + (i + 1) + " THEN " + Expr(p).S)) + " END)", A(1).T);
            // strings
            case "LEN": return new("length(rtrim(" + A(0).S + "))", A(0).T?.Len < 0 ? SqlType.BigInt : SqlType.Int);
            case "DATALENGTH": { var x = A(0); return new(x.T?.IsUnicode == true ? $"(length({x.S}) * 2)" : $"length(CAST({x.S} AS BLOB))", SqlType.Int); }
            case "CHARINDEX": return new($"charindex({A(0).S}, {A(1).S}, {(ps.Count > 2 ? A(2).S : "1")})", SqlType.Int);
            case "PATINDEX": return new($"patindex({A(0).S}, {A(1).S})", SqlType.Int);
            case "SUBSTRING": { var x = A(0); return new($"tssubstring({x.S}, {A(1).S}, {A(2).S})", x.T); }
            // A negative length gives an empty string here, whereas SQL Server raises an
            // invalid-length error.
            case "LEFT": { var x = A(0); return new($"substr({x.S}, 1, max({A(1).S}, 0))", x.T); }
            // A negative length gives an empty string here, whereas SQL Server raises an
            // invalid-length error.
            case "RIGHT": { var x = A(0); return new($"(CASE WHEN {A(1).S} <= 0 THEN '' ELSE substr({x.S}, -({A(1).S})) END)", x.T); }
            case "REPLACE": { var x = A(0); return new($"replace({x.S}, {A(1).S}, {A(2).S})", x.T?.IsString == true ? x.T with { Len = -1 } : SqlType.NVarMax); }
            case "LTRIM": case "RTRIM": case "TRIM": case "UPPER": case "LOWER":
                { var x = A(0); return new((name == "UPPER" || name == "LOWER" ? name.ToLowerInvariant() : name.ToLowerInvariant()) + "(" + x.S + ")", x.T); }
            case "REVERSE": case "REPLICATE": case "SPACE": case "STUFF": case "QUOTENAME": case "FORMAT": case "STR":
                return new(name.ToLowerInvariant() + "(" + Args() + (name is "QUOTENAME" && ps.Count == 1 ? ", '['" : "") + (name is "FORMAT" && ps.Count == 2 ? ", NULL" : "")
                    + (name is "STR" ? string.Concat(Enumerable.Repeat(", NULL", 3 - ps.Count)) : "") + ")", name == "QUOTENAME" ? new SqlType(K.NVarChar, 258) : SqlType.NVar4000);
            case "CONCAT": return new("concat(" + Args() + ")", ps.Select(p => Expr(p).T).Any(t => t?.IsUnicode == true) ? SqlType.NVarMax : new SqlType(K.VarChar, -1));
            case "CONCAT_WS": return new("concat_ws(" + Args() + ")", SqlType.NVarMax);
            // SQLite's char() takes any Unicode code point, so CHAR above 255 gives a character
            // here, where SQL Server gives NULL.
            case "CHAR": case "NCHAR": return new("char(" + A(0).S + ")", new SqlType(name == "CHAR" ? K.Char : K.NChar, 1));
            case "ASCII": case "UNICODE": return new("unicode(" + A(0).S + ")", SqlType.Int);
            case "COMPRESS": { var x = A(0); return new($"tscompress({x.S}, {(x.T?.IsUnicode == false ? 0 : 1)})", SqlType.VarBinMax); }
            case "DECOMPRESS": return new($"tsdecompress({A(0).S})", SqlType.VarBinMax);
            // The strict prefix is dropped, so a missing path gives NULL here, where SQL Server's
            // strict mode raises an error.
            case "JSON_VALUE": return new($"json_extract({A(0).S}, replace(replace({A(1).S}, 'lax ', ''), 'strict ', ''))", SqlType.NVar4000);
            case "ISJSON": return new($"json_valid({A(0).S})", SqlType.Int);
            // numbers
            case "ABS": case "SIGN": { var x = A(0); return new(name.ToLowerInvariant() + "(" + x.S + ")", x.T); }
            case "CEILING": case "FLOOR":
                { var x = A(0); var f2 = name == "CEILING" ? "ceil" : "floor"; return new(x.T?.IsInteger == true ? x.S : x.T?.Kind == K.Decimal ? $"{f2}({x.S})" : $"{f2}({x.S})", x.T?.Kind == K.Decimal ? x.T with { Scale = 0 } : x.T); }
            case "ROUND":
                {
                    var x = A(0);
                    // Any third argument truncates here, even 0, while SQL Server truncates only
                    // when that argument is nonzero.
                    if (ps.Count > 2) return new($"tstrunc({x.S}, {A(1).S})", x.T);
                    return new($"tsround({x.S}, {A(1).S})", x.T);
                }
            case "POWER": return new($"pow({A(0).S}, {A(1).S})", A(0).T?.IsInteger == true ? A(0).T : SqlType.Float);
            case "SQRT": case "EXP": case "LOG": case "LOG10": case "SIN": case "COS": case "TAN": case "ATAN":
                return new(name.ToLowerInvariant() + "(" + Args() + ")", SqlType.Float);
            case "PI": return new("pi()", SqlType.Float);
            // A seed argument is ignored, so RAND(seed) does not repeat its sequence as it does in
            // SQL Server.
            case "RAND": return new("(abs(random()) / 9223372036854775807.0)", SqlType.Float);
            case "ISNUMERIC": return new($"isnumeric({A(0).S})", SqlType.Int);
            // dates
            case "GETDATE": case "CURRENT_TIMESTAMP": return Now(false, SqlType.DateTime);
            case "GETUTCDATE": return Now(true, SqlType.DateTime);
            case "SYSDATETIME": return Now(false, SqlType.DateTime2);
            case "SYSUTCDATETIME": return Now(true, SqlType.DateTime2);
            // The time is always UTC with a +00:00 offset, while SQL Server gives local time with
            // the server's offset.
            case "SYSDATETIMEOFFSET": return new(Now(true, null).S + " || ' +00:00'", new SqlType(K.DateTimeOffset, 0, 0, 7));
            case "DATEADD": { var d = A(2); return new($"dateadd({Part(ps[0])}, {A(1).S}, {d.S})", d.T?.IsString != false ? SqlType.DateTime : d.T); }
            case "DATEDIFF": return new($"datediff({Part(ps[0])}, {A(1).S}, {A(2).S})", SqlType.Int);
            case "DATEDIFF_BIG": return new($"datediff({Part(ps[0])}, {A(1).S}, {A(2).S})", SqlType.BigInt);
            case "DATEPART": return new($"datepart({Part(ps[0])}, {A(1).S})", SqlType.Int);
            case "DATENAME": return new($"datename({Part(ps[0])}, {A(1).S})", SqlType.NVar4000 with { Len = 30 });
            case "YEAR": case "MONTH": case "DAY": return new($"datepart('{name.ToLowerInvariant()}', {A(0).S})", SqlType.Int);
            case "EOMONTH": return new($"eomonth({A(0).S}, {(ps.Count > 1 ? A(1).S : "0")})", new SqlType(K.Date));
            // Parts are formatted without checks, so a month of 13 yields a string, where SQL
            // Server raises an error.
            case "DATEFROMPARTS": return new($"printf('%04d-%02d-%02d', {A(0).S}, {A(1).S}, {A(2).S})", new SqlType(K.Date));
            case "ISDATE": return new($"isdate({A(0).S})", SqlType.Int);
            // identity, errors, transactions, ids
            case "NEWID": case "NEWSEQUENTIALID": return new("newid()", SqlType.Guid);
            case "SCOPE_IDENTITY": return new(s.LastIdentity?.ToString() ?? "NULL", SqlType.Numeric38);
            case "IDENT_CURRENT":
                {
                    var n = (string)Const(ps[0], out _);
                    var t = s.TableByName(n) ?? throw new SqlError(208, $"Invalid object name '{n}'.");
                    return new($"(SELECT max({Q(t.Columns.First(c => c.Identity).Name)}) FROM {Q(t.SqliteName)})", SqlType.Numeric38);
                }
            // Only 1 or 0 comes back here, never the -1 that SQL Server gives for an uncommittable
            // transaction.
            case "XACT_STATE": return new(s.TranCount > 0 ? "1" : "0", new SqlType(K.SmallInt));
            case "ERROR_MESSAGE": return new(Catalog.Lit(f.Error?.Message), SqlType.NVar4000);
            case "ERROR_NUMBER": return new(f.Error?.Number.ToString() ?? "NULL", SqlType.Int);
            case "ERROR_SEVERITY": return new(f.Error?.Class.ToString() ?? "NULL", SqlType.Int);
            case "ERROR_STATE": return new(f.Error?.State.ToString() ?? "NULL", SqlType.Int);
            case "ERROR_LINE": return new(f.Error?.Line.ToString() ?? "NULL", SqlType.Int);
            case "ERROR_PROCEDURE": return new(f.Error == null ? "NULL" : Catalog.Lit(f.Error.Proc), SqlType.SysName);
            case "DB_NAME":
                {
                    if (ps.Count == 0) return new(Catalog.Lit(f.Db ?? s.Db), SqlType.SysName);
                    var id = Const(ps[0], out var k); if (!k) throw Lacks("DB_NAME of a column");
                    return new(Catalog.Lit(s.Engine.Databases().FirstOrDefault(d => s.Engine.DatabaseId(d) == Convert.ToInt32(id))), SqlType.SysName);
                }
            case "DB_ID":
                {
                    var n = ps.Count == 0 ? f.Db ?? s.Db : (string)Const(ps[0], out _);
                    int id = n == null ? -1 : s.Engine.DatabaseId(n);
                    return new(id < 0 ? "NULL" : id.ToString(), new SqlType(K.SmallInt));
                }
            case "OBJECT_ID":
                {
                    var n = Const(ps[0], out var k) as string; if (!k) throw Lacks("OBJECT_ID of a column");
                    var id = n == null ? null : s.ObjectId(n, ps.Count > 1 ? Const(ps[1], out _) as string : null);
                    return new(id?.ToString() ?? "NULL", SqlType.Int);
                }
            case "SCHEMA_ID":
                {
                    var n = ps.Count == 0 ? "dbo" : Const(ps[0], out _) as string;
                    var id = s.Schemas(null).FirstOrDefault(x => x.Name.Equals(n ?? "", StringComparison.OrdinalIgnoreCase)).Id;
                    return new(id == 0 ? "NULL" : id.ToString(), SqlType.Int);
                }
            case "SCHEMA_NAME":
                {
                    if (ps.Count == 0) return new("'dbo'", SqlType.SysName);
                    var (v, _) = s.CatalogView(null, "sys", "schemas");
                    return new($"(SELECT name FROM {v} WHERE schema_id = {A(0).S})", SqlType.SysName);
                }
            case "OBJECTPROPERTY":
                {
                    // The properties callers ask: IsUserTable, IsView, IsProcedure; NULL for an unknown object.
                    var p = ((string)Const(ps[1], out _) ?? "").ToLowerInvariant();
                    var type = p switch { "isusertable" or "istable" => "U", "isview" => "V", "isprocedure" => "P",
                        _ => throw Lacks($"OBJECTPROPERTY {p}") };
                    var (v, _) = s.CatalogView(null, "sys", "objects");
                    return new($"(SELECT CASE WHEN type = '{type}' THEN 1 ELSE 0 END FROM {v} WHERE object_id = {A(0).S})", SqlType.Int);
                }
            case "OBJECT_NAME": case "OBJECT_SCHEMA_NAME":
                {
                    var (v, _) = s.CatalogView(ps.Count > 1 ? (string)Const(ps[1], out _) : null, "sys", "objects");
                    var (sv, _) = s.CatalogView(null, "sys", "schemas");
                    return new(name == "OBJECT_NAME" ? $"(SELECT name FROM {v} WHERE object_id = {A(0).S})"
                        : $"(SELECT sc.name FROM {v} o JOIN {sv} sc ON sc.schema_id = o.schema_id WHERE o.object_id = {A(0).S})", SqlType.SysName);
                }
            // The values are fixed, unlike SQL Server, which reports the real server.
            case "SERVERPROPERTY":
                {
                    var p = ((string)Const(ps[0], out _) ?? "").ToLowerInvariant();
                    return p switch
                    {
                        "engineedition" => new("3", SqlType.Int),
                        "edition" => new("'Developer Edition (64-bit)'", SqlType.NVar4000),
                        "productversion" => new("'16.0.4100.1'", SqlType.NVar4000),
                        "productmajorversion" => new("'16'", SqlType.NVar4000),
                        "servername" or "machinename" => new("'SQLSTANDIN'", SqlType.NVar4000),
                        "collation" => new("'SQL_Latin1_General_CP1_CI_AS'", SqlType.NVar4000),
                        "isfulltextinstalled" or "isintegratedsecurityonly" or "ishadrenabled" or "isclustered" => new("0", SqlType.Int),
                        _ => new("NULL", SqlType.Int)
                    };
                }
            case "DATABASEPROPERTYEX":
                {
                    var p = ((string)Const(ps[1], out _) ?? "").ToLowerInvariant();
                    // The database name argument is ignored, and the same collation and status
                    // come back for any database.
                    return p switch { "collation" => new("'SQL_Latin1_General_CP1_CI_AS'", SqlType.NVar4000), "status" => new("'ONLINE'", SqlType.NVar4000), _ => new("NULL", SqlType.Int) };
                }
            // The names are fixed as 'sa' and 'dbo', not the caller's login and user as in SQL
            // Server.
            case "SUSER_SNAME": case "SUSER_NAME": case "USER_NAME": case "CURRENT_USER": case "SYSTEM_USER": case "ORIGINAL_LOGIN":
                return new(name.StartsWith("SUSER") || name == "SYSTEM_USER" || name == "ORIGINAL_LOGIN" ? "'sa'" : "'dbo'", SqlType.SysName);
            case "FILEPROPERTY": return new($"fileproperty({A(0).S}, {A(1).S})", SqlType.Int);
            case "TYPE_NAME":
                return new("(CASE " + A(0).S + string.Concat(Catalog.TypeIds.Select((id, i) => $" WHEN {id} THEN '{Catalog.TypeNames[i]}'")) + " END)", SqlType.SysName);
            // Fixed values here; SQL Server gives the client's workstation name and the
            // application name it sent.
            case "HOST_NAME": return new("'localhost'", SqlType.SysName);
            case "APP_NAME": return new("'SqlClient'", SqlType.SysName);
            case "COL_LENGTH":
                {
                    var t = s.TableByName((string)Const(ps[0], out _));
                    var c = t?.Column((string)Const(ps[1], out _) ?? "");
                    return new(c == null ? "NULL" : (c.T.IsUnicode ? c.T.Len * 2 : c.T.Len).ToString(), new SqlType(K.SmallInt));
                }
        }
        throw new SqlError(195, $"'{name}' is not a recognized built-in function name (the SQL Server stand-in lacks it).");
    }
}
