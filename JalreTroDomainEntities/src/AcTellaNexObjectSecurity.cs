using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    /// <summary>
    /// Lookup of the rights that can be granted on an object, paired with objects in
    /// AcTellaNexObjectSecurityAs.
    /// </summary>
    public class AcTellaNexObjectSecurity : IAuditable, IConcurrencyStamp
    {
        public string AcTellaNexObjectSecurityID { get; set; } = default!;
        public string? AcTellaNexObjectSecurityDesc { get; set; }

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
