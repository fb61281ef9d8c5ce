/*
 * A stored file link for one user; ApplicationDbContext maps UserId as a required key.
 */
using System;

namespace JalreTro.Domain.Entities.Identity
{
    public class ApplicationUserAttachment
    {
        public Guid Id { get; set; }
        public string FileUri { get; set; } = default!;
        public string FileName { get; set; } = default!;
        public string UserId { get; set; } = default!;
        public virtual ApplicationUser? User { get; set; }
    }
}
