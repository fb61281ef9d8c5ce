// Part of the SQL Server stand-in (stand-in for Microsoft SQL Server, which cannot be had here).
// Global transactions: one transaction over several connections without MSDTC, as SqlClient promotes a
// TransactionScope when the server acknowledges the GLOBALTRANSACTIONS feature at login (MS-TDS).
namespace SqlServerStandIn;

/// <summary>A promoted transaction: the session that promoted it and the sessions that joined it by its token.</summary>
sealed class GlobalTx
{
    public Guid Id = Guid.NewGuid();
    public byte[] Token;
    public readonly List<Session> Sessions = new();
}

sealed partial class Session
{
    public GlobalTx Global;
    long endedDesc;   // a transaction ended by another session, told to this session's client with its next reply

    /// <summary>TM_PROMOTE_XACT: makes the session's transaction global and answers its token (PROMOTE TRANSACTION ENVCHANGE).</summary>
    void Promote()
    {
        if (TranCount == 0) throw new SqlError(3902, "There is no transaction to promote.");
        if (Global == null)
        {
            Global = new GlobalTx();
            // token: a 4-byte version, then the transaction's GUID
            Global.Token = [1, 0, 0, 0, .. Global.Id.ToByteArray()];
            Global.Sessions.Add(this);
            Engine.GlobalTxs[Convert.ToHexString(Global.Token)] = Global;
        }
        Out.EnvChangeLong(15, Global.Token);
    }

    /// <summary>TM_PROPAGATE_XACT: joins the global transaction the token names; the session then works in that
    /// transaction's SQLite connection, so its reads see the transaction's writes and its writes end with it.</summary>
    void Join(byte[] token)
    {
        if (token.Length == 0) { Defect(); return; }
        if (!Engine.GlobalTxs.TryGetValue(Convert.ToHexString(token), out var g))
            throw new SqlError(8504, "The transaction token names no active transaction.");
        if (TranCount > 0) throw new SqlError(3910, "Transaction context in use by another session.");
        lock (g)
        {
            var root = g.Sessions[0];
            if (sqliteTx) Sql("ROLLBACK");
            store = root.own;
            cache.Clear();
            g.Sessions.Add(this);
            Global = g;
        }
        TranCount = 1;
        txDesc = Interlocked.Increment(ref txCounter);
        Out.EnvChangeBytes(11, BitConverter.GetBytes(txDesc), []);
    }

    /// <summary>An empty TM_PROPAGATE_XACT token: the client takes the connection out of its transaction (as a pooled
    /// connection is when it is used again); a session still in a global transaction it joined leaves it.</summary>
    void Defect()
    {
        var g = Global;
        if (g == null) return;
        if (g.Sessions[0] == this) throw new SqlError(3910, "The session that promoted the transaction cannot leave it.");
        lock (g)
        {
            g.Sessions.Remove(this);
            TranCount = 0; Global = null; store = own; cache.Clear();
            Engine.ReleaseAll(this, true);
        }
    }

    /// <summary>Commits or rolls back a global transaction in every session in it.</summary>
    void EndGlobal(bool commit)
    {
        var g = Global;
        lock (g)
        {
            Engine.GlobalTxs.TryRemove(Convert.ToHexString(g.Token), out _);
            var root = g.Sessions[0];
            Exception failed = null;
            try { root.EndSqliteTx(commit); } catch (Exception e) { failed = e; }
            foreach (var s in g.Sessions)
            {
                s.TranCount = 0; s.Global = null;
                s.store = s.own; s.cache.Clear();
                Engine.ReleaseAll(s, true);
                if (s != this) s.endedDesc = s.txDesc;
            }
            Out.EnvChangeBytes(commit ? 9 : 10, [], BitConverter.GetBytes(txDesc));
            if (failed != null) throw failed;
        }
    }

    /// <summary>TRANSACTION ENDED ENVCHANGE for a transaction another session ended.</summary>
    void TellEnded(TokenWriter w)
    {
        if (endedDesc == 0) return;
        w.EnvChangeBytes(17, [], BitConverter.GetBytes(endedDesc));
        endedDesc = 0;
    }
}
