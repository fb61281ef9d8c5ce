/*
 * Defines InvoiceHeader, a logic-free record of one invoice's header. It covers customer and
 * currency, document totals, ship-to lines, tax-enable flags, audit fields and a block of fields
 * with the _Buyer suffix. It shares the AcCusInvoiceMID property name with AcCusInvoiceD and
 * InvoiceDetail. Nothing is computed, so the totals and their local counterparts are independent
 * values set by whoever fills the object, and the varchar sizes in the trailing comments are not
 * enforced.
 */
using System;

namespace JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Invoice
{
    /// <summary>
    /// DocumentDate and DeliveryDate are non-nullable and start at DateTime.MinValue, while
    /// CreateDate is DateTime? and starts null. Only CreateDate can therefore tell an unset value
    /// apart from a real one.
    /// </summary>
    public class InvoiceHeader
    {
        
        public string AcCusInvoiceMID { get; set; }  // varchar(15)
        public string AcCustomerID { get; set; }  // varchar(30)
        public string CustomerName { get; set; }  // varchar(100)
        public string AcLocationID { get; set; }  // varchar(30)
        public DateTime DocumentDate { get; set; }  // datetime
        public string AcTermID { get; set; }  // varchar(30)
        public string TermDescription { get; set; }  // varchar(30)

        public string AcSalesmanID { get; set; }  // varchar(30)
        public DateTime DeliveryDate { get; set; }  // datetime
        /// <summary>
        /// The document totals are separate decimals. For example, DocumentFinalAmount is not
        /// derived here from DocumentNetAmount and DocumentCentBalance, and
        /// DocumentLocalFinalAmount is not derived from CurrencyRate.
        /// </summary>
        public decimal DocumentItemGrossTotal { get; set; }  // decimal(15,2)
        public decimal DocumentItemDiscountTotal { get; set; }  // decimal(15,2)
        public decimal DocumentItemTotalPrice { get; set; }  // decimal(15,2)
        public decimal DocumentDiscountAmount { get; set; }  // decimal(15,2)
        public decimal DocumentNetAmount { get; set; }  // decimal(15,2)
        public decimal DocumentFinalAmount { get; set; }  // decimal(15,2)
        public decimal DocumentCentBalance { get; set; }  // decimal(15,2)
        public decimal DocumentLocalCentBalance { get; set; }  // decimal(15,2)
        public string AcCurrencyID { get; set; }  // varchar(30)
        public string CurrencyDescription { get; set; }  // varchar(30)
        public decimal CurrencyRate { get; set; }  // decimal(15,2)
        public decimal DocumentLocalFinalAmount { get; set; }  // decimal(15,2)
        public string RefDocumentNo { get; set; }  // varchar(30)
        public string AcEInvoiceDocumentFlowID { get; set; }  // varchar(3)
        public string DocumentRemark { get; set; }  // varchar(255)
        public string IsCancel { get; set; }  // varchar(1)
        public string DocumentYourReference { get; set; }  // varchar(30)
        /// <summary>
        /// AddressInfo is a reference with no initializer, so it is null on a new header. Reading
        /// any member through it before assignment throws NullReferenceException.
        /// </summary>
        public Address AddressInfo { get; set; } // Type: Address

        public string ShipToAddress1 { get; set; }  // varchar(50)
        public string ShipToAddress2 { get; set; }  // varchar(50)
        public string ShipToAddress3 { get; set; }  // varchar(50)
        public string ShipToAddress4 { get; set; }  // varchar(50)
        public string ShipToPhone1 { get; set; }  // varchar(20)
        public string ShipToPhone2 { get; set; }  // varchar(20)
        public string ShipToFax { get; set; }  // varchar(20)
        public string ShipToContact1 { get; set; }  // varchar(50)
        public string ShipToContact2 { get; set; }  // varchar(50)
        public string ShipToAttention { get; set; }  // varchar(50)
        /// <summary>
        /// IsEnableGST, IsEnableSLT, IsEnableSVT and IsRoundCent are one-character flag strings,
        /// not bools, so they start null and accept any text.
        /// </summary>
        public string IsEnableGST { get; set; }  // varchar(1)
        public string IsEnableSLT { get; set; }  // varchar(1)
        public string IsEnableSVT { get; set; }  // varchar(1)
        public string IsRoundCent { get; set; }  // varchar(1)
        public string CreateBy { get; set; }  // varchar(30)
        public DateTime? CreateDate { get; set; }  // datetime
        /// <summary>
        /// EditBy is a non-nullable string here, although AcCusInvoiceD marks its EditBy nullable,
        /// and both start null at runtime. The header has no EditDate or Stamp property to go with
        /// it.
        /// </summary>
        public string EditBy { get; set; }  // varchar(30)
        public string EInvoiceRegName_Buyer { get; set; }  // varchar(150)
        public string EInvoiceRegTIN_Buyer { get; set; }  // varchar(25)
        public string EInvoiceRegNumber_Buyer { get; set; }  // varchar(25)
        public string EInvoiceBuyerIsMalaysian { get; set; }  // varchar(1)
        public string EInvoiceBuyerRegType { get; set; }  // varchar(25)
        public string EInvoiceRegSSTNumber_Buyer { get; set; }  // varchar(25)
        public string EInvoiceRegEmail_Buyer { get; set; }  // varchar(150)
        public string EInvoiceAddressLine0_Buyer { get; set; }  // varchar(500)
        public string EInvoiceAddressLine1_Buyer { get; set; }  // varchar(500)
        public string EInvoiceAddressLine2_Buyer { get; set; }  // varchar(500)
        public string EInvoiceAddressPostalZone_Buyer { get; set; }  // varchar(25)
        public string EInvoiceAddressCityName_Buyer { get; set; }  // varchar(50)
        public string AcEInvoiceAddressStateID_Buyer { get; set; }  // varchar(3)
        public string AcEInvoiceAddressCountryID_Buyer { get; set; }  // varchar(2)
        public string EInvoiceRegContactNumber_Buyer { get; set; }  // varchar(25)
        /// <summary>
        /// This is the only property in the class with an initializer and its only bool. Since
        /// false is also the default for bool, removing the initializer would not change a new
        /// instance.
        /// </summary>
        public bool IsUseTransactionBuyerElement { get; set; } = false;

    }
}
