/*
 * Brings the database to a usable state at startup in a fixed order: ensure the schema, run the
 * procedure scripts, then seed. The host tenant is seeded first because the menu and administrator
 * steps stamp its Id on the user group, group rights, role and user. One Permissions table drives
 * the permission rows, the menu rows and the administrator role's claims, so all three use the
 * same names. With SeparateDatabasePerTenant, each non-host tenant database is also created, and
 * the context is then pointed back at the host database.
 */
using System.Security.Claims;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Infrastructure;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Services;
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Infrastructure.Contracts.Persistence;
using JalreTro.Infrastructure.Persistence;

namespace JalreTro.Infrastructure.Services;

/// <summary>
/// Creates the database and its tables, runs the procedure scripts shipped in the Procedures folder
/// and seeds what a first sign-in needs: the host tenant, the permissions the policies name, an
/// administrator role holding them all, the menu (modules, objects and their rights, named as the
/// permissions are: "Module.Object.Right") with an administrator user group allowed every right, the
/// administrator ("AppOptions:AdminEmail" and "AppOptions:AdminPassword") in that group, the
/// settings rows and the system version row. Existing rows are kept, so it runs at every start.
/// </summary>
public class DatabaseInitializerService(ApplicationDbContext dbContext,
                                        ApplicationUserManager userManager,
                                        ApplicationRoleManager roleManager,
                                        IAppOptionsService appOptionsService,
                                        IConfiguration configuration) : IDatabaseInitializerService
{
    /// <summary>
    /// Identity role name that SeedAdministrator looks up or creates, then assigns to the
    /// administrator user.
    /// </summary>
    private const string AdminRoleName = "Admin";
    /// <summary>
    /// Key of the administrator user group. It also prefixes every admin group-right key
    /// ("ADMIN.Object.Right") and is stored on the administrator user.
    /// </summary>
    private const string AdminUserGroupId = "ADMIN";

    /// <summary>
    /// Keys are "Module.Object" and values are the right names. Each key yields a module
    /// permission, an object permission and one child per right: "Common.Users" gives "Common",
    /// "Common.Users" and "Common.Users.ACCESS" through "Common.Users.DELETE". The last entry has
    /// no ACCESS right, so it gets rights but no menu entry.
    /// </summary>
    private static readonly Dictionary<string, string[]> Permissions = new()
    {
        ["Integration.WelroNiaSetup"] = ["ACCESS", "ADD", "EDIT", "DELETE"],
        ["Integration.StockAdjustment"] = ["ACCESS", "ADD", "EDIT", "DELETE", "PROCESS"],
        ["Integration.StockTake"] = ["ACCESS", "ADD", "EDIT", "DELETE", "PROCESS", "COMPLETE MASTER", "ASSIGN MASTER", "ASSIGN DETAILS", "DELETE DETAILS"],
        ["Integration.StockTakeCycle"] = ["ACCESS", "ADD", "EDIT", "DELETE", "PROCESS"],
        ["Integration.StockTransfer"] = ["ACCESS", "ADD", "EDIT", "DELETE", "PROCESS"],
        ["Integration.StockTransit"] = ["ACCESS", "ADD", "EDIT", "DELETE", "PROCESS"],
        ["Integration.GoodReceiveNote"] = ["ACCESS", "ADD", "EDIT", "DELETE", "PROCESS"],
        ["Integration.GoodReceiveRecord"] = ["ACCESS", "ADD", "EDIT", "DELETE", "PROCESS"],
        ["Integration.GoodReturnNote"] = ["ACCESS", "ADD", "EDIT", "DELETE", "PROCESS"],
        ["Integration.PurchaseRequisition"] = ["ACCESS", "ADD", "EDIT", "DELETE", "PROCESS"],
        ["Integration.PurchaseOrder"] = ["ACCESS", "ADD", "EDIT", "DELETE", "PROCESS"],
        ["Integration.DeliveryOrder"] = ["ACCESS", "ADD", "EDIT", "DELETE", "PROCESS"],
        ["Common.Users"] = ["ACCESS", "ADD", "EDIT", "DELETE"],
        ["Common.UserGroups"] = ["ACCESS", "ADD", "EDIT", "DELETE"],
        ["Common.Company"] = ["ACCESS", "ADD", "EDIT", "DELETE"],
        ["Integration.StockTakeCycleDocument"] = ["ADD", "EDIT", "DELETE"],
    };

    /// <summary>
    /// Single-tenant setup needs only the host database, so it is the shared create-and-seed path
    /// with nothing after it.
    /// </summary>
    public async Task CreateSingleTenantDatabase()
    {
        await CreateAndSeedDatabase();
    }

    /// <summary>
    /// The host database is always created and seeded first. For any strategy other than
    /// SeparateDatabasePerTenant, the method stops there.
    /// </summary>
    public async Task InitializeMultiTenantDatabase(DataIsolationStrategy dataIsolationStrategy)
    {
        await CreateAndSeedDatabase();

        if (dataIsolationStrategy != DataIsolationStrategy.SeparateDatabasePerTenant)
            return;

        var hostTenantName = configuration["AppOptions:AppTenantOptions:HostTenantName"];
        // The host tenant is excluded by subdomain name because its database was set up just
        // above.
        var tenantNames = await dbContext.Tenants.Where(t => t.SubdomainName != hostTenantName).Select(t => t.SubdomainName).ToListAsync();
        foreach (var tenantName in tenantNames)
        {
            // A tenant whose database cannot be switched to is skipped without error.
            if (dbContext.TrySwitchToTenantDatabase(tenantName))
                await dbContext.EnsureTenantDatabaseCreated();
        }
        // Restores the host connection after the loop, so later use of this context does not run
        // against the last tenant's database.
        dbContext.TrySwitchToHostDatabase();
    }

    private async Task CreateAndSeedDatabase()
    {
        // EnsureCreatedAsync creates the schema only when the database does not exist and applies
        // no migrations. It runs before the scripts so they have a database to execute against.
        await dbContext.Database.EnsureCreatedAsync();
        await RunProcedureScripts();

        var hostTenant = await SeedHostTenant();
        await SeedPermissions();
        await SeedMenu(hostTenant);
        await SeedAdministrator(hostTenant);
        await SeedSettings();
        await SeedApiEndpoints();
    }

    private async Task RunProcedureScripts()
    {
        // Scripts are looked up beside the running binaries. Without a Procedures folder this step
        // is skipped.
        var folder = Path.Combine(AppContext.BaseDirectory, "Procedures");
        if (!Directory.Exists(folder))
            return;

        // Files run in sorted path order, so a script can rely on those sorting before it. Every
        // start runs every script again, so each must tolerate repeated execution.
        foreach (var file in Directory.GetFiles(folder, "*.sql").OrderBy(f => f))
        {
            // GO is a batch separator for SQL tools, not the server. The text is therefore split
            // on lines holding only GO (any case, surrounding whitespace allowed), and each batch
            // is sent on its own. Empty pieces, such as the one after a trailing GO, are skipped.
            var batches = Regex.Split(await File.ReadAllTextAsync(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            foreach (var batch in batches.Where(b => !string.IsNullOrWhiteSpace(b)))
                await dbContext.Database.ExecuteSqlRawAsync(batch);
        }
    }

    private async Task<Tenant> SeedHostTenant()
    {
        var hostTenantName = configuration["AppOptions:AppTenantOptions:HostTenantName"]!;
        // Matched by subdomain name. A found row is returned unchanged.
        var hostTenant = await dbContext.Tenants.FirstOrDefaultAsync(t => t.SubdomainName == hostTenantName);
        if (hostTenant == null)
        {
            hostTenant = new Tenant
            {
                Id = Guid.NewGuid(),
                SubdomainName = hostTenantName,
                Enabled = true,
                CreatedBy = "System",
                CreatedOn = DateTime.UtcNow,
                ConcurrencyStamp = Guid.NewGuid().ToString()
            };
            dbContext.Tenants.Add(hostTenant);
            // Saved at once so the tenant row exists before later steps store its Id.
            await dbContext.SaveChangesAsync();
        }
        return hostTenant;
    }

    private async Task SeedPermissions()
    {
        // Loads every stored permission keyed by name. ToDictionaryAsync throws if two stored rows
        // share a name.
        var existing = await dbContext.ApplicationPermissions.ToDictionaryAsync(p => p.Name);

        // Returns the stored or already-added permission of this name, otherwise creates one under
        // parentId. Adding it to the dictionary as well stops a module shared by several objects,
        // such as Integration, from being inserted twice in one run.
        ApplicationPermission GetOrAdd(string name, Guid? parentId)
        {
            if (!existing.TryGetValue(name, out var permission))
            {
                permission = new ApplicationPermission { Id = Guid.NewGuid(), Name = name, ParentId = parentId };
                dbContext.ApplicationPermissions.Add(permission);
                existing.Add(name, permission);
            }
            return permission;
        }

        foreach (var (objectName, actions) in Permissions)
        {
            // Parent Ids come from objects created in memory, so the whole tree is linked before
            // the single save. An existing permission keeps its stored ParentId.
            var module = GetOrAdd(objectName.Split('.')[0], null);
            var parent = GetOrAdd(objectName, module.Id);
            foreach (var action in actions)
                GetOrAdd($"{objectName}.{action}", parent.Id);
        }
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// One menu module per permission module (Integration, Common), one object per permission
    /// object, one menu entry per object that has an ACCESS right, one object right per action, and
    /// the administrator user group allowed all of them.
    /// </summary>
    private async Task SeedMenu(Tenant hostTenant)
    {
        // The keys of each menu table are loaded once and checked in memory, so only missing rows
        // are added.
        var moduleIds = await dbContext.AcTellaNexModuleH.Select(h => h.AcTellaNexModuleHID).ToListAsync();
        var objectIds = await dbContext.AcTellaNexObject.Select(o => o.AcTellaNexObjectID).ToListAsync();
        var entryIds = await dbContext.AcTellaNexModuleD.Select(d => d.AcTellaNexModuleDID).ToListAsync();
        var rightIds = await dbContext.AcTellaNexObjectSecurityAs.Select(r => r.AcTellaNexObjectSecurityAsID).ToListAsync();
        var groupRightIds = await dbContext.AcTellaNexUserGroupSecurityAs.Select(r => r.AcTellaNexUserGroupSecurityAsID).ToListAsync();
        // The group is created for the host tenant only when no group with this Id exists. A
        // stored group is left as it is.
        if (!await dbContext.AcTellaNexUserGroup.AnyAsync(g => g.AcTellaNexUserGroupID == AdminUserGroupId))
            dbContext.AcTellaNexUserGroup.Add(new AcTellaNexUserGroup { AcTellaNexUserGroupID = AdminUserGroupId, AcTellaNexUserGroupDesc = "Administrators", TenantId = hostTenant.Id, IsActive = "Y", EnablePortalLogin = "Y", IsStatic = "Y", CreatedBy = "System" });

        // sequence counts Permissions entries as enumerated and sets each menu entry's display
        // position, so positions skip entries without ACCESS; for example, Common.Users, the
        // thirteenth entry, gets 13.
        var sequence = 0;
        foreach (var (name, actions) in Permissions)
        {
            // The module is the text before the dot and the object the text after it. The caption
            // splits the object name at each lower-to-upper case change, so
            // "Integration.StockTakeCycle" gives module "Integration", object "StockTakeCycle" and
            // caption "Stock Take Cycle".
            var (moduleId, objectId, caption) = (name.Split('.')[0], name.Split('.')[1], Regex.Replace(name.Split('.')[1], "(?<=[a-z])(?=[A-Z])", " "));
            sequence++;
            if (!moduleIds.Contains(moduleId))
            {
                // A new module's display position is one past the number of modules known so far:
                // with none stored, Integration gets 1 and Common gets 2. Adding the Id to the
                // list stops later entries of the same module from adding it again.
                dbContext.AcTellaNexModuleH.Add(new AcTellaNexModuleH { AcTellaNexModuleHID = moduleId, AcTellaNexModuleHDesc = moduleId, ModuleHDisplaySeq = moduleIds.Count + 1, CreatedBy = "System" });
                moduleIds.Add(moduleId);
            }
            // Objects are keyed by the object name alone, without the module.
            if (!objectIds.Contains(objectId))
                dbContext.AcTellaNexObject.Add(new AcTellaNexObject { AcTellaNexObjectID = objectId, AcTellaNexObjectDesc = caption, AcTellaNexObjectCaption = caption, AcTellaNexObjectTypeID = "Screen", AcTellaNexObjectModuleID = moduleId, CreatedBy = "System" });
            // Only objects with an ACCESS right get a menu entry. It is keyed by the full
            // "Module.Object" name, with href "/Module/Object" and parent id "0".
            if (actions.Contains("ACCESS") && !entryIds.Contains(name))
                dbContext.AcTellaNexModuleD.Add(new AcTellaNexModuleD { AcTellaNexModuleDID = name, AcTellaNexModuleDDesc = caption, AcTellaNexModuleHID = moduleId, AcTellaNexModuleDHref = $"/{moduleId}/{objectId}", AcTellaNexModuleDPage = objectId, AcTellaNexModuleDIDParentID = "0", AcTellaNexObjectID = objectId, ModuleDDisplaySeq = sequence, CreatedBy = "System" });
            foreach (var action in actions)
            {
                // Right keys are "Object.Right" and admin group-right keys are
                // "ADMIN.Object.Right". The loaded key lists are not extended here, but keys never
                // repeat within one run because objects are unique and each entry's actions are
                // distinct.
                if (!rightIds.Contains($"{objectId}.{action}"))
                    dbContext.AcTellaNexObjectSecurityAs.Add(new AcTellaNexObjectSecurityAs { AcTellaNexObjectSecurityAsID = $"{objectId}.{action}", AcTellaNexObjectID = objectId, AcTellaNexObjectSecurityID = action, CreatedBy = "System" });
                if (!groupRightIds.Contains($"{AdminUserGroupId}.{objectId}.{action}"))
                    dbContext.AcTellaNexUserGroupSecurityAs.Add(new AcTellaNexUserGroupSecurityAs { AcTellaNexUserGroupSecurityAsID = $"{AdminUserGroupId}.{objectId}.{action}", AcTellaNexUserGroupID = AdminUserGroupId, AcTellaNexObjectID = objectId, AcTellaNexObjectSecurityID = action, IsAllow = "Y", TenantId = hostTenant.Id, CreatedBy = "System" });
                // Saved in small batches: one statement's parameter list stays under 4,000 characters.
                await dbContext.SaveChangesAsync();
            }
        }
    }

    private async Task SeedAdministrator(Tenant hostTenant)
    {
        // The role is looked up by name, so an existing Admin role is reused as it is, including
        // its tenant.
        var role = await roleManager.FindByNameAsync(AdminRoleName);
        if (role == null)
        {
            role = new ApplicationRole
            {
                Name = AdminRoleName,
                IsStatic = true,
                TenantId = hostTenant.Id,
                CreatedBy = "System",
                CreatedOn = DateTime.UtcNow
            };
            // A failed Identity result becomes an exception, which stops the whole initialization.
            EnsureSucceeded(await roleManager.CreateAsync(role));
        }

        // Role claims use the full "Module.Object.Right" names, such as "Common.Users.EDIT";
        // module and object names alone are not granted. Only names missing from the role are
        // added, so rights added to Permissions later reach the stored role on the next start.
        var permissionNames = Permissions.SelectMany(p => p.Value.Select(action => $"{p.Key}.{action}")).ToList();
        var roleClaims = await dbContext.RoleClaims.Where(rc => rc.RoleId == role.Id && rc.ClaimType == "permissions").Select(rc => rc.ClaimValue).ToListAsync();
        foreach (var permissionName in permissionNames.Except(roleClaims))
            dbContext.RoleClaims.Add(new ApplicationRoleClaim { RoleId = role.Id, ClaimType = "permissions", ClaimValue = permissionName });
        await dbContext.SaveChangesAsync();

        // The administrator is found by a user name equal to the configured email. Once that user
        // exists, nothing below runs again, so its password, group and claims are set only at
        // first creation.
        var adminEmail = configuration["AppOptions:AdminEmail"]!;
        if (await userManager.FindByNameAsync(adminEmail) != null)
            return;

        var admin = new ApplicationUser
        {
            UserName = adminEmail,
            Email = adminEmail,
            EmailConfirmed = true,
            Name = "Administrator",
            IsSuperAdmin = true,
            IsStatic = true,
            AcTellaNexUserGroupID = AdminUserGroupId,
            TenantId = hostTenant.Id,
            CreatedBy = "System",
            CreatedOn = DateTime.UtcNow
        };
        // CreateAsync checks the configured password against the Identity password rules. A
        // rejected password throws here, before the role and the StaffNo claim are added.
        EnsureSucceeded(await userManager.CreateAsync(admin, configuration["AppOptions:AdminPassword"]!));
        EnsureSucceeded(await userManager.AddToRoleAsync(admin, AdminRoleName));
        // Stored as a user claim, which TokenGeneratorService copies into every access token.
        EnsureSucceeded(await userManager.AddClaimAsync(admin, new Claim("StaffNo", configuration["AppOptions:AdminStaffNo"]!)));
    }

    private async Task SeedSettings()
    {
        // Each settings table gets one row, built from its configuration options, only while the
        // table is empty. Stored rows are never overwritten by later configuration changes.
        if (!await dbContext.UserSettings.AnyAsync())
            dbContext.UserSettings.Add(appOptionsService.GetAppUserOptions().MapToEntity());
        if (!await dbContext.PasswordSettings.AnyAsync())
            dbContext.PasswordSettings.Add(appOptionsService.GetAppPasswordOptions().MapToEntity());
        if (!await dbContext.LockoutSettings.AnyAsync())
            dbContext.LockoutSettings.Add(appOptionsService.GetAppLockoutOptions().MapToEntity());
        if (!await dbContext.SignInSettings.AnyAsync())
            dbContext.SignInSettings.Add(appOptionsService.GetAppSignInOptions().MapToEntity());
        if (!await dbContext.TokenSettings.AnyAsync())
            dbContext.TokenSettings.Add(appOptionsService.GetAppTokenOptions().MapToEntity());
        if (!await dbContext.FileStorageSettings.AnyAsync())
            dbContext.FileStorageSettings.Add(appOptionsService.GetAppFileStorageOptions().MapToEntity());
        // The version row takes the running product version and build and is marked as on the
        // latest version.
        if (!await dbContext.AcSystemTellaNex.AnyAsync())
            dbContext.AcSystemTellaNex.Add(new AcSystemTellaNex
            {
                SystemDesc = "TellaNex",
                SystemVersion = TellaNexUpdateService.ProductVersion,
                SystemBuildNumber = TellaNexUpdateService.ProductBuild,
                IsUpdatedLatestVersion = true,
                CreatedBy = "System",
                CreatedOn = DateTime.UtcNow,
                ConcurrencyStamp = Guid.NewGuid().ToString()
            });
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// The SEP API's endpoints (type "SEP", version "v1") that SEPRegistration and SEPRecovery look up
    /// through ApiStore, as paths under the SEP base URL of sepsettings.json.
    /// </summary>
    private async Task SeedApiEndpoints()
    {
        // Endpoints are matched on type, description and version, so a stored endpoint keeps its
        // URL even when the one here differs.
        foreach (var (desc, url) in new[] { ("SEPRegistration", "/api/v1.0/tenants/register"), ("SEPRecovery", "/api/v1.0/tenants/recover") })
            if (!await dbContext.AcApiEndpoint.AnyAsync(e => e.Type == "SEP" && e.Desc == desc && e.Version == "v1"))
                dbContext.AcApiEndpoint.Add(new AcApiEndpoint { Desc = desc, Type = "SEP", Version = "v1", EndpointUrl = url, Active = true, CreatedBy = "System", CreatedOn = DateTime.UtcNow, ConcurrencyStamp = Guid.NewGuid().ToString() });
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Joins all Identity error descriptions with spaces into one exception message.
    /// </summary>
    private static void EnsureSucceeded(IdentityResult result)
    {
        if (!result.Succeeded)
            throw new InvalidOperationException(string.Join(" ", result.Errors.Select(e => e.Description)));
    }
}
