using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    /// <summary>
    /// Connection settings for one tenant's Galsaro database. Both a full connection string and
    /// separate server, user and password fields are stored, and nothing here keeps them in
    /// agreement.
    /// </summary>
    public class AcGalsaroConfigurations : IAuditable, IConcurrencyStamp
    {
        /// <summary>
        /// ID is a Guid, while AcGalsaroUsers and AcSmartUpdaterGalsaro refer to a configuration
        /// through a string ID.
        /// </summary>
        public Guid ID { get; set; } = default!;
        public Guid TenantID { get; set; } = default!;
        public string? GalsaroDesc { get; set; }
        public string? GalsaroConStr { get; set; }
        public string? GalsaroServer { get; set; }
        public string? GalsaroUsername { get; set; }
        public string? GalsaroPwd { get; set; }
        public string? DatabaseName { get; set; }
        public bool IsUpdatedLatestVersion { get; set; } = default!;


        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
