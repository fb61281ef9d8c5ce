/*
 * Carries the header of one credit note: customer, location, term, salesman and currency keys,
 * document dates, document-level totals in document and local currency, ship-to text, tax
 * switches, audit fields, and buyer registration and address fields. It has no methods. A header
 * and its CreditNoteDetail lines can be matched by AcCusCreditNoteMID, but nothing in either class
 * copies that value across. Nothing here sums line amounts into the Document totals either.
 */
using System;

namespace JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.CreditNote
{
    public class CreditNoteHeader
    {
        public string? AcCusCreditNoteMID { get; set; }
        public string AcCustomerID { get; set; }
        public string CustomerName { get; set; }
        public string AcLocationID { get; set; }
        /// <summary>
        /// DocumentDate and DeliveryDate are non-nullable, so an unset one holds DateTime.MinValue.
        /// CreateDate further down is DateTime? and reads null instead.
        /// </summary>
        public DateTime DocumentDate { get; set; }
        public string AcTermID { get; set; }
        public string? TermDescription { get; set; }
        public string AcSalesmanID { get; set; }
        public DateTime DeliveryDate { get; set; }
        public decimal DocumentItemGrossTotal { get; set; } = 0;
        public decimal DocumentItemDiscountTotal { get; set; } = 0;
        public decimal DocumentItemTotalPrice { get; set; } = 0;
        public decimal DocumentDiscountAmount { get; set; } = 0;
        public decimal DocumentNetAmount { get; set; } = 0;
        public decimal DocumentFinalAmount { get; set; } = 0;
        public decimal DocumentCentBalance { get; set; } = 0;
        public decimal DocumentLocalCentBalance { get; set; } = 0;
        public string AcCurrencyID { get; set; }
        public string? CurrencyDescription { get; set; }
        /// <summary>
        /// This starts at 0, and nothing in this class looks it up from AcCurrencyID or uses it to
        /// derive DocumentLocalFinalAmount or DocumentLocalCentBalance. The caller supplies each of
        /// these.
        /// </summary>
        public decimal CurrencyRate { get; set; } = 0;
        public decimal DocumentLocalFinalAmount { get; set; } = 0;
        public string? RefDocumentNo { get; set; } = null;
        public string? AcEInvoiceDocumentFlowID { get; set; } = null;
        public string? DocumentRemark { get; set; } = null;
        /// <summary>
        /// IsCancel is non-nullable with no initializer, so it is null on a new instance. Being a
        /// string, it accepts any text.
        /// </summary>
        public string IsCancel { get; set; }
        public string? DocumentYourReference { get; set; } = null;
        /// <summary>
        /// AddressInfo and the flat ShipTo fields below are independent properties. Setting one
        /// does not fill the other.
        /// </summary>
        public Address? AddressInfo { get; set; } = null;
        public string? ShipToAddress1 { get; set; } = null;
        public string? ShipToAddress2 { get; set; } = null;
        public string? ShipToAddress3 { get; set; } = null;
        public string? ShipToAddress4 { get; set; } = null;
        public string? ShipToPhone1 { get; set; } = null;
        public string? ShipToPhone2 { get; set; } = null;
        public string? ShipToFax { get; set; } = null;
        public string? ShipToContact1 { get; set; } = null;
        public string? ShipToContact2 { get; set; } = null;
        public string? ShipToAttention { get; set; } = null;
        /// <summary>
        /// These switches are nullable strings, not bools, so they can be null and the class sets
        /// no allowed values. IsUseTransactionBuyerElement at the end is the only bool here and
        /// defaults to false.
        /// </summary>
        public string? IsEnableGST { get; set; }
        public string? IsEnableSLT { get; set; }
        public string? IsEnableSVT { get; set; }
        public string? IsRoundCent { get; set; }
        public string? CreateBy { get; set; } = null;
        public DateTime? CreateDate { get; set; }
        public string? EditBy { get; set; } = null;
        /// <summary>
        /// All the _Buyer fields start as null, so an instance built without them carries no buyer
        /// registration or address data.
        /// </summary>
        public string? EInvoiceRegName_Buyer { get; set; } = null;
        public string? EInvoiceRegTIN_Buyer { get; set; } = null;
        public string? EInvoiceRegNumber_Buyer { get; set; } = null;
        public string? EInvoiceBuyerIsMalaysian { get; set; } = null;
        public string? EInvoiceBuyerRegType { get; set; } = null;
        public string? EInvoiceRegSSTNumber_Buyer { get; set; } = null;
        public string? EInvoiceRegEmail_Buyer { get; set; } = null;
        public string? EInvoiceAddressLine0_Buyer { get; set; } = null;
        public string? EInvoiceAddressLine1_Buyer { get; set; } = null;
        public string? EInvoiceAddressLine2_Buyer { get; set; } = null;
        public string? EInvoiceAddressPostalZone_Buyer { get; set; } = null;
        public string? EInvoiceAddressCityName_Buyer { get; set; } = null;
        public string? AcEInvoiceAddressStateID_Buyer { get; set; } = null;
        public string? AcEInvoiceAddressCountryID_Buyer { get; set; } = null;
        public string? EInvoiceRegContactNumber_Buyer { get; set; } = null;
        public bool IsUseTransactionBuyerElement { get; set; } = false;
    }
}
