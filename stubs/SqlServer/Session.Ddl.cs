// Part of the SQL Server stand-in (stand-in for Microsoft SQL Server, which cannot be had here).
// Data definition: databases, schemas, tables (rebuilt in SQLite when altered), indexes, views and procedures.
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

sealed partial class Session
{
    static string Q(string s) => Catalog.Q(s);
    static SqlError Exists(string name) => new(2714, $"There is already an object named '{name}' in the database.");

    void Ddl(TSqlStatement st, Frame f)
    {
        switch (st)
        {
            case CreateTableStatement ct:
                {
                    var so = ct.SchemaObjectName; string name = so.BaseIdentifier.Value;
                    var def = TableFromDefinition(ct.Definition, so.SchemaIdentifier?.Value ?? "dbo", name, name.StartsWith('#'));
                    if (def.Temp) CreateTempTable(def, f); else CreateTable(def, DbOf(so.DatabaseIdentifier?.Value, f));
                    break;
                }
            case DropTableStatement dt:
                foreach (var so in dt.Objects)
                {
                    string name = so.BaseIdentifier.Value;
                    if (name.StartsWith('#'))
                    {
                        if (temps.ContainsKey(name)) DropTemp(name);
                        else if (!dt.IsIfExists) throw new SqlError(3701, $"Cannot drop the table '{name}', because it does not exist or you do not have permission.");
                        continue;
                    }
                    string db = DbOf(so.DatabaseIdentifier?.Value, f);
                    var def = Table(db, so.SchemaIdentifier?.Value, name);
                    if (def == null)
                    {
                        if (dt.IsIfExists) continue;
                        throw new SqlError(3701, $"Cannot drop the table '{name}', because it does not exist or you do not have permission.");
                    }
                    var p = Prefix(db);
                    Atomic(() =>
                    {
                        // A table still referenced by a foreign key is dropped anyway, whereas SQL
                        // Server refuses the drop.
                        Sql($"DROP TABLE {p}{Q(def.SqliteName)}");
                        Sql($"DELETE FROM {p}__objects WHERE id = {def.Id}");
                    });
                    Invalidate();
                }
                break;
            case AlterTableAddTableElementStatement add:
                Alter(add.SchemaObjectName, f, def =>
                {
                    var extra = TableFromDefinition(add.Definition, def.Schema, def.Name, def.Temp, def);
                    foreach (var c in extra.Columns)
                    {
                        if (def.Column(c.Name) != null) throw new SqlError(2705, $"Column names in each table must be unique. Column name '{c.Name}' in table '{def.Name}' is specified more than once.");
                        def.Columns.Add(c);
                    }
                    foreach (var k in extra.Constraints)
                    {
                        // An existing default on the column is silently replaced, whereas SQL
                        // Server raises error 1781 when a column already has a default bound to
                        // it.
                        if (k.Kind == "DF") { def.Column(k.Columns[0]).Default = k.Check; def.Column(k.Columns[0]).DefaultName = k.Name; continue; }
                        if (k.Kind == "PK" && def.Pk != null) throw new SqlError(1779, $"Table '{def.Name}' already has a primary key defined on it.");
                        if (k.Kind == "PK") foreach (var c in k.Columns) def.Column(c).Nullable = false;
                        def.Constraints.Add(k);
                    }
                    return extra.Columns.Count > 0 || extra.Constraints.Any(k => k.Kind != "FK");
                });
                break;
            case AlterTableDropTableElementStatement drop:
                Alter(drop.SchemaObjectName, f, def =>
                {
                    foreach (var el in drop.AlterTableDropTableElements)
                    {
                        string n = el.Name.Value;
                        bool gone = el.TableElementType == TableElementType.Column
                            ? def.Columns.RemoveAll(c => c.Name.Equals(n, StringComparison.OrdinalIgnoreCase)) > 0
                            : def.Constraints.RemoveAll(k => k.Name.Equals(n, StringComparison.OrdinalIgnoreCase)) > 0;
                        if (!gone && el.TableElementType != TableElementType.Column)
                            foreach (var c in def.Columns.Where(c => (c.DefaultName ?? "").Equals(n, StringComparison.OrdinalIgnoreCase))) { c.Default = null; c.DefaultName = null; gone = true; }
                        if (!gone && !el.IsIfExists)
                            throw new SqlError(el.TableElementType == TableElementType.Column ? 4924 : 3728,
                                el.TableElementType == TableElementType.Column ? $"ALTER TABLE DROP COLUMN failed because column '{n}' does not exist in table '{def.Name}'." : $"'{n}' is not a constraint.");
                        if (el.TableElementType == TableElementType.Column)
                        {
                            // Indexes and constraints on a dropped column are removed with it
                            // here, whereas SQL Server refuses to drop a column they depend on.
                            def.Indexes.RemoveAll(ix => ix.Columns.Any(c => c.Equals(n, StringComparison.OrdinalIgnoreCase)));
                            def.Constraints.RemoveAll(k => k.Columns.Any(c => c.Equals(n, StringComparison.OrdinalIgnoreCase)));
                        }
                    }
                    return true;
                });
                break;
            case AlterTableAlterColumnStatement ac:
                Alter(ac.SchemaObjectName, f, def =>
                {
                    var c = def.Column(ac.ColumnIdentifier.Value) ?? throw new SqlError(4924, $"ALTER TABLE ALTER COLUMN failed because column '{ac.ColumnIdentifier.Value}' does not exist in table '{def.Name}'.");
                    if (ac.DataType != null) c.Type = Translator.TypeOf(ac.DataType).ToString();
                    c.Nullable = ac.AlterTableAlterColumnOption != AlterTableAlterColumnOption.NotNull;
                    return true;
                });
                break;
            case AlterTableRebuildStatement rb:
                if (IgnoreDup(rb.IndexOptions) is bool ignore) Alter(rb.SchemaObjectName, f, def => { def.IgnoreDupKey = ignore; return false; });
                break;
            // These statements are accepted and change nothing here, whereas SQL Server applies
            // them: constraint and trigger enabling, database options, permissions, statistics and
            // checkpoints.
            case AlterTableSetStatement or AlterTableConstraintModificationStatement or AlterTableTriggerModificationStatement
                or AlterDatabaseSetStatement or AlterDatabaseCollateStatement or GrantStatement or DenyStatement or RevokeStatement
                or UpdateStatisticsStatement or CreateStatisticsStatement or CheckpointStatement:
                break;
            case CreateIndexStatement ci:
                {
                    var db = DbOf(ci.OnName.DatabaseIdentifier?.Value, f);
                    var def = Lookup(ci.OnName, db);
                    if (def.Indexes.Any(i => i.Name.Equals(ci.Name.Value, StringComparison.OrdinalIgnoreCase)))
                        throw new SqlError(1913, $"The operation failed because an index or statistics with name '{ci.Name.Value}' already exists on table '{def.Name}'.");
                    // Only column names are kept, so ASC or DESC order is dropped and INCLUDE
                    // columns and clustering are not read, unlike in SQL Server.
                    var ix = new IndexDef { Name = ci.Name.Value, Unique = ci.Unique, Columns = ci.Columns.Select(c => c.Column.MultiPartIdentifier.Identifiers[^1].Value).ToList() };
                    if (ci.FilterPredicate != null) ix.Where = Bare(def, f).Bool(ci.FilterPredicate);
                    def = def.Clone(); def.Id = Lookup(ci.OnName, db).Id;
                    def.Indexes.Add(ix);
                    if (IgnoreDup(ci.IndexOptions) == true) def.IgnoreDupKey = true;
                    var p = def.Temp ? "temp." : Prefix(db);
                    Atomic(() =>
                    {
                        Sql(Catalog.IndexAndTriggerSql(new TableDef { Name = def.Name, Schema = def.Schema, Temp = def.Temp, Indexes = [ix] }, p)[0]);
                        SaveDef(def, db);
                    });
                    break;
                }
            case DropIndexStatement di:
                foreach (var cl in di.DropIndexClauses)
                {
                    string ixName; SchemaObjectName on;
                    if (cl is DropIndexClause d) { ixName = d.Index.Value; on = d.Object; }
                    else if (cl is BackwardsCompatibleDropIndexClause b)
                    {
                        var ids = b.Index.Identifiers; ixName = ids[^1].Value;
                        on = new SchemaObjectName(); foreach (var i in ids.Take(ids.Count - 1)) on.Identifiers.Add(i);
                    }
                    else throw new SqlError(40000, "The SQL Server stand-in does not support this DROP INDEX form.");
                    var db = DbOf(on.DatabaseIdentifier?.Value, f);
                    var def = Lookup(on, db).Clone(); def.Id = Lookup(on, db).Id;
                    if (def.Indexes.RemoveAll(i => i.Name.Equals(ixName, StringComparison.OrdinalIgnoreCase)) == 0)
                    {
                        if (di.IsIfExists) continue;
                        throw new SqlError(3701, $"Cannot drop the index '{def.Name}.{ixName}', because it does not exist or you do not have permission.");
                    }
                    var p = def.Temp ? "temp." : Prefix(db);
                    Atomic(() => { Sql($"DROP INDEX {p}{Q(def.SqliteName + "." + ixName)}"); SaveDef(def, db); });
                }
                break;
            case CreateSchemaStatement cs:
                {
                    // Only the name is recorded; schema elements and AUTHORIZATION in CREATE
                    // SCHEMA are not read, whereas SQL Server creates those elements with the
                    // schema.
                    var p = Prefix(f.Db);
                    if (Schemas(f.Db).Any(s => s.Name.Equals(cs.Name.Value, StringComparison.OrdinalIgnoreCase))) throw Exists(cs.Name.Value);
                    BeforeWrite();
                    Sql($"INSERT INTO {p}__schemas(id, name) SELECT max(max(id) + 1, 5), @n FROM {p}__schemas", new() { ["@n"] = cs.Name.Value });
                    Invalidate();
                    break;
                }
            case DropSchemaStatement ds:
                // A missing schema raises no error and a schema still holding objects is removed
                // anyway; SQL Server raises an error in both cases.
                BeforeWrite();
                Sql($"DELETE FROM {Prefix(f.Db)}__schemas WHERE name = @n", new() { ["@n"] = ds.Schema.BaseIdentifier.Value });
                Invalidate();
                break;
            case ProcedureStatementBody pb:
                {
                    var so = pb.ProcedureReference.Name; string db = DbOf(so.DatabaseIdentifier?.Value, f), schema = so.SchemaIdentifier?.Value ?? "dbo", name = so.BaseIdentifier.Value;
                    var old = Proc(db, schema, name);
                    if (pb is CreateProcedureStatement && old != null) throw Exists(name);
                    if (pb is AlterProcedureStatement && old == null) throw new SqlError(208, $"Invalid object name '{name}'.");
                    var text = TextOf(st);
                    var p = Prefix(db);
                    BeforeWrite();
                    if (old != null) Sql($"UPDATE {p}__objects SET definition = @t WHERE id = {old.Id}", new() { ["@t"] = text });
                    else Sql($"INSERT INTO {p}__objects(schema, name, type, definition, created) VALUES (@s, @n, 'P', @t, datetime('now'))", new() { ["@s"] = schema, ["@n"] = name, ["@t"] = text });
                    Invalidate();
                    break;
                }
            case DropProcedureStatement dp:
                foreach (var so in dp.Objects)
                {
                    var db = DbOf(so.DatabaseIdentifier?.Value, f);
                    var old = Proc(db, so.SchemaIdentifier?.Value, so.BaseIdentifier.Value);
                    if (old == null)
                    {
                        if (dp.IsIfExists) continue;
                        throw new SqlError(3701, $"Cannot drop the procedure '{so.BaseIdentifier.Value}', because it does not exist or you do not have permission.");
                    }
                    BeforeWrite();
                    Sql($"DELETE FROM {Prefix(db)}__objects WHERE id = {old.Id}");
                    Invalidate();
                }
                break;
            case ViewStatementBody vb:
                {
                    var so = vb.SchemaObjectName; string db = DbOf(so.DatabaseIdentifier?.Value, f), schema = so.SchemaIdentifier?.Value ?? "dbo", name = so.BaseIdentifier.Value;
                    var old = Table(db, schema, name);
                    // ALTER VIEW on a view that does not exist creates it here, whereas SQL Server
                    // raises error 208.
                    if (vb is CreateViewStatement && old != null) throw Exists(name);
                    var t = new Translator(this, new Frame { Db = f.Db });
                    var sql = t.Select(vb.SelectStatement, out var cols);
                    if (vb.Columns.Count > 0) cols = cols.Select((c, i) => new Col(vb.Columns[i].Value, c.Type)).ToList();
                    var def = new TableDef { Schema = schema, Name = name, View = true, Columns = cols.Select(c => new ColumnDef { Name = c.Name, Type = (c.Type ?? SqlType.NVarMax).ToString() }).ToList() };
                    var p = Prefix(db);
                    Atomic(() =>
                    {
                        if (old != null) { Sql($"DROP VIEW {p}{Q(old.SqliteName)}"); Sql($"DELETE FROM {p}__objects WHERE id = {old.Id}"); }
                        Sql($"CREATE VIEW {p}{Q(def.SqliteName)} AS {sql}");
                        Sql($"INSERT INTO {p}__objects(schema, name, type, definition, created) VALUES (@s, @n, 'V', @d, datetime('now'))", new() { ["@s"] = schema, ["@n"] = name, ["@d"] = Catalog.Json(def) });
                    });
                    Invalidate();
                    break;
                }
            case DropViewStatement dv:
                foreach (var so in dv.Objects)
                {
                    var db = DbOf(so.DatabaseIdentifier?.Value, f);
                    var old = Table(db, so.SchemaIdentifier?.Value, so.BaseIdentifier.Value);
                    if (old == null || !old.View)
                    {
                        if (dv.IsIfExists) continue;
                        throw new SqlError(3701, $"Cannot drop the view '{so.BaseIdentifier.Value}', because it does not exist or you do not have permission.");
                    }
                    var p = Prefix(db);
                    Atomic(() => { Sql($"DROP VIEW {p}{Q(old.SqliteName)}"); Sql($"DELETE FROM {p}__objects WHERE id = {old.Id}"); });
                    Invalidate();
                }
                break;
            case TruncateTableStatement tt:
                {
                    var db = DbOf(tt.TableName.DatabaseIdentifier?.Value, f);
                    var def = Lookup(tt.TableName, db);
                    var p = def.Temp ? "temp." : Prefix(db);
                    // A table referenced by a foreign key is truncated anyway, whereas SQL Server
                    // refuses to truncate it.
                    Atomic(() =>
                    {
                        Sql($"DELETE FROM {p}{Q(def.SqliteName)}");
                        if (!def.Temp) Sql($"DELETE FROM {p}sqlite_sequence WHERE name = @n", new() { ["@n"] = def.SqliteName });
                    });
                    break;
                }
            case CreateDatabaseStatement cd:
                if (TranCount > 0) throw new SqlError(226, "CREATE DATABASE statement not allowed within multi-statement transaction.");
                Engine.CreateDatabase(cd.DatabaseName.Value);
                break;
            case DropDatabaseStatement dd:
                foreach (var id in dd.Databases)
                {
                    if (Engine.FindDatabase(id.Value) == null && dd.IsIfExists) continue;
                    if (id.Value.Equals(Db, StringComparison.OrdinalIgnoreCase)) throw new SqlError(3702, $"Cannot drop database \"{id.Value}\" because it is currently in use.");
                    if (attached.Remove(id.Value, out var alias)) Sql($"DETACH DATABASE {Q(alias)}");
                    Engine.DropDatabase(id.Value);
                }
                break;
            case AlterDatabaseModifyNameStatement mn:
                if (attached.Remove(mn.DatabaseName.Value, out var al)) Sql($"DETACH DATABASE {Q(al)}");
                Engine.RenameDatabase(mn.DatabaseName.Value, mn.NewDatabaseName.Value);
                break;
            default:
                throw new SqlError(40000, $"The SQL Server stand-in does not support the statement {st.GetType().Name.Replace("Statement", "")}: {Shorten(TextOf(st))}");
        }
    }

