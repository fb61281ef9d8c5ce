/*
 * Extends the Identity DbContext with the application's tables and serves as persistence for the
 * handlers and middleware shown here. The constructor keeps the host connection string.
 * TrySwitchToTenantDatabase derives a tenant catalog from it, TrySwitchToHostDatabase restores it,
 * and TryRenameTenantDatabase opens its own connection with it, so each of these starts from the
 * host value rather than the current one. OnModelCreating finishes the mapping after the base
 * Identity setup. SaveChangesAsync stamps audit fields on tracked IAuditable entries before the
 * base save.
 */
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Domain.Common.Contracts;
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.Settings;
using JalreTro.Domain.Entities.Settings.IdentitySettings;
using JalreTro.Domain.Entities.WelroNia;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace JalreTro.Infrastructure.Persistence;

/// <summary>
/// String keys and the custom join entities let the Identity tables expose the navigations
/// configured in OnModelCreating.
/// </summary>
public class ApplicationDbContext : IdentityDbContext<ApplicationUser, ApplicationRole, string, ApplicationUserClaim,
    ApplicationUserRole, ApplicationUserLogin, ApplicationRoleClaim, ApplicationUserToken>, IApplicationDbContext
{
    /// <summary>
    /// Captured once at construction, before any switch, so both switch methods and the rename
    /// start from the host value; it is empty when the options carry no connection string.
    /// </summary>
    private readonly string _hostConnectionString;
    /// <summary>
    /// Optional; when it is null, audit stamps fall back to "System".
    /// </summary>
    private readonly IHttpContextAccessor? _httpContextAccessor;

    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options, IHttpContextAccessor? httpContextAccessor = null) : base(options)
    {
        _hostConnectionString = Database.GetConnectionString() ?? string.Empty;
        _httpContextAccessor = httpContextAccessor;
    }

    public DbSet<ApplicationUserAttachment> ApplicationUserAttachments { get; set; }
    public DbSet<ApplicationPermission> ApplicationPermissions { get; set; }
    public DbSet<AcTellaNexObject> AcTellaNexObject { get; set; }
    public DbSet<AcTellaNexObjectModule> AcTellaNexObjectModule { get; set; }
    public DbSet<AcTellaNexObjectSecurity> AcTellaNexObjectSecurity { get; set; }
    public DbSet<AcTellaNexObjectSecurityAs> AcTellaNexObjectSecurityAs { get; set; }
    public DbSet<AcTellaNexObjectType> AcTellaNexObjectType { get; set; }
    public DbSet<AcTellaNexModuleH> AcTellaNexModuleH { get; set; }
    public DbSet<AcTellaNexModuleD> AcTellaNexModuleD { get; set; }
    public DbSet<AcTellaNexUserGroup> AcTellaNexUserGroup { get; set; }
    public DbSet<AcTellaNexUserGroupSecurityAs> AcTellaNexUserGroupSecurityAs { get; set; }
    public DbSet<UserSettings> UserSettings { get; set; }
    public DbSet<PasswordSettings> PasswordSettings { get; set; }
    public DbSet<LockoutSettings> LockoutSettings { get; set; }
    public DbSet<SignInSettings> SignInSettings { get; set; }
    public DbSet<TokenSettings> TokenSettings { get; set; }
    public DbSet<FileStorageSettings> FileStorageSettings { get; set; }
    public DbSet<Tenant> Tenants { get; set; }
    public DbSet<AcGalsaroConfigurations> AcGalsaroConfigurations { get; set; }
    public DbSet<AcLocationConfigurations> AcLocationConfigurations { get; set; }
    public DbSet<AcSmartSEPConfigurations> AcSmartSEPConfigurations { get; set; }
    public DbSet<AcApiEndpoint> AcApiEndpoint { get; set; }
    public DbSet<AcSystemTellaNex> AcSystemTellaNex { get; set; }
    public DbSet<AcSmartUpdaterTellaNex> AcSmartUpdaterTellaNex { get; set; }
    public DbSet<AcSmartUpdaterGalsaro> AcSmartUpdaterGalsaro { get; set; }
    public DbSet<SysAuditLog> SysAuditLogs { get; set; }
    public DbSet<SysAPILog> SysAPILogs { get; set; }
    public DbSet<SysAppLoginLog> SysAppLoginLogs { get; set; }
    public DbSet<SysExceptionErrorLog> SysExceptionErrorLogs { get; set; }
    public DbSet<AcStock> AcStocks { get; set; }
    public DbSet<AcWelroNiaConnections> AcWelroNiaConnections { get; set; }
    public DbSet<AcWelroNiaCusDeliveryOrderD> AcWelroNiaCusDeliveryOrderD { get; set; }
    public DbSet<AcWelroNiaCusDeliveryOrderM> AcWelroNiaCusDeliveryOrderM { get; set; }
    public DbSet<AcWelroNiaStockAdjustmentD> AcWelroNiaStockAdjustmentD { get; set; }
    public DbSet<AcWelroNiaStockAdjustmentM> AcWelroNiaStockAdjustmentM { get; set; }
    public DbSet<AcWelroNiaStockTakeCycle> AcWelroNiaStockTakeCycle { get; set; }
    public DbSet<AcWelroNiaStockTakeCycleD> AcWelroNiaStockTakeCycleD { get; set; }
    public DbSet<AcWelroNiaStockTakeCycleM> AcWelroNiaStockTakeCycleM { get; set; }
    public DbSet<AcWelroNiaStockTakeD> AcWelroNiaStockTakeD { get; set; }
    public DbSet<AcWelroNiaStockTakeM> AcWelroNiaStockTakeM { get; set; }
    public DbSet<AcWelroNiaStockTransferD> AcWelroNiaStockTransferD { get; set; }
    public DbSet<AcWelroNiaStockTransferM> AcWelroNiaStockTransferM { get; set; }
    public DbSet<AcWelroNiaStockTransitD> AcWelroNiaStockTransitD { get; set; }
    public DbSet<AcWelroNiaStockTransitM> AcWelroNiaStockTransitM { get; set; }
    public DbSet<AcWelroNiaSupGoodsReceiveNoteD> AcWelroNiaSupGoodsReceiveNoteD { get; set; }
    public DbSet<AcWelroNiaSupGoodsReceiveNoteM> AcWelroNiaSupGoodsReceiveNoteM { get; set; }
    public DbSet<AcWelroNiaSupGoodsReturnNoteD> AcWelroNiaSupGoodsReturnNoteD { get; set; }
    public DbSet<AcWelroNiaSupGoodsReturnNoteM> AcWelroNiaSupGoodsReturnNoteM { get; set; }
    public DbSet<AcWelroNiaSupPurchaseOrderD> AcWelroNiaSupPurchaseOrderD { get; set; }
    public DbSet<AcWelroNiaSupPurchaseOrderM> AcWelroNiaSupPurchaseOrderM { get; set; }
    public DbSet<AcWelroNiaSupPurchaseReqD> AcWelroNiaSupPurchaseReqD { get; set; }
    public DbSet<AcWelroNiaSupPurchaseReqM> AcWelroNiaSupPurchaseReqM { get; set; }
    public DbSet<AcWelroNiaSupGoodsReceiveRecordD> AcWelroNiaSupGoodsReceiveRecordD { get; set; }
    public DbSet<AcWelroNiaSupGoodsReceiveRecordM> AcWelroNiaSupGoodsReceiveRecordM { get; set; }
    public DbSet<AcWelroNiaSysDocNo> AcWelroNiaSysDocNo { get; set; }
    public DbSet<AcWelroNiaSysBarcodeScanRule> AcWelroNiaSysBarcodeScanRule { get; set; }
    public DbSet<AcWelroNiaSysSettings> AcWelroNiaSysSettings { get; set; }
    public DbSet<AcGalsaroUsers> AcGalsaroUsers { get; set; }
    public DbSet<AcWelroNiaDetailsAuditLog> AcWelroNiaDetailsAuditLogs { get; set; }

    public DbContext Current => this;
    public bool SkipLogging { get; set; }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // The base call must come first, because it builds the Identity model that the lines below
        // adjust.
        base.OnModelCreating(builder);

        // Ties each navigation to the existing UserId column and makes it required, so a user
        // role, claim or attachment is saved only with its owner.
        builder.Entity<ApplicationUser>(b =>
        {
            b.HasMany(u => u.UserRoles).WithOne(ur => ur.User).HasForeignKey(ur => ur.UserId).IsRequired();
            b.HasMany(u => u.Claims).WithOne(c => c.User).HasForeignKey(c => c.UserId).IsRequired();
            b.HasMany(u => u.UserAttachments).WithOne(a => a.User).HasForeignKey(a => a.UserId).IsRequired();
        });
        builder.Entity<ApplicationRole>(b =>
        {
            b.HasMany(r => r.UserRoles).WithOne(ur => ur.Role).HasForeignKey(ur => ur.RoleId).IsRequired();
            b.HasMany(r => r.RoleClaims).WithOne(rc => rc.Role).HasForeignKey(rc => rc.RoleId).IsRequired();
        });
        // Logins and tokens reach their user, but the user has no collection pointing back to
        // them.
        builder.Entity<ApplicationUserLogin>().HasOne(l => l.User).WithMany().HasForeignKey(l => l.UserId);
        builder.Entity<ApplicationUserToken>().HasOne(t => t.User).WithMany().HasForeignKey(t => t.UserId);
        builder.Entity<ApplicationPermission>().HasOne(p => p.Parent).WithMany(p => p.Permissions).HasForeignKey(p => p.ParentId);

        // These key names differ from Id and from the type name plus Id, so EF conventions would
        // not pick them up.
        builder.Entity<AcGalsaroUsers>().HasKey(e => e.AcGalsaroUserLinkID);
        // AcStock rows are unique only by the four columns together, so two rows may share a
        // barcode when any other part differs.
        builder.Entity<AcStock>().HasKey(e => new { e.AcWelroNiaConnectionID, e.AcDYMStockID, e.AcDYMUOMID, e.StockBarcode });
        builder.Entity<AcWelroNiaConnections>().HasKey(e => e.AcWelroNiaConnectionID);
        builder.Entity<AcWelroNiaSysSettings>().HasKey(e => e.AcWelroNiaSysSettingID);
        builder.Entity<AcWelroNiaSysBarcodeScanRule>().HasKey(e => e.AcWelroNiaBarcodeScanRuleID);

        // Every decimal column becomes decimal(18,6), which allows 12 digits before the point and
        // 6 after, so 123456789012.123456 fits.
        foreach (var property in builder.Model.GetEntityTypes().SelectMany(t => t.GetProperties())
                     .Where(p => p.ClrType == typeof(decimal) || p.ClrType == typeof(decimal?)))
            property.SetColumnType("decimal(18,6)");

        // IConcurrencyStamp declares the stamp nullable; rows written by inline SQL leave it out.
        foreach (var property in builder.Model.GetEntityTypes().Where(t => typeof(IConcurrencyStamp).IsAssignableFrom(t.ClrType))
                     .Select(t => t.FindProperty(nameof(IConcurrencyStamp.ConcurrencyStamp))).Where(p => p != null))
            property!.IsNullable = true;

        // IAuditable declares who modified and deleted nullable; rows written by inline SQL leave them out.
        foreach (var property in builder.Model.GetEntityTypes().Where(t => typeof(IAuditable).IsAssignableFrom(t.ClrType))
                     .SelectMany(t => new[] { t.FindProperty(nameof(IAuditable.ModifiedBy)), t.FindProperty(nameof(IAuditable.DeletedBy)) })
                     .Where(p => p != null))
            property!.IsNullable = true;

        // The document uploads write a missing remark as NULL.
        foreach (var property in builder.Model.GetEntityTypes().Select(t => t.FindProperty("Remark")).Where(p => p != null))
            property!.IsNullable = true;

        // Inline inserts of WelroNia documents leave out the columns the entities initialise ("NA", true,
        // 0...): the database gives those columns the entity's initial value as their default.
        foreach (var entityType in builder.Model.GetEntityTypes().Where(t => t.ClrType.Namespace == typeof(AcWelroNiaConnections).Namespace && t.ClrType.GetConstructor(Type.EmptyTypes) != null))
        {
            // Relies on the public parameterless constructor checked in the filter above; the
            // instance exists only to read initial property values.
            var initial = Activator.CreateInstance(entityType.ClrType);
            // Only required columns of these four types get a default, since a nullable column
            // already accepts a missing value.
            foreach (var property in entityType.GetProperties().Where(p => !p.IsKey() && !p.IsNullable && p.PropertyInfo != null
                         && (p.ClrType == typeof(string) || p.ClrType == typeof(bool) || p.ClrType == typeof(int) || p.ClrType == typeof(decimal))))
            {
                var value = property.PropertyInfo!.GetValue(initial);
                // A string the constructor leaves null has no initial value to copy, so its column
                // gets no default.
                if (value == null)
                    continue;
                // Example: a bool initialised to true gives its column a default of true in the
                // schema EF generates.
                property.SetDefaultValue(value);
                // With the sentinel equal to the initial value, EF leaves the column out of its
                // own inserts while the property still holds that value, and the database default
                // fills in the same value. Any other value, such as false for a bool initialised
                // true, is sent.
                property.Sentinel = value;
            }
        }
    }

    /// <summary>
    /// Stamps IAuditable rows: who and when on insert and on update, where the caller left it unset.
    /// </summary>
    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        // Resolved once per save: the accessor's user id, or "System" when there is no accessor or
        // no id.
        var userId = _httpContextAccessor?.GetUserId() ?? "System";
        // Entries runs change detection first by default, so the states reflect edits made since
        // the last save.
        foreach (var entry in ChangeTracker.Entries<IAuditable>())
        {
            if (entry.State == EntityState.Added)
            {
                // Values the caller already set are kept, so an entity saved with CreatedBy
                // "import" keeps it.
                if (string.IsNullOrEmpty(entry.Entity.CreatedBy)) entry.Entity.CreatedBy = userId;
                // An unset CreatedOn, which is default(DateTime), is stamped with the current UTC
                // time.
                if (entry.Entity.CreatedOn == default) entry.Entity.CreatedOn = DateTime.UtcNow;
            }
            else if (entry.State == EntityState.Modified)
            {
                // IsModified is true only when this save already changes that column, so an
                // explicit ModifiedBy is kept and the current user is written otherwise.
                if (!entry.Property(e => e.ModifiedBy).IsModified) entry.Entity.ModifiedBy = userId;
                if (!entry.Property(e => e.ModifiedOn).IsModified) entry.Entity.ModifiedOn = DateTime.UtcNow;
            }
        }
        // DbContext's CancellationToken-only SaveChangesAsync overload routes here, so the saves
        // in the shown handlers and middleware are stamped.
        return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    public async Task<bool> EnsureTenantDatabaseCreated()
    {
        // Creates the database and schema from the model when the database is missing and leaves
        // an existing one as it is; no migrations are applied.
        await Database.EnsureCreatedAsync();
        // Reports whether a connection now succeeds, not whether anything was created.
        return await Database.CanConnectAsync();
    }

    public bool TrySwitchToHostDatabase()
    {
        // Fails when the context was built without a connection string, leaving the current one
        // unchanged.
        if (string.IsNullOrEmpty(_hostConnectionString))
            return false;
        Database.SetConnectionString(_hostConnectionString);
        return true;
    }

    public bool TrySwitchToTenantDatabase(string tenantName)
    {
        if (string.IsNullOrWhiteSpace(tenantName) || string.IsNullOrEmpty(_hostConnectionString))
            return false;
        // Built from the host string, not the current one, so repeated switches never stack
        // suffixes: host catalog "AppDb" and tenant "t1" give "AppDb_t1" each time.
        var builder = new SqlConnectionStringBuilder(_hostConnectionString);
        builder.InitialCatalog = $"{builder.InitialCatalog}_{tenantName}";
        Database.SetConnectionString(builder.ConnectionString);
        return true;
    }

    public async Task<bool> TryRenameTenantDatabase(string currentDbName, string newDbName, CancellationToken cancellationToken)
    {
        try
        {
            // A separate connection on the host string, independent of any switch applied to this
            // context.
            await using var connection = new SqlConnection(_hostConnectionString);
            await connection.OpenAsync(cancellationToken);
            await using var command = connection.CreateCommand();
            // ALTER DATABASE takes no variables for names, so the server builds the statement with
            // QUOTENAME bracketing each name and runs it through EXEC; the names arrive as
            // parameters.
            command.CommandText = "DECLARE @sql nvarchar(max) = N'ALTER DATABASE ' + QUOTENAME(@current) + N' MODIFY NAME = ' + QUOTENAME(@new); EXEC (@sql);";
            command.Parameters.AddWithValue("@current", currentDbName);
            command.Parameters.AddWithValue("@new", newDbName);
            await command.ExecuteNonQueryAsync(cancellationToken);
            return true;
        }
        catch (SqlException)
        {
            return false;
        }
    }
}
