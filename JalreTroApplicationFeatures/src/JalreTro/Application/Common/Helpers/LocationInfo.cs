/*
 * Carries a location's ID and description, along with its e-invoice registration, contact and
 * address details, all as plain strings.
 */
namespace JalreTro.Application.Common.Helpers
{
    public class LocationInfo
    {
        public string LocationID { get; set; }
        public string LocationDesc { get; set; }
        public string EInvoiceRegName { get; set; }
        public string EInvoiceRegNumber { get; set; }
        public string EInvoiceRegEmail { get; set; }
        public string EInvoiceRegContactNumber { get; set; }
        /// <summary>
        /// Address lines are numbered from 0, so there are three lines in all.
        /// </summary>
        public string EInvoiceAddressLine0 { get; set; }
        public string EInvoiceAddressLine1 { get; set; }
        public string EInvoiceAddressLine2 { get; set; }
        public string EInvoiceAddressPostalZone { get; set; }
        public string EInvoiceAddressCityName { get; set; }
        /// <summary>
        /// State and country are held here as descriptions, while MasterData holds the buyer's
        /// state and country as IDs.
        /// </summary>
        public string EInvoiceAddressStateDesc { get; set; }
        public string EInvoiceAddressCountryDesc { get; set; }
        public string EInvoiceSEPTenantID { get; set; }
    }
}
