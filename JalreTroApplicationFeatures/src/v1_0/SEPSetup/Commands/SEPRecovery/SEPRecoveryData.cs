/*
 * A plain data holder for a SEP registration under recovery, with no logic of its own.
 */
namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRecovery
{
    /// <summary>
    /// The SEP registration being recovered, as step 1 returned it.
    /// </summary>
    public class SEPRecoveryData
    {
        public string ERPTenantID { get; set; }
        public bool Enabled { get; set; }
        public string? SEPTenantID { get; set; }
        public string? SEPCompanyTIN { get; set; }
        public string? SEPCompanyBRN { get; set; }
        public string? SEPCompanyName { get; set; }
        public string? SEPCompanyEmail { get; set; }
        public string? SEPCompanyContactNo { get; set; }
        public string? SEPSubdomainName { get; set; }
        /// <summary>
        /// The only number here; it is nullable, so a missing cut-off day stays null rather than
        /// becoming zero.
        /// </summary>
        public int? SEPEInvoiceCutOffDay { get; set; }
    }
}
