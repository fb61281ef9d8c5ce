/*
 * Maps an ERP location and company to its e-invoice settings: a tenant, a Galsaro configuration
 * and a QR private key, all held as nullable strings.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    public class AcLocationConfigurations : IAuditable, IConcurrencyStamp
    {
        public Guid ID { get; set; } = default!;
        /// <summary>
        /// The location and company IDs are non-nullable strings, but they are null after
        /// construction because default! only silences the nullable warning.
        /// </summary>
        public string AcLocationID { get; set; } = default!;
        public string AcCompanyID { get; set; } = default!;
        public string? AcCompanyName { get; set; }
        public string? AcLocationDesc { get; set; }
        public string? EInvoiceSEPTenantID { get; set; }
        /// <summary>
        /// This holds a Galsaro configuration ID as a string, while AcGalsaroConfigurations.ID is a
        /// Guid.
        /// </summary>
        public string? EInvoiceSEPGalsaRoConfigurationID { get; set; }
        public string? EInvoiceSEPQRPrivateKey { get; set; }
        public string? TenantID { get; set; }

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