    static bool? IgnoreDup(IList<IndexOption> options) =>
        options.OfType<IndexStateOption>().Where(o => o.OptionKind == IndexOptionKind.IgnoreDupKey).Select(o => (bool?)(o.OptionState == OptionState.On)).FirstOrDefault();

    static string Shorten(string s) => s.Length > 400 ? s[..400] + "..." : s;
    public static string TextOf(TSqlFragment f) =>
        string.Concat(Enumerable.Range(f.FirstTokenIndex, f.LastTokenIndex - f.FirstTokenIndex + 1).Select(i => f.ScriptTokenStream[i].Text));

    TableDef Lookup(SchemaObjectName so, string db)
    {
        string name = so.BaseIdentifier.Value;
        var def = name.StartsWith('#') ? TempTable(name) : Table(db, so.SchemaIdentifier?.Value, name);
        return def ?? throw new SqlError(4902, $"Cannot find the object \"{name}\" because it does not exist or you do not have permissions.");
    }

    /// <summary>A translator that reads a table's columns without qualification (defaults, checks, index filters).</summary>
    Translator Bare(TableDef def, Frame f)
    {
        var t = new Translator(this, f ?? new Frame());
        t.AddSource(new Src { Alias = def.Name, Out = null, Cols = def.Cols, Def = def });
        return t;
    }

