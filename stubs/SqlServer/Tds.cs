// Part of the SQL Server stand-in (stand-in for Microsoft SQL Server, which cannot be had here).
// The TDS 7.4 protocol as MS-TDS describes it: packets, PRELOGIN, LOGIN7, requests and reply tokens.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Reads the little-endian fields of a request message.</summary>
sealed class TdsReader(byte[] b, int pos = 0)
{
    /// <summary>
    /// Speaks TDS over one socket: packets are joined into messages, PRELOGIN and LOGIN7 are
    /// answered here, and every other request goes to the connection's Session under one lock, with
    /// parameters decoded by TdsReader and replies built by TokenWriter, then split into packets.
    /// After a login that asked for MARS, a leading 0x53 byte switches the socket to SMP, where
    /// each SMP session gets its own thread and sends only as its window allows.
    /// </summary>
    public int Pos = pos;
    public bool More => Pos < b.Length;
    public byte U8() => b[Pos++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(Pos)); Pos += 2; return v; }
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(Pos)); Pos += 4; return v; }
    public uint U32() => (uint)I32();
    public long I64() { var v = BinaryPrimitives.ReadInt64LittleEndian(b.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var r = b.AsSpan(Pos, n).ToArray(); Pos += n; return r; }
    public string Ucs2(int chars) { var s = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarChar() => Ucs2(U8());
    public string UsVarChar() => Ucs2(U16());
    public void SkipAllHeaders() { int len = I32(); Pos += len - 4; }

    int? fixedLen;   // set by TypeInfo for the fixed-length types, whose values carry no length
    bool longLen;    // set by TypeInfo for text, ntext and image, whose values carry a 4-byte length

    /// <summary>TYPE_INFO of a parameter.</summary>
    public SqlType TypeInfo()
    {
        byte t = U8();
        longLen = t is 0x23 or 0x63 or 0x22;
        fixedLen = t switch { 0x30 or 0x32 => 1, 0x34 => 2, 0x38 or 0x3B or 0x7A or 0x3A => 4, 0x7F or 0x3E or 0x3C or 0x3D => 8, 0x1F => 0, _ => null };
        switch (t)
        {
            case 0x30: return new(K.TinyInt); case 0x32: return SqlType.Bit; case 0x34: return new(K.SmallInt);
            case 0x38: return SqlType.Int; case 0x7F: return SqlType.BigInt; case 0x3B: return new(K.Real);
            case 0x3E: return SqlType.Float; case 0x3C: return SqlType.Money; case 0x7A: return new(K.SmallMoney);
            case 0x3D: return SqlType.DateTime; case 0x3A: return new(K.SmallDateTime); case 0x1F: return SqlType.Int;
            case 0x26: return U8() switch { 1 => new(K.TinyInt), 2 => new(K.SmallInt), 4 => SqlType.Int, _ => SqlType.BigInt };
            case 0x68: U8(); return SqlType.Bit;
            case 0x6D: return U8() == 4 ? new(K.Real) : SqlType.Float;
            case 0x6E: return U8() == 4 ? new(K.SmallMoney) : SqlType.Money;
            case 0x6F: return U8() == 4 ? new(K.SmallDateTime) : SqlType.DateTime;
            case 0x6A: case 0x6C: U8(); { byte p = U8(), s = U8(); return new(K.Decimal, 0, p, s); }
            case 0x24: U8(); return SqlType.Guid;
            case 0x28: return new(K.Date);
            case 0x29: return new(K.Time, 0, 0, U8());
            case 0x2A: return new(K.DateTime2, 0, 0, U8());
            case 0x2B: return new(K.DateTimeOffset, 0, 0, U8());
            case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                {
                    int len = U16(); Pos += 5;
                    bool uni = t is 0xE7 or 0xEF, var = t is 0xA7 or 0xE7;
                    var k = uni ? (var ? K.NVarChar : K.NChar) : (var ? K.VarChar : K.Char);
                    return new(k, len == 0xFFFF ? -1 : uni ? len / 2 : len);
                }
            case 0xA5: case 0xAD: { int len = U16(); return new(t == 0xA5 ? K.VarBinary : K.Binary, len == 0xFFFF ? -1 : len); }
            case 0xF1: U8(); return SqlType.NVarMax with { Prec = 1 }; // xml, sent without schema
            case 0x23: case 0x63: I32(); Pos += 5; return new(t == 0x63 ? K.NVarChar : K.VarChar, -1); // text, ntext (SqlClient's type for a string over 4,000 characters)
            case 0x22: I32(); return new(K.VarBinary, -1); // image
            default: throw new SqlError(8016, $"The SQL Server stand-in does not take parameters of TDS type 0x{t:X2}.", 16);
        }
    }

    /// <summary>A parameter value of the type just read; null for NULL.</summary>
    public object Value(SqlType t)
    {
        if (longLen)
        {
            int n = I32();
            if (n == -1) return null;
            var raw = Bytes(n);
            // varchar bytes are read as Latin-1 here and in the two branches below, whatever the
            // collation; SQL Server uses the collation's code page.
            return t.IsBinary ? raw : t.IsUnicode ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw);
        }
        if (t.Len == -1 || t.Prec == 1 && t.Kind == K.NVarChar)
        {
            ulong total = (ulong)I64();
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (int n; (n = I32()) != 0;) ms.Write(Bytes(n));
            var all = ms.ToArray();
            return t.IsBinary ? all : t.IsUnicode ? Encoding.Unicode.GetString(all) : Encoding.Latin1.GetString(all);
        }
        if (t.IsString || t.IsBinary)
        {
            int n = U16();
            if (n == 0xFFFF) return null;
            var raw = Bytes(n);
            return t.IsBinary ? raw : t.IsUnicode ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw);
        }
        int len = fixedLen ?? U8();
        if (len == 0) return null;
        switch (t.Kind)
        {
            case K.TinyInt: case K.SmallInt: case K.Int: case K.BigInt:
                return len switch { 1 => (long)U8(), 2 => (long)(short)U16(), 4 => (long)I32(), _ => I64() };
            case K.Bit: return U8() != 0;
            case K.Real: return (double)BitConverter.Int32BitsToSingle(I32());
            case K.Float: return len == 4 ? BitConverter.Int32BitsToSingle(I32()) : BitConverter.Int64BitsToDouble(I64());
            case K.Money: case K.SmallMoney:
                return len == 4 ? I32() / 10000m : (((long)I32() << 32) | U32()) / 10000m;
            case K.Decimal:
                {
                    bool pos = U8() == 1; var lo = new int[4];
                    for (int i = 0; i < (len - 1) / 4; i++) lo[i] = I32();
                    return new decimal(lo[0], lo[1], lo[2], !pos, t.Scale);
                }
            case K.Guid: return new Guid(Bytes(16));
            case K.DateTime: case K.SmallDateTime:
                if (len == 4) { int d = U16(), m = U16(); return new DateTime(1900, 1, 1).AddDays(d).AddMinutes(m); }
                { int d = I32(); uint tk = U32(); return new DateTime(1900, 1, 1).AddDays(d).AddTicks((long)Math.Round(tk * 10_000_000m / 300m)); }
            case K.Date: return DateFrom3(Bytes(3));
            case K.Time: return new TimeSpan(TimeTicks(t.Scale, len));
            case K.DateTime2: { long tt = TimeTicks(t.Scale, len - 3); return DateFrom3(Bytes(3)).AddTicks(tt); }
            case K.DateTimeOffset:
                {
                    long tt = TimeTicks(t.Scale, len - 5); var d = DateFrom3(Bytes(3)).AddTicks(tt); short off = (short)U16();
                    return new DateTimeOffset(d.AddMinutes(off), TimeSpan.FromMinutes(off));
                }
        }
        throw new SqlError(8016, "Unreadable parameter value.", 16);
    }

    static DateTime DateFrom3(byte[] b) => DateTime.MinValue.AddDays(b[0] | b[1] << 8 | b[2] << 16);
    long TimeTicks(byte scale, int n)
    {
        long v = 0; var raw = Bytes(n);
        for (int i = n - 1; i >= 0; i--) v = v << 8 | raw[i];
        for (int s = scale; s < 7; s++) v *= 10;
        return v;
    }
}

