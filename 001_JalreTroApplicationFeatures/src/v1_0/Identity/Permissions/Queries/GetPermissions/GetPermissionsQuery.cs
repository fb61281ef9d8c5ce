namespace JalreTro.Application.Features.v1_0.Identity.Permissions.Queries.GetPermissions
{
    /// <summary>
    /// Id names the permission whose branch is loaded; null loads the root permissions.
    /// </summary>
    public class GetPermissionsQuery
    {
        public Guid? Id { get; set; }
    }
}
