/*
 * Holds a quotation's header as settable properties with no logic: the customer, currency,
 * location, salesman and term IDs, the dates, cent balances, remarks, the GST, SLT and SVT flags,
 * and the ship-to address as separate text fields.
 */
namespace JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Quotation
{
    /// <summary>
    /// Header of a customer quotation (AcCusQuotationM).
    /// </summary>
    public class QuotationHeader
    {
        public string AcCurrencyID { get; set; }
        public string AcCusQuotationMID { get; set; }
        public string AcCustomerID { get; set; }
        public string AcLocationID { get; set; }
        public string AcSalesmanID { get; set; }
        public string AcTermID { get; set; }
        /// <summary>
        /// Declared nullable, unlike the other reference-type properties here, so a header may
        /// carry no AddressInfo at all.
        /// </summary>
        public Address? AddressInfo { get; set; }
        public string CreateBy { get; set; }
        public decimal CurrencyRate { get; set; }
        /// <summary>
        /// Not nullable, so an unset date is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DeliveryDate { get; set; }
        public decimal DocumentCentBalance { get; set; }
        public DateTime DocumentDate { get; set; }
        public decimal DocumentLocalCentBalance { get; set; }
        public string DocumentRemark { get; set; }
        public string DocumentYourReference { get; set; }
        /// <summary>
        /// The IsEnable and IsRoundCent flags are text, not bools.
        /// </summary>
        public string IsEnableGST { get; set; }
        public string IsEnableSLT { get; set; }
        public string IsEnableSVT { get; set; }
        public string IsRoundCent { get; set; }
        public string RefDocumentNo { get; set; }
        public string ShipToAddress1 { get; set; }
        public string ShipToAddress2 { get; set; }
        public string ShipToAddress3 { get; set; }
        public string ShipToAddress4 { get; set; }
        public string ShipToAttention { get; set; }
        public string ShipToContact1 { get; set; }
        public string ShipToContact2 { get; set; }
        public string ShipToFax { get; set; }
        public string ShipToPhone1 { get; set; }
        public string ShipToPhone2 { get; set; }
    }
}
