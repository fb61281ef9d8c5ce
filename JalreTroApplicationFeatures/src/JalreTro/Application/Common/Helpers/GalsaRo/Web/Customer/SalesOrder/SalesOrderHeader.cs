/*
 * Holds the header of one customer sales order as plain auto-properties: customer, location, term,
 * salesman and currency ids with their descriptions, document and delivery dates, document totals,
 * ship-to details and flag-like string values. It has no logic, so nothing here checks the totals
 * against each other or fills the description fields from the ids.
 */
namespace JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.SalesOrder;

using JalreTro.Application;
using System;
using Microsoft.Data.SqlClient;
using Dapper;
using System.Data.Common;
using System.Web;
using JalreTro.Application.Common.Helpers.GalsaRo.Inventory;


using JalreTro.Domain.Entities;




public class SalesOrderHeader
    {
        public string AcCusSalesOrderMID {get;set;}

        public string AcCustomerID { get; set; }

        public string CustomerName { get; set; }

        public string AcLocationID {get;set;}
        /// <summary>
        /// DocumentDate and DeliveryDate are non-nullable, so an unset value reads as
        /// DateTime.MinValue rather than null, unlike CreateDate below.
        /// </summary>
        public DateTime DocumentDate { get; set; }
        public string AcTermID { get; set; }

        public string TermDescription { get; set; }
        public string AcSalesmanID { get; set; }
        public DateTime DeliveryDate { get; set; }
        /// <summary>
        /// The amount fields are independent decimals; nothing here derives DocumentNetAmount,
        /// DocumentFinalAmount or DocumentLocalFinalAmount from the others or from CurrencyRate.
        /// </summary>
        public decimal DocumentItemGrossTotal { get; set; }
        public decimal DocumentItemDiscountTotal { get; set; }
        public decimal DocumentItemTotalPrice {get;set;}
        public decimal DocumentDiscountAmount { get; set; }
        public decimal DocumentNetAmount { get; set; }
        public decimal DocumentFinalAmount { get; set; }
        public decimal DocumentCentBalance { get; set; }
        public decimal DocumentLocalCentBalance { get; set; }
        public string AcCurrencyID { get; set; }
        public string CurrencyDescription { get; set; }
        public decimal CurrencyRate { get; set; }
        public decimal DocumentLocalFinalAmount { get; set; }
        public string RefDocumentNo { get; set; }
        public string DocumentRemark { get; set; }
        public string IsCancel { get;set;}

        public string DocumentYourReference { get; set; }

        /// <summary>
        /// A nullable Address object held alongside the flat ShipTo fields; nothing in this class
        /// copies values between the two.
        /// </summary>
        public Address? AddressInfo { get; set; }

        public string ShipToAddress1 { get; set; }

        public string ShipToAddress2 { get; set; }
        public string ShipToAddress3 { get; set; }

        public string ShipToAddress4 { get; set; }
        public string ShipToPhone1 { get; set; }

        public string ShipToPhone2 { get; set; }
        public string ShipToFax { get; set; }

        public string ShipToContact1 { get; set; }

        public string ShipToContact2 { get; set; }
        public string ShipToAttention { get; set; }
        public string IsEnableGST { get; set; }
        
        public string IsEnableSLT { get; set; }
        public string IsEnableSVT { get; set; }
        public string IsRoundCent { get; set; }
        public string CreateBy { get;set;}
        public DateTime? CreateDate { get;set;}

        public string EditBy {get;set;}
    }
