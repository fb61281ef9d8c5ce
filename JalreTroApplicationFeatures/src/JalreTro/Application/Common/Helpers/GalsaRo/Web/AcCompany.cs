/*
 * Holds a company's identity, home currency, four address lines, registration number and
 * e-invoicing registration and address details as plain settable properties with no logic of their
 * own.
 */
using Dapper;

namespace JalreTro.Application.Common.Helpers.GalsaRo.Web
{
    public class AcCompany
    {
        /// <summary>
        /// AcCompanyID and AcCurrencyID share names with GalsaRoCompanySystemSetting properties;
        /// the settings' AcCurrencyID is the value IsHomeCurrency compares against.
        /// </summary>
        public string AcCompanyID { get; set; }
        public string AcCompanyName { get; set; }
        public string AcCurrencyID { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        /// <summary>
        /// RegistrationNo also has a namesake in the settings class, where it is separate from the
        /// tax registration numbers the effectiveness checks read.
        /// </summary>
        public string RegistrationNo { get; set; }

        /// <summary>
        /// These e-invoicing members carry the same names as the e-invoicing fields of
        /// GalsaRoCompanySystemSetting. Renaming one side breaks any copy by name between them.
        /// </summary>
        public string EInvoiceRegName { get; set; }
        public string EInvoiceRegTIN { get; set; }
        public string EInvoiceRegNumber { get; set; }
        public string EInvoiceIsMalaysian { get; set; }
        public string EInvoiceRegType { get; set; }
        public string EInvoiceRegNumber_NRIC { get; set; }
        public string EInvoiceRegNumber_PASSPORT { get; set; }
        public string EInvoiceRegNumber_BRN { get; set; }
        public string EInvoiceRegNumber_ARMY { get; set; }
        public string EInvoiceRegSSTNumber { get; set; }
        public string EInvoiceRegTourismTaxRegNumber { get; set; }
        public string EInvoiceRegEmail { get; set; }
        public string AcEInvoiceSupplierMSICID { get; set; }
        public string EInvoiceRegBusinessActivityDescription { get; set; }
        public string EInvoiceRegContactNumber { get; set; }
        public string EInvoiceAddressLine0 { get; set; }
        public string EInvoiceAddressLine1 { get; set; }
        public string EInvoiceAddressLine2 { get; set; }
        public string EInvoiceAddressPostalZone { get; set; }
        public string EInvoiceAddressCityName { get; set; }
        public string AcEInvoiceAddressStateID { get; set; }
        /// <summary>
        /// No AcEInvoiceAddressStateDesc member follows here, so of the state fields only the ID is
        /// carried.
        /// </summary>
        public string AcEInvoiceAddressCountryID { get; set; }

    }
}
