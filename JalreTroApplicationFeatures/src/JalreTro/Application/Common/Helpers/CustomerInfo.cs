/*
 * Flat customer record covering contact and address details, credit limits and flags, price code,
 * salesman, area and group codes, e-invoice registration and TIN validation details, and the
 * ship-to addresses. Term and currency come in two forms: plain ID and description fields with
 * read-only objects computed from them, and separate settable objects whose names end in ToSave.
 */
namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// A customer's profile as the customer screens edit it and the document handlers read its defaults (Acvw_AcCustomer / AcCustomer row).
    /// </summary>
    public class CustomerInfo
    {
        public string AcEInvoiceAddressCountryID { get; set; }
        public string AcEInvoiceAddressStateID { get; set; }
        public string AcEInvoiceSupplierMSICID { get; set; }
        public string AcSalesmanID { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        public bool AllowExceedCreditLimit { get; set; }
        public bool AllowExceedCreditTerm { get; set; }
        public string AreaID { get; set; }
        public decimal CreditLimit { get; set; }
        /// <summary>
        /// A settable currency object kept apart from the computed CurrencyInfo below, so assigning
        /// it never changes CurrencyID or CurrencyDescription.
        /// </summary>
        public CurrencyInfo CurrencyInfoToSave { get; set; }
        public string CusGroupID { get; set; }
        public string CusUDGroupID { get; set; }
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string EInvoiceAddressCityName { get; set; }
        public string EInvoiceAddressLine0 { get; set; }
        public string EInvoiceAddressLine1 { get; set; }
        public string EInvoiceAddressLine2 { get; set; }
        public string EInvoiceAddressPostalZone { get; set; }
        /// <summary>
        /// Typed as a string, not a bool, so its text is compared as text rather than used as a
        /// flag.
        /// </summary>
        public string EInvoiceIsTINValidateSuccess { get; set; }
        public string EInvoiceRegBusinessActivityDescription { get; set; }
        public string EInvoiceRegContactNumber { get; set; }
        public string EInvoiceRegEmail { get; set; }
        public string EInvoiceRegName { get; set; }
        public string EInvoiceRegNumber { get; set; }
        public string EInvoiceRegSSTNumber { get; set; }
        public string EInvoiceRegTIN { get; set; }
        public string EInvoiceRegTourismTaxRegNumber { get; set; }
        public string EInvoiceRegType { get; set; }
        public string EInvoiceTINValidateBy { get; set; }
        public DateTime? EInvoiceTINValidateDateTime { get; set; }
        public string EInvoiceTINValidateProcessLog { get; set; }
        public string EInvoiceTINValidateRequestBody { get; set; }
        public string EInvoiceTINValidateResponseBody { get; set; }
        public string EInvoiceTINValidateResponseStatus { get; set; }
        public string Email { get; set; }
        public string MemberEthnicID { get; set; }
        public string MemberIncomeID { get; set; }
        public string MemberOccupationID { get; set; }
        public string PhoneNumber { get; set; }
        public string PriceCode { get; set; }
        /// <summary>
        /// Each entry is an Address; the list has no initializer, so it stays null until something
        /// assigns it.
        /// </summary>
        public List<Address> ShippingAddresses { get; set; }
        public int Stamp { get; set; }
        public ItemInfo TermInfoToSave { get; set; }
        public string TIN { get; set; }
        public string CurrencyID { get; set; }
        public string CurrencyDescription { get; set; }
        public string TermID { get; set; }
        public string TermDescription { get; set; }
        public decimal Balance { get; set; }
        /// <summary>
        /// Built anew on every read from TermID and TermDescription, so edits to the returned
        /// object are not kept anywhere.
        /// </summary>
        public ItemInfo TermInfo => new() { ID = TermID, Description = TermDescription };
        /// <summary>
        /// Also rebuilt on every read; only ID and description are filled, so CurrencySymbol stays
        /// null and ExchangeRate stays 0.
        /// </summary>
        public CurrencyInfo CurrencyInfo => new() { CurrencyID = CurrencyID, CurrencyDesc = CurrencyDescription };
    }
}
