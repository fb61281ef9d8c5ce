/*
 * Lists a user's permissions as PermissionItem lists and builds permission responses wrapped in an
 * Envelope, either for a GetPermissionsQuery or for every permission of a tenant.
 */
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Identity.Permissions.Queries.GetPermissions;
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Application.Common.Contracts.Application;

public interface IPermissionService
{
    Task<List<PermissionItem>> GetUserPermissionsExceptExcluded(ApplicationUser user);

    Task<List<PermissionItem>> GetUserAccessRights(ApplicationUser user);

    Task<Envelope<GetPermissionsResponse>> GetPermissionsOnDemand(GetPermissionsQuery request);

    Task<Envelope<GetPermissionsResponse>> GetAllPermissions(Tenant? tenant);
}