/// <summary>A column of a result set.</summary>
sealed record Col(string Name, SqlType Type);

/// <summary>Writes reply tokens into a buffer.</summary>
sealed class TokenWriter
{
    public readonly MemoryStream Ms = new();
    public void U8(int v) => Ms.WriteByte((byte)v);
    public void U16(int v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, (ushort)v); Ms.Write(s); }
    public void I32(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); Ms.Write(s); }
    public void I64(long v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(s, v); Ms.Write(s); }
    public void Raw(byte[] b) => Ms.Write(b);
    public void BVarChar(string s) { s ??= ""; U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { s ??= ""; U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    /// <summary>Writes a token whose body length is a 2-byte prefix.</summary>
    void Sized(int token, Action<TokenWriter> body)
    {
        var inner = new TokenWriter(); body(inner);
        U8(token); U16((int)inner.Ms.Length); Raw(inner.Ms.ToArray());
    }

    public void EnvChange(int type, string newV, string oldV) => Sized(0xE3, w => { w.U8(type); w.BVarChar(newV); w.BVarChar(oldV); });
    public void EnvChangeBytes(int type, byte[] newV, byte[] oldV) => Sized(0xE3, w =>
    {
        w.U8(type); w.U8(newV.Length); w.Raw(newV); w.U8(oldV.Length); w.Raw(oldV);
    });

    /// <summary>An ENVCHANGE whose new value has a 4-byte length (PROMOTE TRANSACTION). Its length counts the type
    /// and the new value; the empty old value follows it, as SqlClient reads the token.</summary>
    public void EnvChangeLong(int type, byte[] newV) { U8(0xE3); U16(5 + newV.Length); U8(type); I32(newV.Length); Raw(newV); U8(0); }

    public void Message(bool error, int number, int state, int cls, string text, string proc = "", int line = 1) =>
        Sized(error ? 0xAA : 0xAB, w =>
        {
            // The server name is fixed as SQLSTANDIN, where SQL Server gives its own instance
            // name.
            w.I32(number); w.U8(state); w.U8(cls); w.UsVarChar(text); w.BVarChar("SQLSTANDIN"); w.BVarChar(proc); w.I32(line);
        });

    public void LoginAck() => Sized(0xAD, w =>
    {
        w.U8(1); w.Raw([0x74, 0x00, 0x00, 0x04]); w.BVarChar("Microsoft SQL Server"); w.Raw([16, 0, 0x10, 0x04]);
    });

    public const int DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttn = 0x20;
    public void Done(int token, int status, int curCmd, long count) { U8(token); U16(status); U16(curCmd); I64(count); }
    public void ReturnStatus(int v) { U8(0x79); I32(v); }

    public void ReturnValue(int ordinal, string name, SqlType t, object clr)
    {
        U8(0xAC); U16(ordinal); BVarChar(name); U8(1); I32(0); U16(0); TypeInfo(t); Value(t, clr);
    }

    public void ColMetadata(IList<Col> cols)
    {
        U8(0x81); U16(cols.Count);
        // Every column is reported nullable (flags 1, user type 0) with no identity or updatable
        // flags; SQL Server reports each column's real attributes.
        foreach (var c in cols) { I32(0); U16(1); TypeInfo(c.Type); BVarChar(c.Name); }
    }

    public void Row(IList<Col> cols, object[] clr)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i].Type, clr[i]);
    }

    static int TimeLen(int scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;

    public void TypeInfo(SqlType t)
    {
        switch (t.Kind)
        {
            case K.TinyInt: U8(0x26); U8(1); break;
            case K.SmallInt: U8(0x26); U8(2); break;
            case K.Int: U8(0x26); U8(4); break;
            case K.BigInt: U8(0x26); U8(8); break;
            case K.Bit: U8(0x68); U8(1); break;
            case K.Decimal: U8(0x6A); U8(17); U8(t.Prec == 0 ? 18 : t.Prec); U8(t.Scale); break;
            case K.Money: U8(0x6E); U8(8); break;
            case K.SmallMoney: U8(0x6E); U8(4); break;
            case K.Float: U8(0x6D); U8(8); break;
            case K.Real: U8(0x6D); U8(4); break;
            case K.DateTime: U8(0x6F); U8(8); break;
            case K.SmallDateTime: U8(0x6F); U8(4); break;
            case K.Date: U8(0x28); break;
            case K.Time: U8(0x29); U8(t.Scale); break;
            case K.DateTime2: U8(0x2A); U8(t.Scale); break;
            case K.DateTimeOffset: U8(0x2B); U8(t.Scale); break;
            case K.Guid: U8(0x24); U8(16); break;
            case K.VarChar: case K.Char: U8(t.Kind == K.Char && t.Len > 0 ? 0xAF : 0xA7); U16(t.Len < 0 || t.Len > 8000 ? 0xFFFF : Math.Max(t.Len, 1)); Raw(Collation); break;
            case K.NVarChar: case K.NChar: U8(t.Kind == K.NChar && t.Len > 0 ? 0xEF : 0xE7); U16(t.Len < 0 || t.Len > 4000 ? 0xFFFF : Math.Max(t.Len, 1) * 2); Raw(Collation); break;
            case K.VarBinary: case K.Binary: U8(t.Kind == K.Binary && t.Len > 0 ? 0xAD : 0xA5); U16(t.Len < 0 || t.Len > 8000 ? 0xFFFF : Math.Max(t.Len, 1)); break;
        }
    }

    public void Value(SqlType t, object v)
    {
        bool plp = (t.IsString || t.IsBinary) && (t.Len < 0 || t.Len > (t.IsUnicode ? 4000 : 8000));
        if (t.IsString || t.IsBinary)
        {
            byte[] data = v == null ? null : v is byte[] b ? b : t.IsUnicode ? Encoding.Unicode.GetBytes((string)v) : Encoding.Latin1.GetBytes((string)v);
            if (!plp)
            {
                if (data == null) { U16(0xFFFF); return; }
                if (t.Kind is K.Char or K.NChar or K.Binary && t.Len > 0)
                {
                    int want = t.IsUnicode ? t.Len * 2 : t.Len;
                    if (data.Length < want) { var pad = new byte[want]; data.CopyTo(pad, 0); if (!t.IsBinary) for (int i = data.Length; i < want; i++) pad[i] = t.IsUnicode && i % 2 == 1 ? (byte)0 : (byte)' '; data = pad; }
                }
                U16(data.Length); Raw(data); return;
            }
            if (data == null) { I64(-1); return; }
            I64(data.Length);
            if (data.Length > 0) { I32(data.Length); Raw(data); }
            I32(0); return;
        }
        if (v == null) { U8(0); return; }
        switch (t.Kind)
        {
            case K.TinyInt: U8(1); U8(Convert.ToByte(v)); break;
            case K.SmallInt: U8(2); U16((ushort)Convert.ToInt16(v)); break;
            case K.Int: U8(4); I32(Convert.ToInt32(v)); break;
            case K.BigInt: U8(8); I64(Convert.ToInt64(v)); break;
            case K.Bit: U8(1); U8((bool)v ? 1 : 0); break;
            case K.Float: U8(8); I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v))); break;
            case K.Real: U8(4); I32(BitConverter.SingleToInt32Bits(Convert.ToSingle(v))); break;
            case K.Money: { long m = (long)Math.Round((decimal)v * 10000); U8(8); I32((int)(m >> 32)); I32((int)m); break; }
            case K.SmallMoney: U8(4); I32((int)Math.Round((decimal)v * 10000)); break;
            case K.Decimal:
                {
                    var d = decimal.Round((decimal)v, Math.Min((int)t.Scale, 28));
                    var mag = System.Numerics.BigInteger.Abs(new System.Numerics.BigInteger(d * (decimal)Math.Pow(10, d.Scale))) * System.Numerics.BigInteger.Pow(10, t.Scale - d.Scale);
                    // The length is always 17; SQL Server sends 5, 9, 13 or 17 by precision.
                    U8(17); U8(d < 0 ? 0 : 1);
                    var bytes = mag.ToByteArray(); var full = new byte[16]; Array.Copy(bytes, full, Math.Min(16, bytes.Length)); Raw(full);
                    break;
                }
            case K.DateTime:
                {
                    var dt = (DateTime)v; var baseD = new DateTime(1900, 1, 1);
                    int days = (int)(dt.Date - baseD).TotalDays; uint ticks = (uint)Math.Round((dt - dt.Date).Ticks * 300m / 10_000_000m);
                    U8(8); I32(days); I32((int)ticks); break;
                }
            case K.SmallDateTime:
                {
                    var dt = (DateTime)v; U8(4); U16((int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays); U16((int)(dt - dt.Date).TotalMinutes); break;
                }
            case K.Date: U8(3); Date3((DateTime)v); break;
            case K.Time: U8(TimeLen(t.Scale)); Time(((TimeSpan)v).Ticks, t.Scale); break;
            case K.DateTime2: { var dt = (DateTime)v; U8(TimeLen(t.Scale) + 3); Time((dt - dt.Date).Ticks, t.Scale); Date3(dt); break; }
            case K.DateTimeOffset:
                {
                    var o = (DateTimeOffset)v; var u = o.UtcDateTime; U8(TimeLen(t.Scale) + 5);
                    Time((u - u.Date).Ticks, t.Scale); Date3(u); U16((int)o.Offset.TotalMinutes); break;
                }
            case K.Guid: U8(16); Raw(((Guid)v).ToByteArray()); break;
        }
    }

    void Date3(DateTime d) { int days = (int)(d.Date - DateTime.MinValue).TotalDays; U8(days); U8(days >> 8); U8(days >> 16); }
    void Time(long ticks, int scale)
    {
        for (int s = scale; s < 7; s++) ticks /= 10;
        int n = TimeLen(scale); for (int i = 0; i < n; i++) { U8((int)(ticks & 0xFF)); ticks >>= 8; }
    }
}

