/*
 * Answers permission queries from the database. It returns a user's permission rows through role
 * claims, a user's allowed group rights, and the permission tree either one level at a time or
 * whole. Permissions form a tree through ParentId, and roots have no parent.
 */
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Identity.Permissions.Queries.GetPermissions;
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Infrastructure.Services;

public class PermissionService(IApplicationDbContext dbContext) : IPermissionService
{
    /// <summary>
    /// The permissions granted through the user's roles ("permissions" role claims).
    /// </summary>
    public async Task<List<PermissionItem>> GetUserPermissionsExceptExcluded(ApplicationUser user)
    {
        // Names come from the "permissions" claims of every role the user holds, with duplicates
        // across roles removed.
        var names = await dbContext.UserRoles.Where(ur => ur.UserId == user.Id)
                                             .Join(dbContext.RoleClaims, ur => ur.RoleId, rc => rc.RoleId, (ur, rc) => rc)
                                             .Where(rc => rc.ClaimType == "permissions")
                                             .Select(rc => rc.ClaimValue)
                                             .Distinct()
                                             .ToListAsync();

        // Only names that exist as ApplicationPermissions rows are returned, so a claim without a
        // matching row is dropped. Each result is marked checked.
        return await dbContext.ApplicationPermissions.Where(p => names.Contains(p.Name))
                                                     .Select(p => new PermissionItem { Id = p.Id, Name = p.Name, ParentId = p.ParentId, IsCustomPermission = p.IsCustomPermission, IsChecked = true })
                                                     .ToListAsync();
    }

    /// <summary>
    /// The rights the user's group allows, named "ObjectID.SecurityID".
    /// </summary>
    public async Task<List<PermissionItem>> GetUserAccessRights(ApplicationUser user)
    {
        // Only rows of the user's group marked "Y" count.
        var rights = await dbContext.AcTellaNexUserGroupSecurityAs.Where(ug => ug.AcTellaNexUserGroupID == user.AcTellaNexUserGroupID && ug.IsAllow == "Y")
                                                                  .Select(ug => new { ug.AcTellaNexObjectID, ug.AcTellaNexObjectSecurityID })
                                                                  .ToListAsync();

        // Names here are "Object.Right" without the module, such as "Users.EDIT", unlike the
        // "Module.Object.Right" names in access tokens. No Id or ParentId is set.
        return rights.Select(r => new PermissionItem { Name = $"{r.AcTellaNexObjectID}.{r.AcTellaNexObjectSecurityID}", IsChecked = true }).ToList();
    }

    /// <summary>
    /// One level of the tree: the roots when no Id is given, else the children of that permission.
    /// </summary>
    public async Task<Envelope<GetPermissionsResponse>> GetPermissionsOnDemand(GetPermissionsQuery request)
    {
        // A null request Id matches ParentId == null, which gives the roots. Results are sorted by
        // name, and HasChildren comes from a subquery over each permission's children, so a caller
        // knows whether asking for the next level would return anything.
        var permissions = await dbContext.ApplicationPermissions.Where(p => p.ParentId == request.Id)
                                                                .OrderBy(p => p.Name)
                                                                .Select(p => new PermissionItem
                                                                {
                                                                    Id = p.Id,
                                                                    Name = p.Name,
                                                                    ParentId = p.ParentId,
                                                                    IsRoot = p.ParentId == null,
                                                                    HasChildren = p.Permissions.Any(),
                                                                    IsCustomPermission = p.IsCustomPermission
                                                                })
                                                                .ToListAsync();

        return Envelope<GetPermissionsResponse>.Result.Ok(new GetPermissionsResponse { Permissions = permissions });
    }

    /// <summary>
    /// The whole tree, from the roots down.
    /// </summary>
    public async Task<Envelope<GetPermissionsResponse>> GetAllPermissions(Tenant? tenant)
    {
        // Loads the whole table once and builds the tree in memory.
        var permissions = await dbContext.ApplicationPermissions.ToListAsync();

        var roots = permissions.Where(p => p.ParentId == null)
                               .OrderBy(p => p.Name)
                               .Select(p => GetPermissionItem(p, permissions))
                               .ToList();

        return Envelope<GetPermissionsResponse>.Result.Ok(new GetPermissionsResponse { Permissions = roots });
    }

    /// <summary>
    /// Builds the item, then recurses into its children sorted by name. Each call scans the full
    /// list to find children.
    /// </summary>
    private static PermissionItem GetPermissionItem(ApplicationPermission permission, List<ApplicationPermission> permissions)
    {
        var children = permissions.Where(p => p.ParentId == permission.Id).OrderBy(p => p.Name).ToList();
        return new PermissionItem
        {
            Id = permission.Id,
            Name = permission.Name,
            ParentId = permission.ParentId,
            IsRoot = permission.ParentId == null,
            HasChildren = children.Any(),
            IsCustomPermission = permission.IsCustomPermission,
            Permissions = children.Select(p => GetPermissionItem(p, permissions)).ToList()
        };
    }
}
