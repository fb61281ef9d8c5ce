/*
 * Defines the data shape of a request that creates supplier purchase orders. A MediatR command
 * carries a connection, a terminal and a list of orders. Each order has header, ship-to and
 * supplier fields plus a list of line items. Initializers supply defaults when a payload omits a
 * property.
 */
using FluentValidation;
using JalreTro.AppResources;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using FluentFTP;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using Dapper;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

/// <summary>
/// Implementing IRequest lets MediatR route this command to the handler registered for it, which
/// returns an Envelope of SyncResponseWelroNia.
/// </summary>
public class CreateSupPurchaseOrderListCommand : IRequest<Envelope<SyncResponseWelroNia>>
{
    public string ConnectionID { get; set; }
    public string TerminalID { get; set; }
    /// <summary>
    /// Has no initializer, so it is null if the payload omits it, unlike the per-order line list.
    /// </summary>
    public List<CreateSupPurchaseOrder> SupPurchaseOrderList { get; set; }
}

public class CreateSupPurchaseOrder
{
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public DateTime DeliveryDate { get; set; }
    public string AcDYMCompanyID { get; set; }
    public string? PostMID { get; set; }
    public bool IsConsignmentINStockOnly { get; set; } = false;
    /// <summary>
    /// "NA_LEVEL2" applies only when the property is absent from the payload. An explicit null
    /// replaces it.
    /// </summary>
    public string StockDepartmentID { get; set; } = "NA_LEVEL2";
    public string SupplierID { get; set; }
    public string TermID { get; set; }
    public string CurrencyID { get; set; }
    public decimal CurrencyRate { get; set; }
    public string LocationID { get; set; }
    public int Status { get; set; }
    public string Remark { get; set; }
    public decimal TotalPrice { get; set; }
    public DateTime CreatedOn { get; set; }
    public bool IsPendingApproval { get; set; } = false;
    public string ShipToShipVia { get; set; }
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
    public int TotalItem { get; set; } = 0;
    /// <summary>
    /// Starts empty so that an order sent without lines yields an empty list rather than null.
    /// </summary>
    public List<CreateSupPurchaseOrderD> SupPurchaseOrderDList { get; set; } = new List<CreateSupPurchaseOrderD>();
}

public class CreateSupPurchaseOrderD
{
    public string DocumentDID { get; set; }
    public int ItemNo { get; set; } = 0;
    public string StockID { get; set; }
    public string UnitID { get; set; }
    public string StockBarcode { get; set; }
    public string LocationID { get; set; }
    public decimal Quantity { get; set; } = 0;
    public string Remark { get; set; }
    public decimal UnitPrice { get; set; } = 0;
    public DateTime CreateOn { get; set; }
    public bool IsMatch { get; set; } = false;
    /// <summary>
    /// Defaults to an empty string here, while the comparison types default their match fields to
    /// "-".
    /// </summary>
    public string MatchDocumentNo { get; set; } = "";
    public string MatchType { get; set; } = "";
    public int MatchItemNo { get; set; } = 0;
}
