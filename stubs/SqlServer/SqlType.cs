// Part of the SQL Server stand-in (stand-in for Microsoft SQL Server, which cannot be had here).
// SQL Server data types, and how their values are kept in SQLite and handed to .NET.
using System.Globalization;

namespace SqlServerStandIn;

/// <summary>
/// Names T-SQL types, picks result types by precedence, and converts values between TDS parameters,
/// SQLite storage and .NET results; failed conversions become SqlError.
/// </summary>
enum K { Int, BigInt, SmallInt, TinyInt, Bit, Decimal, Money, SmallMoney, Float, Real, VarChar, NVarChar, Char, NChar,
    DateTime, SmallDateTime, DateTime2, Date, Time, DateTimeOffset, Guid, VarBinary, Binary }

/// <summary>A T-SQL type. Len is in characters (bytes for binary), -1 for max.</summary>
sealed record SqlType(K Kind, int Len = 0, byte Prec = 0, byte Scale = 0)
{
    public static readonly SqlType Int = new(K.Int), BigInt = new(K.BigInt), Bit = new(K.Bit), Float = new(K.Float),
        NVarMax = new(K.NVarChar, -1), NVar4000 = new(K.NVarChar, 4000), DateTime = new(K.DateTime),
        DateTime2 = new(K.DateTime2, 0, 0, 7), Guid = new(K.Guid), VarBinMax = new(K.VarBinary, -1),
        Numeric38 = new(K.Decimal, 0, 38, 0), Money = new(K.Money), SysName = new(K.NVarChar, 128);

    public bool IsString => Kind is K.VarChar or K.NVarChar or K.Char or K.NChar;
    public bool IsUnicode => Kind is K.NVarChar or K.NChar;
    public bool IsInteger => Kind is K.Int or K.BigInt or K.SmallInt or K.TinyInt or K.Bit;
    public bool IsNumeric => IsInteger || Kind is K.Decimal or K.Money or K.SmallMoney or K.Float or K.Real;
    public bool IsDateLike => Kind is K.DateTime or K.SmallDateTime or K.DateTime2 or K.Date or K.DateTimeOffset;
    public bool IsBinary => Kind is K.VarBinary or K.Binary;
    public bool NoCase => IsString || Kind == K.Guid;

    // precedence for the result type of arithmetic (higher wins), as SQL Server orders them
    public int Rank => Kind switch
    {
        K.DateTimeOffset => 30, K.DateTime2 => 29, K.DateTime => 28, K.SmallDateTime => 27, K.Date => 26, K.Time => 25,
        K.Float => 24, K.Real => 23, K.Decimal => 22, K.Money => 21, K.SmallMoney => 20, K.BigInt => 19, K.Int => 18,
        K.SmallInt => 17, K.TinyInt => 16, K.Bit => 15, K.Guid => 12, K.NVarChar => 10, K.NChar => 9, K.VarChar => 8,
        K.Char => 7, _ => 1
    };

    public string SqliteAffinity => Kind switch
    {
        K.Int or K.BigInt or K.SmallInt or K.TinyInt or K.Bit => "INTEGER",
        K.Float or K.Real or K.Decimal or K.Money or K.SmallMoney => "REAL",
        K.VarBinary or K.Binary => "BLOB", _ => "TEXT"
    };

    public override string ToString()
    {
        string n = Kind.ToString().ToLowerInvariant();
        return Kind switch
        {
            K.VarChar or K.NVarChar or K.Char or K.NChar or K.VarBinary or K.Binary => $"{n}({(Len < 0 ? "max" : Len.ToString())})",
            K.Decimal => $"decimal({Prec},{Scale})",
            K.DateTime2 or K.Time or K.DateTimeOffset => $"{n}({Scale})",
            K.Guid => "uniqueidentifier",
            _ => n
        };
    }

    public static SqlType FromName(string name, IList<string> args)
    {
        int A(int i, int d) => args.Count > i ? (args[i].Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(args[i])) : d;
        switch (name.ToLowerInvariant())
        {
            case "int": case "integer": return Int;
            case "bigint": return BigInt;
            case "smallint": return new(K.SmallInt);
            case "tinyint": return new(K.TinyInt);
            case "bit": return Bit;
            case "decimal": case "numeric": return new(K.Decimal, 0, (byte)A(0, 18), (byte)A(1, 0));
            case "money": return Money;
            case "smallmoney": return new(K.SmallMoney);
            case "float": return args.Count > 0 && A(0, 53) <= 24 ? new(K.Real) : Float;
            case "real": return new(K.Real);
            case "varchar": return new(K.VarChar, A(0, 1));
            case "nvarchar": return new(K.NVarChar, A(0, 1));
            case "sysname": return SysName;
            case "char": return new(K.Char, A(0, 1));
            case "nchar": return new(K.NChar, A(0, 1));
            case "text": return new(K.VarChar, -1);
            // xml is kept as nvarchar(max), so documents are not checked for being well formed,
            // unlike SQL Server, which rejects malformed XML.
            case "ntext": case "xml": return NVarMax;
            case "datetime": return DateTime;
            case "smalldatetime": return new(K.SmallDateTime);
            case "datetime2": return new(K.DateTime2, 0, 0, (byte)A(0, 7));
            case "date": return new(K.Date);
            case "time": return new(K.Time, 0, 0, (byte)A(0, 7));
            case "datetimeoffset": return new(K.DateTimeOffset, 0, 0, (byte)A(0, 7));
            case "uniqueidentifier": return Guid;
            case "varbinary": return new(K.VarBinary, A(0, 1));
            case "binary": return new(K.Binary, A(0, 1));
            case "image": return VarBinMax;
            case "rowversion": case "timestamp": return new(K.Binary, 8);
            default: throw new SqlError(2715, $"Column, parameter, or variable: cannot find data type {name}.", 16);
        }
    }

