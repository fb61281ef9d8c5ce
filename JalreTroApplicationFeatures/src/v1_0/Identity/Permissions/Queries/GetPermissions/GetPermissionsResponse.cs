/*
 * Holds the permission items returned for a GetPermissionsQuery and starts empty.
 */
namespace JalreTro.Application.Features.v1_0.Identity.Permissions.Queries.GetPermissions
{
    public class GetPermissionsResponse
    {
        public List<PermissionItem> Permissions { get; set; } = new();
    }
}
