/*
 * Holds one tenant's registration with the SEP service: company identity and contact details,
 * subdomain and URL, who registered it on the SEP and ERP sides, a QR private key and an optional
 * e-invoice cut-off day.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    public class AcSmartSEPConfigurations : IAuditable, IConcurrencyStamp
    {
        public int ID { get; set; } = default!;
        /// <summary>
        /// TenantID is a Guid here, whereas AcLocationConfigurations stores its tenant IDs as
        /// strings.
        /// </summary>
        public Guid TenantID { get; set; } = default!;
        public string? SEPTenantID { get; set; }
        public string? SEPCompanyTIN { get; set; }
        public string? SEPCompanyBRN { get; set; }
        public string? SEPCompanyName { get; set; }
        public string? SEPCompanyAddress { get; set; }
        public string? SEPCompanyEmail { get; set; }
        public string? SEPCompanyContactNo { get; set; }
        public string? SEPSubdomainName { get; set; }
        public string? SEPUrl { get; set; }
        public string? SEPSetupUserEmail { get; set; }
        public string? SEPRegisteredBySEPUser { get; set; }
        public string? SEPRegisteredByERPUser { get; set; }
        public string? SEPRegisteredByERPEmail { get; set; }
        public string? SEPQRPrivateKey { get; set; }
        /// <summary>
        /// The cut-off day is nullable, and default! leaves it null, so a new record carries no
        /// cut-off day.
        /// </summary>
        public int? SEPEInvoiceCutOffDay { get; set; } = default!;

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
