using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Identity.Permissions.Queries.GetPermissions;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Application.Features.v1_0.Identity.Roles.Queries.GetRolePermissions
{
    /// <summary>
    /// Represents a query to fetch the permissions of a specific role for editing purposes.
    /// </summary>
    public class GetRolePermissionsForEditQuery : IRequest<Envelope<GetRolePermissionsResponse>>
    {
        /// <summary>
        /// Required. Null or whitespace returns BadRequest before any database access.
        /// </summary>
        public string RoleId { get; set; }
        /// <summary>
        /// Read only when LoadingOnDemand is true. It is passed as the Id of the
        /// GetPermissionsQuery that picks the branch to load.
        /// </summary>
        public Guid? PermissionId { get; set; }
        /// <summary>
        /// When false, the whole permission tree for the current user's tenant is loaded in one
        /// call, and PermissionId is ignored.
        /// </summary>
        public bool LoadingOnDemand { get; set; } = false;

        /// <summary>
        /// Marks the role's claims as checked in the permission tree. Claim values are matched to
        /// permissions by Name, and the tree is then matched by Id.
        /// </summary>
        public class GetRolePermissionsForEditQueryHandler(IApplicationDbContext dbContext,
                                                           IPermissionService permissionService,
                                                           IHttpContextAccessor httpContextAccessor) : IRequestHandler<GetRolePermissionsForEditQuery, Envelope<GetRolePermissionsResponse>>
        {
            private readonly IApplicationDbContext _dbContext = dbContext;
            private readonly IPermissionService _permissionService = permissionService;
            private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;

            /// <summary>
            /// Handles the request to fetch the permissions of a specific role for editing.
            /// </summary>
            /// <param name="request">The query containing the role ID.</param>
            /// <param name="cancellationToken">A cancellation token to monitor for cancellation requests.</param>
            /// <returns>The response envelope containing the details of the role's permissions and available permissions.</returns>
            public async Task<Envelope<GetRolePermissionsResponse>> Handle(GetRolePermissionsForEditQuery request, CancellationToken cancellationToken)
            {
                //Check if the request parameters are valid
                if (string.IsNullOrWhiteSpace(request.RoleId))
                    return Envelope<GetRolePermissionsResponse>.Result.BadRequest(Resource.ValidationError_InvalidRoleId);

                //Fetch the role with the specific ID
                var role = await _dbContext.Roles.Include(r => r.RoleClaims).Where(r => r.Id == request.RoleId).FirstOrDefaultAsync(cancellationToken);
                // An unknown RoleId returns NotFound. No permission data is loaded in that case.
                if (role == null) return Envelope<GetRolePermissionsResponse>.Result.NotFound(Resource.ValidationError_UnableToLoadRole);

                //Fetch all the permissions.
                var permissions = await _dbContext.ApplicationPermissions.ToListAsync(cancellationToken);

                //Initializa permission lists
                var requestedPermissions = new List<PermissionItem>();

                //Get role's selected permissions.
                var selectedPermissions = role.RoleClaims.Select(rc => rc.ClaimValue)
                                                          .Join(permissions, far => far, per => per.Name, (rc, p) => new PermissionItem { Id = p.Id, Name = rc })
                                                          .ToList();

                //Get requested permissions
                //If it is a LoadingOnDemand case, fetch the "Root"/"Parent" permission, otherwise fetch all the permissions
                //This is done to allow lazy loading in the role permissions selection treeview
                if (request.LoadingOnDemand)
                {
                    // Only the branch for PermissionId is loaded, so leaves in other branches are
                    // not marked in this response.
                    var permissionListReponse = await _permissionService.GetPermissionsOnDemand(new GetPermissionsQuery { Id = request.PermissionId });
                    requestedPermissions = permissionListReponse.Payload.Permissions;
                }
                else
                {
                    //Get the current user tenant ID.
                    var currentUserTenantId = await _dbContext.Users.IgnoreQueryFilters()
                                                                     .Where(u => u.Id == _httpContextAccessor.GetUserId())
                                                                     .Select(u => u.TenantId)
                                                                     .FirstOrDefaultAsync(cancellationToken);

                    //Get the current user tenant object.
                    var tenant = await _dbContext.Tenants
                                                  .Where(t => ((Guid?)t.Id) == currentUserTenantId)
                                                  .FirstOrDefaultAsync(cancellationToken);

                    // tenant is null when the current user is not found or has no tenant, and it
                    // is passed on unchanged. The user lookup ignores query filters, so
                    // tenant-level filters cannot hide the current user's row.
                    var permissionList = await _permissionService.GetAllPermissions(tenant);

                    //Get the list of permissions
                    requestedPermissions = permissionList.Payload.Permissions;
                }


                //Map role info and its permissions.
                var response = GetRolePermissionsResponse.MapFromEntity(role, selectedPermissions, requestedPermissions);

                return Envelope<GetRolePermissionsResponse>.Result.Ok(response);
            }
        }
    }

    /// <summary>
    /// Represents the response containing the permissions information of a role.
    /// </summary>
    public class GetRolePermissionsResponse : AuditableDto
    {
        /// <summary>
        /// Gets or sets the unique identifier of the role.
        /// </summary>
        public string RoleId { get; set; }

        /// <summary>
        /// Gets or sets a read-only list of permissions available for the role.
        /// </summary>
        public IReadOnlyList<PermissionItem> RequestedPermissions { get; set; } = [];

        /// <summary>
        /// Gets or sets a read-only list of permissions that are selected for the role.
        /// </summary>
        public IReadOnlyList<PermissionItem> SelectedPermissions { get; set; } = [];

        /// <summary>
        /// Maps the application role, selected permissions, and all available permissions to a GetRolePermissionsResponse object.
        /// </summary>
        /// <param name="role">The application role.</param>
        /// <param name="selectedPermissions">The list of selected permissions for the role.</param>
        /// <param name="requestedPermissions">The list of all available permissions for the role.</param>
        /// <returns>A GetRolePermissionsResponse object containing the role's permissions and available permissions.</returns>
        public static GetRolePermissionsResponse MapFromEntity(ApplicationRole role, 
                                                               List<PermissionItem> selectedPermissions, 
                                                               List<PermissionItem> requestedPermissions)
        {
            // SelectedPermissions stays a flat list of the role's matched claims.
            // RequestedPermissions is the tree with IsChecked set on matching leaves.
            return new GetRolePermissionsResponse
            {
                RoleId = role.Id,
                SelectedPermissions = selectedPermissions,
                RequestedPermissions = MapToItem(selectedPermissions, requestedPermissions)
            };
        }

        /// <summary>
        /// Maps the selected permissions and all available permissions to a list of PermissionItem objects.
        /// </summary>
        /// <param name="selectedPermissions">The list of selected permissions.</param>
        /// <param name="requestedPermissions">The list of all requested permissions.</param>
        /// <returns>A list of PermissionItem objects representing the role's permissions and available permissions.</returns>
        public static List<PermissionItem> MapToItem(List<PermissionItem> selectedPermissions, 
                                                     List<PermissionItem> requestedPermissions)
        {
            // This walks the tree recursively and changes the given nodes in place rather than
            // copying them.
            foreach (var rpermission in requestedPermissions)
            {
                // A node with children is never checked itself, even if its Id is selected. Only
                // leaves are compared. For example, with a parent P over leaves A and B, a role
                // holding P and A gets only A checked.
                if (rpermission.Permissions.Any())
                    rpermission.Permissions = MapToItem(selectedPermissions, rpermission.Permissions);
                else
                {
                    // Matching is by Id only. Selected items whose Id is not in this tree have no
                    // effect.
                    if (selectedPermissions.Where(sp => sp.Id == rpermission.Id).Any())
                        rpermission.IsChecked = true;
                }

            }

            // Returns the same list instance it received, now updated.
            return requestedPermissions;
        }
    }
}