/// <summary>
/// One client connection: reads messages, runs them in its session, writes the replies. With MARS the client
/// switches to the Session Multiplexing Protocol (MS-SMP) after login: each SMP session carries its own TDS stream,
/// served by its own thread; all of them run in the connection's one Session (its database and transaction), one
/// request at a time, each reply written once its request is done.
/// </summary>
sealed class TdsConnection(Socket socket, Engine engine)
{
    readonly NetworkStream net = new(socket, true);
    int packetSize = 4096;
    bool mars;
    Session session;

    public void Run()
    {
        try
        {
            var plain = new TdsStream(net);
            while (true)
            {
                int first = net.ReadByte();
                if (first < 0) break;
                if (first == 0x53 && mars && session != null) { RunSmp(); break; }
                var (type, status, msg) = plain.ReadMessage((byte)first);
                if (msg == null) break;
                var w = Reply(type, status, msg, out bool close);
                WritePackets(w.Ms.ToArray(), p => { lock (net) net.Write(p); });
                if (close) break;
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine("connection: " + e); }
        finally { Close(); }
    }

    int closed;
    void Close()
    {
        if (Interlocked.Exchange(ref closed, 1) == 1) return;
        lock (this) session?.Dispose();
        socket.Dispose();
        lock (smp) foreach (var s in smp.Values) s.In.CompleteAdding();
    }

    /// <summary>Runs one request message and returns its reply; requests of all SMP sessions take turns.</summary>
    TokenWriter Reply(byte type, byte status, byte[] msg, out bool close)
    {
        var w = new TokenWriter(); close = false;
        lock (this)
            switch (type)
            {
                case 0x12: PreLogin(msg, w); break;
                case 0x10: close = !Login(msg, w); break;
                // Attention only gets its DONE. Each TDS stream reads its next message only after
                // its previous reply is written, so an attention never meets a running request of
                // its own stream. SQL Server stops the running batch.
                case 0x06: w.Done(0xFD, TokenWriter.DoneAttn, 0, 0); break;
                default:
                    if (session == null) { close = true; break; }
                    if ((status & 0x18) != 0) session.Reset(w, (status & 0x10) != 0);
                    session.Handle(type, msg, w);
                    break;
            }
        return w;
    }

    void WritePackets(byte[] data, Action<byte[]> put)
    {
        int max = packetSize - 8, off = 0; byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off); bool last = off + n >= data.Length;
            var p = new byte[n + 8];
            // The SPID bytes stay zero, unlike SQL Server, which puts the session's process id in
            // each packet header.
            p[0] = 0x04; p[1] = (byte)(last ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = id++;
            Array.Copy(data, off, p, 8, n); put(p); off += n;
        } while (off < data.Length);
    }

