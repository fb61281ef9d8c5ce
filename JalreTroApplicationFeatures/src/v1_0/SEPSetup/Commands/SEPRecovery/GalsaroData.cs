/*
 * A plain data holder for one ERP connection and the SEP company and user details recorded with
 * it. It has no logic, so its fields hold whatever the code that fills it sets.
 */
namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRecovery
{
    /// <summary>
    /// One ERP connection found while recovering a SEP registration.
    /// </summary>
    public class GalsaroData
    {
        /// <summary>
        /// The only field typed as a Guid; all the others are strings.
        /// </summary>
        public Guid ConfigId { get; set; }
        public string ConnectionString { get; set; }
        public string ErpUserEmail { get; set; }
        public string ErpUserId { get; set; }
        public string GalsaroDesc { get; set; }
        public string SepCompanyAddress { get; set; }
        public string SepCompanyBRN { get; set; }
        public string SepCompanyContactNo { get; set; }
        public string SepCompanyEmail { get; set; }
        public string SepCompanyName { get; set; }
        public string SepCompanyTIN { get; set; }
        public string SepSubdomainName { get; set; }
        public string SepUrl { get; set; }
        public string SepUserEmail { get; set; }
        public string SeptTenantID { get; set; }
    }
}
