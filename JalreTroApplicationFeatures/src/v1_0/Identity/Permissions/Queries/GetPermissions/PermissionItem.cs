namespace JalreTro.Application.Features.v1_0.Identity.Permissions.Queries.GetPermissions
{
    /// <summary>
    /// One node of the permission tree. IsChecked marks a permission the role holds.
    /// </summary>
    public class PermissionItem
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid? ParentId { get; set; }

        public bool IsRoot { get; set; }

        public bool HasChildren { get; set; }

        public bool IsCustomPermission { get; set; }

        public bool IsChecked { get; set; }

        public List<PermissionItem> Permissions { get; set; } = new();
    }
}