    // ---------------- SMP (MS-SMP) ----------------
    const byte Syn = 0x01, Ack = 0x02, Fin = 0x04, Data = 0x08;
    const int Window = 4;   // DATA packets a peer may send beyond the last one taken by the reader

    /// <summary>One SMP session: its incoming TDS bytes, and the sequence numbers and windows both ways.</summary>
    sealed class SmpSession(ushort id)
    {
        public readonly ushort Id = id;
        public readonly System.Collections.Concurrent.BlockingCollection<byte[]> In = new();
        public uint SeqForSend, HighWaterForSend = Window, Taken, HighWaterForRecv = Window;
    }

    readonly Dictionary<ushort, SmpSession> smp = new();

    void RunSmp()
    {
        var head = new byte[16]; head[0] = 0x53;
        var reader = new TdsStream(net);
        for (int from = 1; ; from = 0)
        {
            if (!reader.ReadFull(head, from)) return;
            byte flags = head[1];
            ushort sid = BinaryPrimitives.ReadUInt16LittleEndian(head.AsSpan(2));
            int len = BinaryPrimitives.ReadInt32LittleEndian(head.AsSpan(4));
            uint seq = BinaryPrimitives.ReadUInt32LittleEndian(head.AsSpan(8)), wndw = BinaryPrimitives.ReadUInt32LittleEndian(head.AsSpan(12));
            var body = new byte[len - 16];
            if (!reader.ReadFull(body)) return;
            SmpSession s;
            lock (smp)
            {
                if (flags == Syn)
                {
                    s = smp[sid] = new SmpSession(sid) { HighWaterForSend = wndw };
                    new Thread(() => ServeSmp(s)) { IsBackground = true }.Start();
                    continue;
                }
                if (!smp.TryGetValue(sid, out s)) continue;
                s.HighWaterForSend = wndw;
                Monitor.PulseAll(smp);
            }
            if (flags == Data) s.In.Add(body);
            else if (flags == Fin) { s.In.CompleteAdding(); lock (smp) smp.Remove(sid); }
        }
    }