    public TableDef TableFromDefinition(TableDefinition td, string schema, string name, bool temp, TableDef existing = null)
    {
        var def = new TableDef { Schema = schema, Name = name, Temp = temp };
        var all = new TableDef { Columns = (existing?.Columns ?? []).ToList() };
        string tname = name.TrimStart('#', '@');
        foreach (var cd in td.ColumnDefinitions)
        {
            if (cd.ComputedColumnExpression != null) throw new SqlError(40000, "The SQL Server stand-in does not support computed columns.");
            var t = Translator.TypeOf(cd.DataType);
            var c = new ColumnDef { Name = cd.ColumnIdentifier.Value, Type = t.ToString(), Identity = cd.IdentityOptions != null };
            // Only the identity seed is read; an increment other than 1 is not, whereas SQL Server
            // steps identity values by it.
            if (cd.IdentityOptions?.IdentitySeed != null) c.Seed = Convert.ToInt64(Eval(cd.IdentityOptions.IdentitySeed, new Frame(), out _));
            if (cd.DataType is SqlDataTypeReference { SqlDataTypeOption: SqlDataTypeOption.Rowversion or SqlDataTypeOption.Timestamp })
                throw new SqlError(40000, "The SQL Server stand-in does not support rowversion columns.");
            def.Columns.Add(c); all.Columns.Add(c);
            foreach (var k in cd.Constraints)
                switch (k)
                {
                    case NullableConstraintDefinition n: c.Nullable = n.Nullable; break;
                    case UniqueConstraintDefinition u:
                        // An unnamed constraint gets a fixed name from table and column, whereas
                        // SQL Server appends a generated hexadecimal suffix to such names.
                        def.Constraints.Add(new ConstraintDef { Name = u.ConstraintIdentifier?.Value ?? $"{(u.IsPrimaryKey ? "PK" : "UQ")}__{tname}__{c.Name}", Kind = u.IsPrimaryKey ? "PK" : "UQ", Columns = [c.Name] });
                        break;
                    case ForeignKeyConstraintDefinition fk: def.Constraints.Add(Fk(fk, [c.Name], tname, schema)); break;
                    case CheckConstraintDefinition ck:
                        def.Constraints.Add(new ConstraintDef { Name = ck.ConstraintIdentifier?.Value ?? $"CK__{tname}__{c.Name}", Kind = "CK", Check = Bare(all, null).Bool(ck.CheckCondition) });
                        break;
                }
            if (cd.DefaultConstraint != null)
            {
                c.Default = new Translator(this, new Frame()).Expr(cd.DefaultConstraint.Expression).S;
                c.DefaultName = cd.DefaultConstraint.ConstraintIdentifier?.Value ?? $"DF__{tname}__{c.Name}";
            }
        }
        foreach (var k in td.TableConstraints)
            switch (k)
            {
                case UniqueConstraintDefinition u:
                    def.Constraints.Add(new ConstraintDef
                    {
                        Name = u.ConstraintIdentifier?.Value ?? $"{(u.IsPrimaryKey ? "PK" : "UQ")}__{tname}", Kind = u.IsPrimaryKey ? "PK" : "UQ",
                        Columns = u.Columns.Select(c => c.Column.MultiPartIdentifier.Identifiers[^1].Value).ToList()
                    });
                    break;
                case ForeignKeyConstraintDefinition fk: def.Constraints.Add(Fk(fk, fk.Columns.Select(c => c.Value).ToList(), tname, schema)); break;
                case CheckConstraintDefinition ck:
                    def.Constraints.Add(new ConstraintDef { Name = ck.ConstraintIdentifier?.Value ?? $"CK__{tname}", Kind = "CK", Check = Bare(all, null).Bool(ck.CheckCondition) });
                    break;
                case DefaultConstraintDefinition dc:
                    def.Constraints.Add(new ConstraintDef { Name = dc.ConstraintIdentifier?.Value ?? $"DF__{tname}__{dc.Column.Value}", Kind = "DF", Columns = [dc.Column.Value], Check = new Translator(this, new Frame()).Expr(dc.Expression).S });
                    break;
            }
        if (td.Indexes.Count > 0) throw new SqlError(40000, "The SQL Server stand-in does not support inline index definitions.");
        foreach (var pk in def.Constraints.Where(k => k.Kind == "PK"))
            foreach (var cn in pk.Columns) { var c = def.Column(cn); if (c != null) c.Nullable = false; }
        return def;
    }

