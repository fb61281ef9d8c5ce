/*
 * Defines the data-access contract the application layer depends on instead of a concrete Entity
 * Framework Core context. It exposes settable DbSet properties for identity, access-object
 * security, settings, tenants, system logs and WelroNia stock and supplier documents. It also has
 * members for saving, for reaching the underlying context and database facade, and for switching
 * between host and tenant databases. Several members match DbContext signatures, so a DbContext
 * subclass can implement them with inherited members. It extends IDisposable, so an instance can
 * be disposed through this interface alone.
 */
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.Settings;
using JalreTro.Domain.Entities.Settings.IdentitySettings;
using JalreTro.Domain.Entities.WelroNia;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Storage;

namespace JalreTro.Application.Common.Contracts.Infrastructure.Persistence;

/// <summary>
/// Each DbSet has a public setter. An EF Core DbContext subclass that declares them as
/// auto-properties therefore gets them filled in when the context is constructed.
/// </summary>
public interface IApplicationDbContext : IDisposable
{
    /// <summary>
    /// Identity sets: the usual user, role, join, claim, login and token tables, plus attachment
    /// and permission tables, all typed to this project's identity entities.
    /// </summary>
    public DbSet<JalreTro.Domain.Entities.Identity.ApplicationUser> Users { get; set; }
    public DbSet<JalreTro.Domain.Entities.Identity.ApplicationRole> Roles { get; set; }
    public DbSet<JalreTro.Domain.Entities.Identity.ApplicationUserRole> UserRoles { get; set; }
    public DbSet<JalreTro.Domain.Entities.Identity.ApplicationUserClaim> UserClaims { get; set; }
    public DbSet<JalreTro.Domain.Entities.Identity.ApplicationUserLogin> UserLogins { get; set; }
    public DbSet<JalreTro.Domain.Entities.Identity.ApplicationRoleClaim> RoleClaims { get; set; }
    public DbSet<JalreTro.Domain.Entities.Identity.ApplicationUserToken> UserTokens { get; set; }
    public DbSet<JalreTro.Domain.Entities.Identity.ApplicationUserAttachment> ApplicationUserAttachments { get; set; }
    public DbSet<JalreTro.Domain.Entities.Identity.ApplicationPermission> ApplicationPermissions { get; set; }
    /// <summary>
    /// Sets typed to the AcTellaNex object, module, security and user-group entities, one set per
    /// entity type.
    /// </summary>
    public DbSet<JalreTro.Domain.Entities.AcTellaNexObject> AcTellaNexObject { get; set; }
    public DbSet<JalreTro.Domain.Entities.AcTellaNexObjectModule> AcTellaNexObjectModule { get; set; }
    public DbSet<JalreTro.Domain.Entities.AcTellaNexObjectSecurity> AcTellaNexObjectSecurity { get; set; }
    public DbSet<JalreTro.Domain.Entities.AcTellaNexObjectSecurityAs> AcTellaNexObjectSecurityAs { get; set; }
    public DbSet<JalreTro.Domain.Entities.AcTellaNexObjectType> AcTellaNexObjectType { get; set; }
    public DbSet<JalreTro.Domain.Entities.AcTellaNexModuleH> AcTellaNexModuleH { get; set; }
    public DbSet<JalreTro.Domain.Entities.AcTellaNexModuleD> AcTellaNexModuleD { get; set; }
    public DbSet<JalreTro.Domain.Entities.AcTellaNexUserGroup> AcTellaNexUserGroup { get; set; }
    public DbSet<JalreTro.Domain.Entities.AcTellaNexUserGroupSecurityAs> AcTellaNexUserGroupSecurityAs { get; set; }
    public DbSet<JalreTro.Domain.Entities.Settings.IdentitySettings.UserSettings> UserSettings { get; set; }
    public DbSet<JalreTro.Domain.Entities.Settings.IdentitySettings.PasswordSettings> PasswordSettings { get; set; }
    public DbSet<JalreTro.Domain.Entities.Settings.IdentitySettings.LockoutSettings> LockoutSettings { get; set; }
    public DbSet<JalreTro.Domain.Entities.Settings.IdentitySettings.SignInSettings> SignInSettings { get; set; }
    public DbSet<JalreTro.Domain.Entities.Settings.TokenSettings> TokenSettings { get; set; }
    public DbSet<JalreTro.Domain.Entities.Settings.FileStorageSettings> FileStorageSettings { get; set; }
    public DbSet<JalreTro.Domain.Entities.Tenant> Tenants { get; set; }
    public DbSet<JalreTro.Domain.Entities.AcGalsaroConfigurations> AcGalsaroConfigurations { get; set; }
    public DbSet<JalreTro.Domain.Entities.AcLocationConfigurations> AcLocationConfigurations { get; set; }
    public DbSet<JalreTro.Domain.Entities.AcSmartSEPConfigurations> AcSmartSEPConfigurations { get; set; }
    public DbSet<JalreTro.Domain.Entities.AcApiEndpoint> AcApiEndpoint { get; set; }
    public DbSet<JalreTro.Domain.Entities.AcSystemTellaNex> AcSystemTellaNex { get; set; }
    public DbSet<JalreTro.Domain.Entities.AcSmartUpdaterTellaNex> AcSmartUpdaterTellaNex { get; set; }
    public DbSet<JalreTro.Domain.Entities.AcSmartUpdaterGalsaro> AcSmartUpdaterGalsaro { get; set; }
    /// <summary>
    /// Log sets for audit, API, app login and exception records; the property names are plural
    /// while the entity type names are singular.
    /// </summary>
    public DbSet<JalreTro.Domain.Entities.SysAuditLog> SysAuditLogs { get; set; }
    public DbSet<JalreTro.Domain.Entities.SysAPILog> SysAPILogs { get; set; }
    public DbSet<JalreTro.Domain.Entities.SysAppLoginLog> SysAppLoginLogs { get; set; }
    public DbSet<JalreTro.Domain.Entities.SysExceptionErrorLog> SysExceptionErrorLogs { get; set; }
    /// <summary>
    /// From here on, entity types are written unqualified and resolve through the using directives.
    /// Most come as separate D and M sets for the same kind of document.
    /// </summary>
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