    /// <summary>The TDS request loop of one SMP session.</summary>
    void ServeSmp(SmpSession s)
    {
        try
        {
            var tds = new TdsStream(new SmpReadStream(s, this));
            while (true)
            {
                var (type, status, msg) = tds.ReadMessage();
                if (msg == null) return;
                var w = Reply(type, status, msg, out bool close);
                WritePackets(w.Ms.ToArray(), p => SendSmp(s, Data, p));
                if (close) { Close(); return; }
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or InvalidOperationException) { }
        catch (Exception e) { Console.Error.WriteLine("SMP session: " + e); Close(); }
    }

    /// <summary>Sends one SMP packet; a DATA packet waits until the peer's window lets it go.</summary>
    void SendSmp(SmpSession s, byte flags, byte[] payload)
    {
        var p = new byte[16 + payload.Length];
        lock (smp)
        {
            if (flags == Data)
            {
                while (s.SeqForSend + 1 > s.HighWaterForSend && closed == 0) Monitor.Wait(smp, 1000);
                if (closed != 0) throw new IOException("closed");
                s.SeqForSend++;
            }
            p[0] = 0x53; p[1] = flags;
            BinaryPrimitives.WriteUInt16LittleEndian(p.AsSpan(2), s.Id);
            BinaryPrimitives.WriteInt32LittleEndian(p.AsSpan(4), p.Length);
            BinaryPrimitives.WriteUInt32LittleEndian(p.AsSpan(8), s.SeqForSend);
            BinaryPrimitives.WriteUInt32LittleEndian(p.AsSpan(12), s.HighWaterForRecv);
        }
        payload.CopyTo(p, 16);
        lock (net) net.Write(p);
    }

    /// <summary>The bytes of one SMP session's DATA packets as a stream; each packet taken opens the window by one.</summary>
    sealed class SmpReadStream(SmpSession s, TdsConnection c) : Stream
    {
        byte[] cur = []; int pos;
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (pos == cur.Length)
            {
                if (!s.In.TryTake(out cur, Timeout.Infinite)) return 0;
                pos = 0;
                lock (c.smp) s.HighWaterForRecv = ++s.Taken + Window;
                c.SendSmp(s, Ack, []);
            }
            int n = Math.Min(count, cur.Length - pos);
            Array.Copy(cur, pos, buffer, offset, n); pos += n;
            return n;
        }
        public override bool CanRead => true; public override bool CanSeek => false; public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long o, SeekOrigin so) => throw new NotSupportedException();
        public override void SetLength(long v) => throw new NotSupportedException();
        public override void Write(byte[] b, int o, int n) => throw new NotSupportedException();
    }

    // ---------------- login ----------------
    void PreLogin(byte[] m, TokenWriter w)
    {
        // the client's MARS option (token 4) is answered as asked
        byte marsAsked = 0;
        for (int i = 0; i + 5 <= m.Length && m[i] != 0xFF; i += 5)
            if (m[i] == 4 && (m[i + 3] << 8 | m[i + 4]) >= 1) marsAsked = m[m[i + 1] << 8 | m[i + 2]];
        mars = marsAsked == 1;
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, then the terminator
        byte[][] opts = [[16, 0, 0x10, 0x04, 0, 0], [2], [0], [], [marsAsked]];
        byte[] ids = [0, 1, 2, 3, 4];
        int off = ids.Length * 5 + 1;
        for (int i = 0; i < ids.Length; i++)
        {
            w.U8(ids[i]); w.U8(off >> 8); w.U8(off & 0xFF); w.U8(opts[i].Length >> 8); w.U8(opts[i].Length & 0xFF); off += opts[i].Length;
        }
        w.U8(0xFF);
        foreach (var o in opts) w.Raw(o);
    }

    /// <summary>The one login's password: SQLSTANDIN_PASSWORD, or "x" as the settings' connection strings give it.</summary>
    static readonly string Password = Environment.GetEnvironmentVariable("SQLSTANDIN_PASSWORD") ?? "x";

    bool Login(byte[] m, TokenWriter w)
    {
        var r = new TdsReader(m);
        r.Pos = 8; int size = r.I32();
        string Str(int at) { r.Pos = at; int ib = r.U16(), cch = r.U16(); r.Pos = ib; return r.Ucs2(cch); }
        string user = Str(40), db = Str(68);
        // An empty database falls back to master; SQL Server uses the login's default database.
        if (string.IsNullOrEmpty(db)) db = "master";
        // LOGIN7 sends the password with each byte's nibbles swapped and XORed with 0xA5
        string password = new(Str(44).Select(c => (char)(((c ^ 0xA5A5) & 0x0F0F) << 4 | ((c ^ 0xA5A5) & 0xF0F0) >> 4)).ToArray());
        // Only the password is checked, so any user name logs in; SQL Server checks the pair
        // against its logins.
        if (password != Password)
        {
            w.Message(true, 18456, 1, 14, $"Login failed for user '{user}'.");
            w.Done(0xFD, TokenWriter.DoneError, 0, 0);
            return false;
        }
        var name = engine.FindDatabase(db);
        if (name == null)
        {
            w.Message(true, 4060, 1, 11, $"Cannot open database \"{db}\" requested by the login. The login failed.");
            w.Message(true, 18456, 1, 14, $"Login failed for user '{user}'.");
            w.Done(0xFD, TokenWriter.DoneError, 0, 0);
            return false;
        }
        if (size is >= 512 and <= 32767) packetSize = size;
        session = new Session(engine, name) { Kill = () => socket.Dispose() };
        w.EnvChange(1, name, "master");
        w.Message(false, 5701, 2, 0, $"Changed database context to '{name}'.");
        w.EnvChangeBytes(7, TokenWriter.Collation, []);
        w.EnvChange(2, "us_english", "");
        w.EnvChange(4, packetSize.ToString(), "4096");
        w.LoginAck();
        // Only GLOBALTRANSACTIONS is acknowledged, and only when asked; other requested features
        // get no acknowledgement here.
        if (AskedFeatures(m).Contains(0x05)) { w.U8(0xAE); w.U8(0x05); w.I32(1); w.U8(1); w.U8(0xFF); }   // GLOBALTRANSACTIONS, enabled
        w.Done(0xFD, 0, 0, 0);
        return true;
    }

    /// <summary>The feature ids of LOGIN7's FeatureExt block.</summary>
    static List<byte> AskedFeatures(byte[] m)
    {
        var ids = new List<byte>();
        if ((m[27] & 0x10) == 0) return ids;
        int at = BinaryPrimitives.ReadUInt16LittleEndian(m.AsSpan(56));
        if (BinaryPrimitives.ReadUInt16LittleEndian(m.AsSpan(58)) < 4) return ids;
        for (int i = BinaryPrimitives.ReadInt32LittleEndian(m.AsSpan(at)); i < m.Length && m[i] != 0xFF; i += 5 + BinaryPrimitives.ReadInt32LittleEndian(m.AsSpan(i + 1)))
            ids.Add(m[i]);
        return ids;
    }
}

/// <summary>Reads TDS packets from a stream and joins them into messages.</summary>
sealed class TdsStream(Stream net)
{
    public (byte, byte, byte[]) ReadMessage(byte? firstByte = null)
    {
        var ms = new MemoryStream(); byte type = 0, first = 0; bool start = true;
        var head = new byte[8];
        while (true)
        {
            int from = 0;
            if (firstByte is byte fb) { head[0] = fb; from = 1; firstByte = null; }
            if (!ReadFull(head, from)) return (0, 0, null);
            int len = head[2] << 8 | head[3];
            var body = new byte[len - 8];
            if (!ReadFull(body)) return (0, 0, null);
            if (start) { type = head[0]; first = head[1]; start = false; }
            ms.Write(body);
            if ((head[1] & 1) != 0) return (type, first, ms.ToArray());
        }
    }

    public bool ReadFull(byte[] b, int from = 0)
    {
        for (int off = from; off < b.Length;) { int n = net.Read(b, off, b.Length - off); if (n <= 0) return false; off += n; }
        return true;
    }
}
