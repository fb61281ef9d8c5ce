/*
 * Holds the buyer's registration, tax, contact and address fields. The buyer's id number has one
 * property per kind (NRIC, PASSPORT, BRN, ARMY) beside EInvoiceBuyerRegType. Nothing here links
 * these properties or checks that the filled one matches the type.
 */
namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateEinvoiceGetSubmissionData
{
    /// <summary>
    /// The buyer of a document as the command's BuyerDetails JSON holds it.
    /// </summary>
    public class BuyerDetails
    {
        public string EInvoiceRegName_Buyer { get; set; }
        public string EInvoiceRegTIN_Buyer { get; set; }
        public string EInvoiceRegNumber_Buyer { get; set; }
        /// <summary>
        /// A bool defaults to false when no value is given, while the string properties stay null.
        /// </summary>
        public bool EInvoiceBuyerIsMalaysian { get; set; }
        public string EInvoiceBuyerRegType { get; set; }
        public string EInvoiceBuyerRegNumber_NRIC { get; set; }
        public string EInvoiceBuyerRegNumber_PASSPORT { get; set; }
        public string EInvoiceBuyerRegNumber_BRN { get; set; }
        public string EInvoiceBuyerRegNumber_ARMY { get; set; }
        public string EInvoiceRegSSTNumber_Buyer { get; set; }
        public string EInvoiceRegEmail_Buyer { get; set; }
        public string EInvoiceAddressLine0_Buyer { get; set; }
        public string EInvoiceAddressLine1_Buyer { get; set; }
        public string EInvoiceAddressLine2_Buyer { get; set; }
        public string EInvoiceAddressPostalZone_Buyer { get; set; }
        public string EInvoiceAddressCityName_Buyer { get; set; }
        public string AcEInvoiceAddressStateID_Buyer { get; set; }
        public string AcEInvoiceAddressCountryID_Buyer { get; set; }
        public string EInvoiceRegContactNumber_Buyer { get; set; }
    }
}
