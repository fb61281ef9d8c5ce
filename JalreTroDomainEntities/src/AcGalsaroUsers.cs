using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    /// <summary>
    /// Links an ERP user to a Galsaro user within one Galsaro configuration. All four IDs are plain
    /// strings with no foreign-key type.
    /// </summary>
    public class AcGalsaroUsers : IAuditable, IConcurrencyStamp
    {
        public string AcGalsaroUserLinkID { get; set; } = default!;
        public string AcERPUserID { get; set; } = default!;
        public string AcGalsaroUserID { get; set; } = default!;
        public string AcGalsaroConfigurationID { get; set; } = default!;

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
