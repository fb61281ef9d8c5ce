/*
 * A permission node in a tree: ParentId points to the parent row, Permissions holds the children
 * through that same key, and a null ParentId marks a root.
 */
using System;
using System.Collections.Generic;

namespace JalreTro.Domain.Entities.Identity
{
    public class ApplicationPermission
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = default!;
        public Guid? ParentId { get; set; }
        public bool IsCustomPermission { get; set; }
        public virtual ApplicationPermission? Parent { get; set; }
        public virtual ICollection<ApplicationPermission> Permissions { get; set; } = new List<ApplicationPermission>();
    }
}
