/*
 * Who-and-when fields for creation, change and deletion; ApplicationDbContext fills the created
 * and modified pairs on save.
 */
using System;

namespace JalreTro.Domain.Common.Contracts
{
    public interface IAuditable
    {
        string CreatedBy { get; set; }
        DateTime CreatedOn { get; set; }
        string? ModifiedBy { get; set; }
        DateTime? ModifiedOn { get; set; }
        string? DeletedBy { get; set; }
        DateTime? DeletedOn { get; set; }
    }
}
