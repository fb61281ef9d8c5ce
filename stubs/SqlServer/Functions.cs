// Part of the SQL Server stand-in (stand-in for Microsoft SQL Server, which cannot be had here).
// T-SQL built-in functions that SQLite lacks, registered on each session's SQLite connection.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Functions
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static object N(object v) => v is DBNull ? null : v;
    static string Fmt(DateTime d, bool dateOnly) => d.ToString(dateOnly ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss.fffffff", Inv);

    // COMPRESS / DECOMPRESS: GZIP, as SQL Server does
    static byte[] Gzip(byte[] b, bool compress)
    {
        using var o = new MemoryStream();
        if (compress) { using (var z = new System.IO.Compression.GZipStream(o, System.IO.Compression.CompressionLevel.Optimal)) z.Write(b); }
        else { using var z = new System.IO.Compression.GZipStream(new MemoryStream(b), System.IO.Compression.CompressionMode.Decompress); z.CopyTo(o); }
        return o.ToArray();
    }

    public static void Register(SqliteConnection c)
    {
        c.CreateFunction("tsdiv", (object a, object b) => Div(N(a), N(b)), true);
        c.CreateFunction("tssplit", (object v, string sep) => N(v) is null ? "[]" : System.Text.Json.JsonSerializer.Serialize(Str(v).Split(sep)), true);
        c.CreateFunction("tscompress", (object v, long unicode) => N(v) == null ? null : Gzip(v is byte[] b ? b : (unicode != 0 ? System.Text.Encoding.Unicode : System.Text.Encoding.Latin1).GetBytes(Str(v)), true), true);
        c.CreateFunction("tsdecompress", (object v) => N(v) is byte[] b ? Gzip(b, false) : null, true);
        c.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
        c.CreateFunction("tsconv", (object v, string type, object style, long tryIt, string src) => Convert(N(v), type, N(style), tryIt != 0, src), true);
        c.CreateFunction("dateadd", (string part, object n, object d) => DateAdd(part, N(n), N(d)), true);
        c.CreateFunction("datediff", (string part, object a, object b) => DateDiff(part, N(a), N(b)), true);
        c.CreateFunction("datepart", (string part, object d) => N(d) == null ? null : (object)DatePart(part, SqlType.ParseDate(TimeOnly(d))), true);
        c.CreateFunction("datename", (string part, object d) => N(d) == null ? null : DateName(part, SqlType.ParseDate(d)), true);
        c.CreateFunction("eomonth", (object d, long n) => N(d) == null ? null : Eom(SqlType.ParseDate(d).AddMonths((int)n)), true);
        // Matching here is always ordinal and case-insensitive, whereas SQL Server compares by the
        // collation of its inputs.
        c.CreateFunction("charindex", (object a, object b, object st) => N(a) == null || N(b) == null ? null
            : (object)(long)(((string)Str(b)).IndexOf((string)Str(a), Math.Max(0, (int)System.Convert.ToInt64(N(st) ?? 1L) - 1) is var i && i <= ((string)Str(b)).Length ? i : ((string)Str(b)).Length, StringComparison.OrdinalIgnoreCase) + 1), true);
        c.CreateFunction("tssubstring", (object s, long start, long len) => N(s) is null ? null : Substring(Str(s), start, len), true);
        c.CreateFunction("reverse", (object s) => N(s) is null ? null : new string(Str(s).Reverse().ToArray()), true);
        c.CreateFunction("replicate", (object s, long n) => N(s) is null || n < 0 ? null : string.Concat(Enumerable.Repeat(Str(s), (int)n)), true);
        c.CreateFunction("space", (long n) => n < 0 ? null : new string(' ', (int)n), true);
        c.CreateFunction("stuff", (object s, long start, long len, object ins) => N(s) is null ? null : Stuff(Str(s), (int)start, (int)len, N(ins) == null ? "" : Str(ins)), true);
        c.CreateFunction("quotename", (object s, string q) => N(s) is null ? null : Quote(Str(s), q), true);
        // The culture argument is ignored and the invariant culture always used, whereas SQL
        // Server's FORMAT formats by the culture given.
        c.CreateFunction("format", (object v, string fmt, object culture) => Format(N(v), fmt), true);
        // A number wider than the length comes back in full here, whereas SQL Server's STR returns
        // asterisks for it.
        c.CreateFunction("str", (object v, object len, object dec) => N(v) is null ? null
            : SqlType.ToDouble(v).ToString("F" + System.Convert.ToInt32(N(dec) ?? 0L), Inv).PadLeft(System.Convert.ToInt32(N(len) ?? 10L)), true);
        c.CreateFunction("tsround", (object v, long n) => Round(N(v), (int)n, false), true);
        c.CreateFunction("tstrunc", (object v, long n) => Round(N(v), (int)n, true), true);
        c.CreateFunction("isnumeric", (object v) => N(v) is long or double || N(v) is string s && double.TryParse(s, NumberStyles.Any, Inv, out _) ? 1L : 0L, true);
        c.CreateFunction("isdate", (object v) => N(v) is string s && DateTime.TryParse(s, Inv, DateTimeStyles.None, out _) ? 1L : 0L, true);
        c.CreateFunction("tslike", (object v, string pat) => N(v) is null ? null : (object)(Like(pat).IsMatch(Str(v)) ? 1L : 0L), true);
        // Leading and trailing % are dropped and the rest is matched anywhere, so 'abc' or 'abc%'
        // also match mid-string; SQL Server anchors the pattern at each end that lacks %.
        c.CreateFunction("patindex", (string pat, object v) => N(v) is null ? null : (object)(long)(Like(pat.Trim('%') == pat ? pat : pat.TrimStart('%').TrimEnd('%'), false).Match(Str(v)) is { Success: true } m ? m.Index + 1 : 0), true);
    }

    static object Div(object a, object b)
    {
        if (a == null || b == null) return null;
        if (SqlType.ToDouble(b) == 0) throw Raise(new SqlError(8134, "Divide by zero error encountered."));
        return a is long x && b is long y ? x / y : SqlType.ToDouble(a) / SqlType.ToDouble(b);
    }

    /// <summary>An error raised inside a SQLite function carries its SQL Server number in the message.</summary>
    public static Exception Raise(SqlError e) => new InvalidOperationException($"#{e.Number}# {e.Message}");

    static string Str(object v) => v as string ?? System.Convert.ToString(v, Inv);
    static object TimeOnly(object d) => d is string s && s.Length <= 16 && s.Contains(':') && !s.Contains('-') ? "1900-01-01 " + s : d;

    static object Round(object v, int n, bool trunc)
    {
        if (v == null) return null;
        if (v is long l && n >= 0) return l;
        double d = SqlType.ToDouble(v), f = Math.Pow(10, n);
        double r = trunc ? Math.Truncate(d * f) / f : (double)Math.Round((decimal)d * (decimal)f, MidpointRounding.AwayFromZero) / f;
        return v is long ? (object)(long)r : r;
    }

    static string Substring(string s, long start, long len)
    {
        // A negative length gives an empty string here, whereas SQL Server's SUBSTRING raises an
        // invalid length error.
        long from = Math.Max(start, 1), to = Math.Min(start + len, s.Length + 1);
        return to <= from ? "" : s.Substring((int)from - 1, (int)(to - from));
    }

    static string Stuff(string s, int start, int len, string ins)
    {
        // A start one past the end appends the insert here, whereas SQL Server's STUFF returns
        // NULL for any start beyond the string's length.
        if (start < 1 || start > s.Length + 1 || len < 0) return null;
        return s[..(start - 1)] + ins + s[Math.Min(s.Length, start - 1 + len)..];
    }

    /// <summary>
    /// Only these delimiters are known here, whereas SQL Server also takes &lt;, &gt;, {, } and
    /// backtick, and returns NULL for input over 128 characters.
    /// </summary>
    static string Quote(string s, string q) => q switch
    {
        "\"" => "\"" + s.Replace("\"", "\"\"") + "\"", "'" => "'" + s.Replace("'", "''") + "'",
        "]" or "[" or null => "[" + s.Replace("]", "]]") + "]", "(" or ")" => "(" + s + ")", _ => null
    };

    static Regex Like(string pat, bool anchored = true)
    {
        var sb = new System.Text.StringBuilder(anchored ? "^" : "");
        for (int i = 0; i < pat.Length; i++)
        {
            char ch = pat[i];
            if (ch == '%') sb.Append(".*");
            else if (ch == '_') sb.Append('.');
            else if (ch == '[') { int j = pat.IndexOf(']', i); var cls = pat[(i + 1)..j]; sb.Append('[').Append(cls.StartsWith('^') ? "^" + Regex.Escape(cls[1..]).Replace("\\-", "-") : Regex.Escape(cls).Replace("\\-", "-")).Append(']'); i = j; }
            else sb.Append(Regex.Escape(ch.ToString()));
        }
        return new Regex(sb.Append(anchored ? "$" : "").ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }

    static string Format(object v, string fmt)
    {
        if (v == null || fmt == null) return null;
        try
        {
            if (v is string s)
                return DateTime.TryParse(s, Inv, DateTimeStyles.None, out var d) ? d.ToString(fmt, Inv) : s;
            if (v is long l) return l.ToString(fmt, Inv);
            return ((decimal)SqlType.ToDouble(v)).ToString(fmt, Inv);
        }
        catch (FormatException) { return null; }
    }

    static object DateAdd(string part, object n, object d)
    {
        if (n == null || d == null) return null;
        var dt = SqlType.ParseDate(TimeOnly(d)); bool dateOnly = d is string s && s.Length == 10; bool timeOnly = d is string ts && !ts.Contains('-');
        double k = Math.Truncate(SqlType.ToDouble(n));
        // Any unrecognized part name falls into the nanosecond branch here, where SQL Server
        // rejects it.
        dt = part switch
        {
            "year" => dt.AddYears((int)k), "quarter" => dt.AddMonths((int)k * 3), "month" => dt.AddMonths((int)k),
            "day" or "dayofyear" or "weekday" => dt.AddDays(k), "week" => dt.AddDays(k * 7), "hour" => dt.AddHours(k),
            "minute" => dt.AddMinutes(k), "second" => dt.AddSeconds(k), "millisecond" => dt.AddMilliseconds(k),
            "microsecond" => dt.AddTicks((long)k * 10), _ => dt.AddTicks((long)k / 100)
        };
        return timeOnly ? dt.ToString("HH:mm:ss.fffffff", Inv) : Fmt(dt, dateOnly);
    }

    static object DateDiff(string part, object a, object b)
    {
        if (a == null || b == null) return null;
        DateTime x = SqlType.ParseDate(TimeOnly(a)), y = SqlType.ParseDate(TimeOnly(b));
        static long Floor(DateTime d, long unit) => d.Ticks / unit;
        return part switch
        {
            "year" => (long)(y.Year - x.Year),
            "quarter" => (long)((y.Year * 4 + (y.Month - 1) / 3) - (x.Year * 4 + (x.Month - 1) / 3)),
            "month" => (long)((y.Year * 12 + y.Month) - (x.Year * 12 + x.Month)),
            "day" or "dayofyear" or "weekday" => (long)(y.Date - x.Date).TotalDays,
            "week" => (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).TotalDays / 7),
            "hour" => Floor(y, TimeSpan.TicksPerHour) - Floor(x, TimeSpan.TicksPerHour),
            "minute" => Floor(y, TimeSpan.TicksPerMinute) - Floor(x, TimeSpan.TicksPerMinute),
            "second" => Floor(y, TimeSpan.TicksPerSecond) - Floor(x, TimeSpan.TicksPerSecond),
            "millisecond" => Floor(y, TimeSpan.TicksPerMillisecond) - Floor(x, TimeSpan.TicksPerMillisecond),
            "microsecond" => (y.Ticks - x.Ticks) / 10,
            _ => (y.Ticks - x.Ticks) * 100
        };
    }

    /// <summary>
    /// Sunday is always weekday 1 and starts each week here, whereas SQL Server shifts weekday and
    /// week by its DATEFIRST setting.
    /// </summary>
    static long DatePart(string part, DateTime d) => part switch
    {
        "year" => d.Year, "quarter" => (d.Month - 1) / 3 + 1, "month" => d.Month, "dayofyear" => d.DayOfYear, "day" => d.Day,
        "week" => (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1, "weekday" => (int)d.DayOfWeek + 1,
        "hour" => d.Hour, "minute" => d.Minute, "second" => d.Second, "millisecond" => d.Millisecond,
        "microsecond" => d.Ticks % TimeSpan.TicksPerSecond / 10, _ => d.Ticks % TimeSpan.TicksPerSecond * 100
    };

    static string DateName(string part, DateTime d) => part switch
    {
        "month" => d.ToString("MMMM", Inv), "weekday" => d.DayOfWeek.ToString(), _ => DatePart(part, d).ToString(Inv)
    };

    static string Eom(DateTime d) => new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month)).ToString("yyyy-MM-dd", Inv);

    static readonly Dictionary<int, string> Styles = new()
    {
        [1] = "MM/dd/yy", [101] = "MM/dd/yyyy", [2] = "yy.MM.dd", [102] = "yyyy.MM.dd", [3] = "dd/MM/yy", [103] = "dd/MM/yyyy",
        [4] = "dd.MM.yy", [104] = "dd.MM.yyyy", [5] = "dd-MM-yy", [105] = "dd-MM-yyyy", [6] = "dd MMM yy", [106] = "dd MMM yyyy",
        [7] = "MMM dd, yy", [107] = "MMM dd, yyyy", [8] = "HH:mm:ss", [108] = "HH:mm:ss", [10] = "MM-dd-yy", [110] = "MM-dd-yyyy",
        [11] = "yy/MM/dd", [111] = "yyyy/MM/dd", [12] = "yyMMdd", [112] = "yyyyMMdd", [13] = "dd MMM yyyy HH:mm:ss:fff", [113] = "dd MMM yyyy HH:mm:ss:fff",
        [14] = "HH:mm:ss:fff", [114] = "HH:mm:ss:fff", [20] = "yyyy-MM-dd HH:mm:ss", [120] = "yyyy-MM-dd HH:mm:ss",
        [21] = "yyyy-MM-dd HH:mm:ss.fff", [121] = "yyyy-MM-dd HH:mm:ss.fff", [23] = "yyyy-MM-dd", [126] = "yyyy-MM-ddTHH:mm:ss.fff", [127] = "yyyy-MM-ddTHH:mm:ss.fffZ"
    };

    /// <summary>CAST and CONVERT: to string with a style, from string with a style, or by the type's own rules.</summary>
    static object Convert(object v, string type, object style, bool tryIt, string src)
    {
        if (v == null) return null;
        var t = SqlType.Parse(type);
        var st = src == null ? null : SqlType.Parse(src);
        int sty = style == null ? -1 : (int)System.Convert.ToInt64(style);
        try
        {
            // Binary turned into a string without style 1 or 2 is always read as UTF-16, whereas
            // SQL Server decodes it by the target type, single-byte for varchar.
            if (t.IsString && st != null)
            {
                string r = null;
                if (st.IsDateLike || st.Kind == K.Time)
                {
                    var d = SqlType.ParseDate(TimeOnly(v));
                    if (Styles.TryGetValue(sty, out var f)) r = d.ToString(f, Inv);
                    else if (st.Kind == K.Date) r = d.ToString("yyyy-MM-dd", Inv);
                    else if (st.Kind == K.Time) r = d.ToString("HH:mm:ss.fffffff", Inv);
                    else if (st.Kind is K.DateTime2 or K.DateTimeOffset) r = (string)v;
                    else r = d.ToString("MMM", Inv) + " " + d.Day.ToString().PadLeft(2) + " " + d.Year + " " + (d.Hour % 12 == 0 ? 12 : d.Hour % 12).ToString().PadLeft(2) + d.ToString(":mmtt", Inv);
                }
                else if (st.Kind == K.Decimal) r = SqlType.ToDouble(v).ToString("F" + st.Scale, Inv);
                else if (st.Kind is K.Money or K.SmallMoney) r = SqlType.ToDouble(v).ToString("F2", Inv);
                else if (st.Kind == K.Bit) r = SqlType.ToDouble(v) != 0 ? "1" : "0";
                else if (st.Kind is K.Float or K.Real) r = SqlType.ToDouble(v).ToString(sty is 1 or 2 or 3 ? "E16" : "G6", Inv);
                else if (st.IsBinary && v is byte[] b) r = sty is 1 or 2 ? (sty == 1 ? "0x" : "") + System.Convert.ToHexString(b) : System.Text.Encoding.Unicode.GetString(b);
                if (r != null) return t.Coerce(r);
            }
            if ((t.IsDateLike) && v is string s && sty > 0 && Styles.TryGetValue(sty, out var pf)
                && DateTime.TryParseExact(s.Trim(), pf, Inv, DateTimeStyles.None, out var pd))
                return t.Coerce(Fmt(pd, false));
            if (t.Kind == K.Bit && v is string bs && bool.TryParse(bs, out var bv)) return bv ? 1L : 0L;
            if (t.IsInteger && v is string iss && !long.TryParse(iss.Trim(), out _))
                throw new SqlError(245, $"Conversion failed when converting the varchar value '{iss}' to data type {t}.");
            return t.Coerce(v);
        }
        catch (Exception) when (tryIt) { return null; }
        catch (SqlError e) { throw Raise(e); }
    }
}