    ConstraintDef Fk(ForeignKeyConstraintDefinition fk, List<string> cols, string tname, string schema)
    {
        var r = fk.ReferenceTableName;
        var refCols = fk.ReferencedTableColumns.Select(c => c.Value).ToList();
        var refStored = Catalog.Stored(r.SchemaIdentifier?.Value ?? "dbo", r.BaseIdentifier.Value);
        // The referenced table is not checked to exist, and without referenced columns or a
        // primary key found the referencing columns' own names are used; SQL Server rejects both.
        if (refCols.Count == 0) refCols = Table(null, r.SchemaIdentifier?.Value, r.BaseIdentifier.Value)?.Pk?.Columns ?? cols;
        // Only ON DELETE CASCADE is read; ON UPDATE actions and SET NULL or SET DEFAULT on delete
        // are not, though SQL Server carries them out.
        return new ConstraintDef
        {
            Name = fk.ConstraintIdentifier?.Value ?? $"FK__{tname}__{string.Join("_", cols)}", Kind = "FK", Columns = cols, RefTable = refStored,
            RefColumns = refCols, CascadeDelete = fk.DeleteAction == DeleteUpdateAction.Cascade
        };
    }

    void CreateTable(TableDef def, string db)
    {
        if (Table(db, def.Schema, def.Name) != null) throw Exists(def.Name);
        if (!Schemas(db).Any(s => s.Name.Equals(def.Schema, StringComparison.OrdinalIgnoreCase)))
            throw new SqlError(2760, $"The specified schema name \"{def.Schema}\" either does not exist or you do not have permission to use it.");
        var p = Prefix(db);
        Atomic(() =>
        {
            Sql($"INSERT INTO {p}__objects(schema, name, type, definition, created) VALUES (@s, @n, 'U', '', datetime('now'))", new() { ["@s"] = def.Schema, ["@n"] = def.Name });
            def.Id = (long)Rows("SELECT last_insert_rowid()")[0][0];
            foreach (var s in Catalog.CreateSql(def, p)) Sql(s);
            if (def.Columns.FirstOrDefault(c => c.Identity && c.Seed != 1) is { } ic)
                Sql($"INSERT INTO {p}sqlite_sequence(name, seq) VALUES (@n, @s)", new() { ["@n"] = def.SqliteName, ["@s"] = ic.Seed - 1 });
            SaveDef(def, db);
        });
    }

