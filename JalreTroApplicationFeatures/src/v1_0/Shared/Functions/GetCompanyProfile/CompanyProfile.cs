/*
 * A plain data holder for one company's profile: names, address lines, contacts, registration and
 * tax numbers, report header and logo.
 */
namespace JalreTro.Application.Features.v1_0.Shared.Functions.GetCompanyProfile
{
    /// <summary>
    /// One ERP company (AcCompany row) with its e-invoice registration.
    /// </summary>
    public class CompanyProfile
    {
        public string AcCompanyID { get; set; }
        public string AcCompanyName { get; set; }
        /// <summary>
        /// Held as a string, unlike GalsaroData.ConfigId, which is a Guid.
        /// </summary>
        public string AcGalsaroConfigurationID { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        public string CompanyDesc { get; set; }
        public string Email { get; set; }
        public string Fax { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Raw bytes and nullable, so a company with no logo carries null; every other field is a
        /// string.
        /// </summary>
        public byte[]? Logo { get; set; }
        public string RegistrationNo { get; set; }
        public string ReportHeader { get; set; }
        public string TaxGstRegistrationNo { get; set; }
        public string TaxSLTRegistrationNo { get; set; }
        public string TaxSVTRegistrationNo { get; set; }
        public string Website { get; set; }
    }
}
