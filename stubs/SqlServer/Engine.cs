// Part of the SQL Server stand-in (stand-in for Microsoft SQL Server, which cannot be had here).
// What all sessions share: the data folder with one SQLite file per database, and the application locks.
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// Each database is one SQLite file in WAL mode in one folder, and master's file is made on first
/// start. Application locks live only in this process's memory.
/// </summary>
sealed class Engine
{
    public readonly string Dir;
    public int SchemaGeneration;   // raised on every DDL, so sessions drop their cached table definitions
    public readonly System.Collections.Concurrent.ConcurrentDictionary<Session, byte> Sessions = new();
    public readonly System.Collections.Concurrent.ConcurrentDictionary<string, GlobalTx> GlobalTxs = new();
    int nextSpid = 51;
    public int NewSpid() => Interlocked.Increment(ref nextSpid);

    public Engine(string dir)
    {
        Dir = Path.GetFullPath(dir);
        Directory.CreateDirectory(Dir);
        if (FindDatabase("master") == null) CreateDatabase("master");
    }

    public string PathOf(string db) => Path.Combine(Dir, db + ".db");

    public List<string> Databases() => Directory.GetFiles(Dir, "*.db").Select(Path.GetFileNameWithoutExtension)
        .OrderBy(n => n.Equals("master", StringComparison.OrdinalIgnoreCase) ? "" : n, StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// tempdb resolves to master's file, not to a database of its own as in SQL Server.
    /// </summary>
    public string FindDatabase(string name) =>
        name.Equals("tempdb", StringComparison.OrdinalIgnoreCase) ? FindDatabase("master")
        : Databases().FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));

    public int DatabaseId(string name)
    {
        int i = Databases().FindIndex(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
        // master gets 1 and the others start at 5, but an id shifts when a database that sorts
        // before it is created or dropped; SQL Server ids stay fixed.
        return i < 0 ? -1 : i == 0 ? 1 : i + 4;
    }

    public static SqliteConnection Open(string path)
    {
        var c = new SqliteConnection($"Data Source={path};Pooling=False;Default Timeout=30");
        c.Open();
        return c;
    }

    public void CreateDatabase(string name)
    {
        lock (this)
        {
            if (FindDatabase(name) != null)
                throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
            using var c = Open(PathOf(name));
            using var cmd = c.CreateCommand();
            cmd.CommandText = "PRAGMA journal_mode=WAL;" + Catalog.MetaDdl;
            cmd.ExecuteNonQuery();
        }
    }

    public void DropDatabase(string name)
    {
        var real = FindDatabase(name) ?? throw new SqlError(3701, $"Cannot drop the database '{name}', because it does not exist or you do not have permission.");
        // as SET SINGLE_USER WITH ROLLBACK IMMEDIATE would: other sessions on the database are cut off
        foreach (var other in Sessions.Keys.Where(x => x.Db.Equals(real, StringComparison.OrdinalIgnoreCase))) other.Kill?.Invoke();
        foreach (var suffix in new[] { "", "-wal", "-shm" }) File.Delete(PathOf(real) + suffix);
        Interlocked.Increment(ref SchemaGeneration);
    }

    public void RenameDatabase(string name, string newName)
    {
        var real = FindDatabase(name) ?? throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
        if (FindDatabase(newName) != null) throw new SqlError(1801, $"Database '{newName}' already exists. Choose a different database name.");
        foreach (var suffix in new[] { "", "-wal", "-shm" })
            if (File.Exists(PathOf(real) + suffix)) File.Move(PathOf(real) + suffix, PathOf(newName) + suffix);
    }

    // ---------------- application locks (sp_getapplock) ----------------
    sealed class AppLock { public readonly Dictionary<(Session, bool), (int Count, bool Exclusive)> Holders = new(); }
    readonly Dictionary<string, AppLock> locks = new();

    /// <summary>Returns 0 (granted), 1 (granted after waiting) or -1 (timed out), as sp_getapplock does.</summary>
    public int GetAppLock(Session s, string resource, string mode, bool txOwner, int timeoutMs)
    {
        // Update and IntentExclusive conflict with every other holder here, unlike SQL Server's
        // lock compatibility. There is no deadlock check, so -3 never comes back.
        bool exclusive = !(mode.Equals("Shared", StringComparison.OrdinalIgnoreCase) || mode.Equals("IntentShared", StringComparison.OrdinalIgnoreCase));
        var deadline = timeoutMs < 0 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(timeoutMs);
        bool waited = false;
        lock (locks)
        {
            while (true)
            {
                if (!locks.TryGetValue(resource, out var l)) locks[resource] = l = new AppLock();
                bool free = l.Holders.All(h => h.Key.Item1 == s || !(exclusive || h.Value.Exclusive));
                if (free)
                {
                    l.Holders.TryGetValue((s, txOwner), out var cur);
                    l.Holders[(s, txOwner)] = (cur.Count + 1, cur.Exclusive || exclusive);
                    return waited ? 1 : 0;
                }
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) return -1;
                waited = true;
                Monitor.Wait(locks, left > TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : left);
            }
        }
    }

    public int ReleaseAppLock(Session s, string resource, bool txOwner)
    {
        lock (locks)
        {
            if (!locks.TryGetValue(resource, out var l) || !l.Holders.TryGetValue((s, txOwner), out var cur)) return -999;
            if (cur.Count > 1) l.Holders[(s, txOwner)] = (cur.Count - 1, cur.Exclusive); else l.Holders.Remove((s, txOwner));
            if (l.Holders.Count == 0) locks.Remove(resource);
            Monitor.PulseAll(locks);
            return 0;
        }
    }

    public void ReleaseAll(Session s, bool txOnly)
    {
        lock (locks)
        {
            foreach (var (name, l) in locks.ToList())
            {
                foreach (var k in l.Holders.Keys.Where(k => k.Item1 == s && (k.Item2 || !txOnly)).ToList()) l.Holders.Remove(k);
                if (l.Holders.Count == 0) locks.Remove(name);
            }
            Monitor.PulseAll(locks);
        }
    }
}