    void SaveDef(TableDef def, string db)
    {
        if (def.Temp) { temps[def.Name] = def; return; }
        var p = Prefix(db);
        Sql($"UPDATE {p}__objects SET definition = @d WHERE id = {def.Id}", new() { ["@d"] = Catalog.Json(def) });
        Invalidate();
        foreach (var s in Catalog.CascadeSql(Meta(db).Tables.Values, p)) Sql(s);
    }

    void CreateTempTable(TableDef def, Frame f)
    {
        if (temps.ContainsKey(def.Name)) throw Exists(def.Name);
        foreach (var s in Catalog.CreateSql(def, "temp.")) Sql(s);
        temps[def.Name] = def;
        if (f.InProc || def.Name.StartsWith('@')) f.Temps.Add(def.Name);
    }

    void DropTemp(string name)
    {
        if (!temps.Remove(name, out var def)) return;
        try { Sql($"DROP TABLE IF EXISTS temp.{Q(def.SqliteName)}"); } catch (Microsoft.Data.Sqlite.SqliteException) { }
    }

    /// <summary>Changes a table definition; rebuilds the SQLite table when its shape changed.</summary>
    void Alter(SchemaObjectName so, Frame f, Func<TableDef, bool> change)
    {
        var db = DbOf(so.DatabaseIdentifier?.Value, f);
        var old = Lookup(so, db);
        var def = old.Clone(); def.Id = old.Id;
        bool rebuild = change(def);
        var p = def.Temp ? "temp." : Prefix(db);
        Atomic(() =>
        {
            if (rebuild)
            {
                const string tmp = "__rebuild";
                Sql(Catalog.CreateSql(def, p, tmp)[0]);
                var common = string.Join(", ", def.Columns.Where(c => old.Column(c.Name) != null).Select(c => Q(c.Name)));
                if (common != "") Sql($"INSERT INTO {p}{Q(tmp)} ({common}) SELECT {common} FROM {p}{Q(old.SqliteName)}");
                Sql($"DROP TABLE {p}{Q(old.SqliteName)}");
                Sql($"ALTER TABLE {p}{Q(tmp)} RENAME TO {Q(def.SqliteName)}");
                foreach (var s in Catalog.IndexAndTriggerSql(def, p)) Sql(s);
            }
            SaveDef(def, db);
        });
    }