    /// <summary>Parses the type text this program writes, e.g. "nvarchar(450)".</summary>
    public static SqlType Parse(string text)
    {
        int p = text.IndexOf('(');
        if (p < 0) return FromName(text.Trim(), Array.Empty<string>());
        return FromName(text[..p].Trim(), text[(p + 1)..text.LastIndexOf(')')].Split(',').Select(s => s.Trim()).ToList());
    }

    /// <summary>Result type of arithmetic or CASE between two types.</summary>
    public static SqlType Wider(SqlType a, SqlType b)
    {
        if (a == null) return b; if (b == null) return a;
        if (a.IsString && b.IsString)
            return new(a.IsUnicode || b.IsUnicode ? K.NVarChar : K.VarChar, a.Len < 0 || b.Len < 0 ? -1 : Math.Max(a.Len, b.Len));
        // Takes the larger precision and the larger scale; SQL Server derives them per operator,
        // e.g. addition gives scale max(s1,s2) and precision max(s1,s2)+max(p1-s1,p2-s2)+1.
        if (a.Kind == K.Decimal && b.Kind == K.Decimal) return new(K.Decimal, 0, Math.Max(a.Prec, b.Prec), Math.Max(a.Scale, b.Scale));
        return a.Rank >= b.Rank ? a : b;
    }

    // ---------------- values ----------------
    // In SQLite: integers and bit as long, decimal/money/float as double, text as string, date and time kinds as
    // ISO text (yyyy-MM-dd HH:mm:ss.fffffff), uniqueidentifier as upper-case text, binary as byte[].

    const string DtFmt = "yyyy-MM-dd HH:mm:ss.fffffff";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>A .NET value (from a TDS parameter) to its SQLite form.</summary>
    public static object ToStore(object v) => v switch
    {
        null or DBNull => null,
        bool b => b ? 1L : 0L,
        byte or short or int or long => Convert.ToInt64(v),
        decimal d => (double)d,
        float f => (double)f,
        double => v,
        System.DateTime dt => dt.ToString(DtFmt, Inv),
        DateTimeOffset o => o.ToString(DtFmt + " zzz", Inv),
        TimeSpan ts => new System.DateTime(ts.Ticks).ToString("HH:mm:ss.fffffff", Inv),
        System.Guid g => g.ToString().ToUpperInvariant(),
        _ => v
    };

    /// <summary>A SQLite value converted to this type's SQLite form (assignment, CAST).</summary>
    public object Coerce(object v) => Coerce(v, true);