    /// <summary>
    /// Supplier document sets follow the same D and M pairing as the stock sets above.
    /// </summary>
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

    /// <summary>
    /// Returns the underlying DbContext, so callers can use members this interface does not
    /// declare, such as Set&lt;T&gt;(), Entry or ChangeTracker.
    /// </summary>
    DbContext Current { get; }
    /// <summary>
    /// Has the same name and type as DbContext.Database, so a DbContext subclass satisfies it with
    /// no extra code; it gives access to transactions and raw SQL.
    /// </summary>
    DatabaseFacade Database { get; }
    /// <summary>
    /// Unlike Current and Database it has a setter, so callers can change it on a live instance;
    /// what it affects is decided by the implementation.
    /// </summary>
    bool SkipLogging { get; set; }
    /// <summary>
    /// Matches DbContext.SaveChangesAsync(CancellationToken), so an inherited method satisfies it;
    /// if no token is passed, the call cannot be cancelled.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Reports its outcome only as a bool, so callers must check the result before using the tenant
    /// database.
    /// </summary>
    Task<bool> EnsureTenantDatabaseCreated();
    /// <summary>
    /// Synchronous and parameterless; check the returned bool before running queries that expect
    /// the host database.
    /// </summary>
    bool TrySwitchToHostDatabase();
    /// <summary>
    /// Takes both the current and the new database name. The cancellation token has no default
    /// here, unlike in SaveChangesAsync.
    /// </summary>
    Task<bool> TryRenameTenantDatabase(string currentDbName, string newDbName, CancellationToken cancellationToken);
    /// <summary>
    /// Selects by tenant name rather than by database name, unlike TryRenameTenantDatabase; check
    /// the bool before relying on the switch.
    /// </summary>
    bool TrySwitchToTenantDatabase(string tenantName);
}