    void Rename(string obj, string newName, string type)
    {
        var ids = ParseName(obj).Identifiers.Select(i => i.Value).ToList();
        type = type?.ToUpperInvariant();
        if (type == "COLUMN")
        {
            var so = new SchemaObjectName(); foreach (var i in ids.Take(ids.Count - 1)) so.Identifiers.Add(new Identifier { Value = i });
            Alter(so, new Frame(), def =>
            {
                var c = def.Column(ids[^1]) ?? throw new SqlError(15248, $"Either the parameter @objname is ambiguous or the claimed @objtype (COLUMN) is wrong.");
                foreach (var k in def.Constraints) k.Columns = k.Columns.Select(x => x.Equals(c.Name, StringComparison.OrdinalIgnoreCase) ? newName : x).ToList();
                foreach (var ix in def.Indexes) ix.Columns = ix.Columns.Select(x => x.Equals(c.Name, StringComparison.OrdinalIgnoreCase) ? newName : x).ToList();
                Sql($"ALTER TABLE {(def.Temp ? "temp." : "")}{Q(def.SqliteName)} RENAME COLUMN {Q(c.Name)} TO {Q(newName)}");
                c.Name = newName;
                return false;
            });
            return;
        }
        if (type is null or "OBJECT")
        {
            var so = new SchemaObjectName(); foreach (var i in ids) so.Identifiers.Add(new Identifier { Value = i });
            var def = Lookup(so, null);
            var renamed = def.Clone(); renamed.Id = def.Id; renamed.Name = newName;
            Atomic(() =>
            {
                Sql($"ALTER TABLE {Q(def.SqliteName)} RENAME TO {Q(renamed.SqliteName)}");
                Sql($"UPDATE __objects SET name = @n WHERE id = {def.Id}", new() { ["@n"] = newName });
                SaveDef(renamed, null);
            });
            return;
        }
        // Only COLUMN and OBJECT renames exist here; sp_rename in SQL Server also renames indexes,
        // databases, statistics and user data types.
        throw new SqlError(40000, $"The SQL Server stand-in does not support sp_rename of {type}.");
    }
}