    // check: a decimal past its precision overflows (not for result columns, whose type the stand-in infers)
    object Coerce(object v, bool check)
    {
        if (v == null || v is DBNull) return null;
        try
        {
            switch (Kind)
            {
                case K.Bit: return ToDouble(v) != 0 ? 1L : 0L;
                case K.Int: case K.BigInt: case K.SmallInt: case K.TinyInt:
                    // There is no range check, so an int, smallint or tinyint keeps an
                    // out-of-range value, and a string such as '2.5' is truncated to 2; SQL Server
                    // raises error 8115 for the first and conversion error 245 for the second.
                    return v is long ? v : v is double d ? (long)Math.Truncate(d) : v is string s && s.Contains('.') ? (long)double.Parse(s, Inv) : Convert.ToInt64(v, Inv);
                case K.Float: case K.Real: return ToDouble(v);
                case K.Decimal:
                    {   // rounded to the scale in decimal arithmetic, half away from zero, as SQL Server converts
                        // Goes through double, so digits past about 15 significant ones are lost,
                        // unlike SQL Server's exact decimal of up to 38 digits.
                        double x = ToDouble(v);
                        if (Math.Abs(x) < 1e28) x = (double)Math.Round((decimal)x, Math.Min((int)Scale, 28), MidpointRounding.AwayFromZero);
                        if (check && Math.Abs(x) >= Math.Pow(10, Prec - Scale))
                            throw new SqlError(8115, $"Arithmetic overflow error converting {(v is string ? "nvarchar" : "numeric")} to data type numeric.", 16);
                        return x;
                    }
                case K.Money: case K.SmallMoney: return Math.Round(ToDouble(v), 4, MidpointRounding.AwayFromZero);
                case K.VarChar: case K.NVarChar: case K.Char: case K.NChar:
                    string t = v switch { byte[] bb => Encoding(bb), double dd => dd.ToString("0.############", Inv), _ => Convert.ToString(v, Inv) };
                    // Cuts long text silently, also on assignment, where SQL Server raises a
                    // truncation error with ANSI_WARNINGS on, its default.
                    if (Len > 0 && t.Length > Len) t = t[..Len];
                    return t;
                case K.Guid:
                    return v is byte[] gb ? new System.Guid(gb).ToString().ToUpperInvariant() : System.Guid.Parse((string)v).ToString().ToUpperInvariant();
                case K.VarBinary: case K.Binary:
                    // A string becomes UTF-16 bytes even when it was varchar, and an integer
                    // always gives 8 bytes; SQL Server gives varchar its code page bytes and an
                    // int 4 bytes.
                    return v is byte[] ? v : v is string str ? System.Text.Encoding.Unicode.GetBytes(str) : BitConverter.GetBytes(Convert.ToInt64(v)).Reverse().ToArray();
                case K.Date: return ParseDate(v).ToString("yyyy-MM-dd", Inv);
                case K.Time: return ParseDate(v is string ts && ts.Length <= 16 && ts.Contains(':') && !ts.Contains('-') ? "1900-01-01 " + ts : v).ToString("HH:mm:ss.fffffff", Inv);
                case K.DateTimeOffset: return v is string so && DateTimeOffset.TryParse(so, Inv, DateTimeStyles.AssumeUniversal, out var dto)
                    ? dto.ToString(DtFmt + " zzz", Inv) : new DateTimeOffset(ParseDate(v), TimeSpan.Zero).ToString(DtFmt + " zzz", Inv);
                // datetime and smalldatetime keep seven fractional digits here; SQL Server rounds
                // datetime to 1/300 second and smalldatetime to the minute.
                default: return ParseDate(v).ToString(DtFmt, Inv);
            }
        }
        catch (SqlError) { throw; }
        catch (Exception)
        {
            throw new SqlError(Kind is K.Guid ? 8169 : IsDateLike || Kind == K.Time ? 241 : 245,
                $"Conversion failed when converting the value '{v}' to data type {this}.", 16);
        }
    }

    static string Encoding(byte[] b) => System.Text.Encoding.Unicode.GetString(b);

    public static double ToDouble(object v) => v switch
    {
        long l => l, double d => d, string s => double.Parse(s.Trim(), Inv), byte[] b => b.Length, _ => Convert.ToDouble(v, Inv)
    };

    public static System.DateTime ParseDate(object v) => v switch
    {
        string e when e.Trim().Length == 0 => new System.DateTime(1900, 1, 1), // SQL Server reads '' as 1900-01-01
        string s => System.DateTime.Parse(s, Inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
        double d => new System.DateTime(1900, 1, 1).AddDays(d),
        long l => new System.DateTime(1900, 1, 1).AddDays(l),
        _ => throw new FormatException()
    };

    /// <summary>A SQLite value to the .NET value TDS sends for this type.</summary>
    public object ToClr(object v)
    {
        v = Coerce(v, false);
        if (v == null) return null;
        return Kind switch
        {
            K.Int => (object)(int)(long)v, K.BigInt => v, K.SmallInt => (short)(long)v, K.TinyInt => (byte)(long)v,
            K.Bit => (long)v != 0,
            K.Decimal or K.Money or K.SmallMoney => Math.Round((decimal)(double)v, Kind == K.Decimal ? Math.Min((int)Scale, 28) : 4),
            K.Float => v, K.Real => (float)(double)v,
            K.Guid => System.Guid.Parse((string)v),
            K.Date or K.DateTime or K.SmallDateTime or K.DateTime2 => System.DateTime.Parse((string)v, Inv),
            K.Time => System.DateTime.Parse("1900-01-01 " + (string)v, Inv).TimeOfDay,
            K.DateTimeOffset => DateTimeOffset.Parse((string)v, Inv),
            _ => v
        };
    }

    /// <summary>The type a bare SQLite value suggests when nothing else tells.</summary>
    public static SqlType OfValue(object v) => v switch
    {
        long l => l is >= int.MinValue and <= int.MaxValue ? Int : BigInt,
        double => Float, byte[] => VarBinMax, string => NVarMax, _ => null
    };
}

/// <summary>An error with SQL Server's number and severity, sent as an ERROR token.</summary>
sealed class SqlError : Exception
{
    public int Number, Class, State;
    public string Proc = ""; public int Line = 1;
    public bool Raised;   // by RAISERROR, which does not end the batch
    public SqlError(int number, string message, int cls = 16, int state = 1) : base(message) { Number = number; Class = cls; State = state; }
}
