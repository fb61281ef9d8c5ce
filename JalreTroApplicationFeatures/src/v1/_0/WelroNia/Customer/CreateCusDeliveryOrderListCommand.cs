/*
 * Request payload for the delivery-order sync, which MediatR routes to a handler that answers with
 * an Envelope of SyncResponseWelroNia. That handler writes each CreateCusDeliveryOrder as one
 * header row and each entry of its CusDeliveryOrderDList as one line row.
 */
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Customer;

public class CreateCusDeliveryOrderListCommand : IRequest<Envelope<SyncResponseWelroNia>>
{
    public string ConnectionID { get; set; }
    /// <summary>
    /// The handler passes this to the setup check and stores the terminal ID that check returns,
    /// not this value.
    /// </summary>
    public string TerminalID { get; set; }
    public List<CreateCusDeliveryOrder> CusDeliveryOrderList { get; set;}
}

public class CreateCusDeliveryOrder
{
    /// <summary>
    /// Header key; the handler also keeps its last five characters as PostMID, so it must be at
    /// least five characters long or the whole batch fails.
    /// </summary>
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public string CustomerID { get; set; }
    public string SalesmanID { get; set; }
    public string TermID { get; set; }
    public string CurrencyID { get; set; }
    public decimal CurrencyRate { get; set; }
    public string LocationID { get; set; }
    public int Status { get; set; }
    public bool IsConsignmentINStockOnly { get; set; } = false;
    public string Remark { get; set; }
    public bool IsPendingApproval { get; set; } = false;
    public int TotalItem { get; set; } = 0;
    /// <summary>
    /// The handler also copies this into the header's DeliveryDate.
    /// </summary>
    public DateTime CreatedOn { get; set; }
    public string ShipToRemark { get; set; }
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
    /// <summary>
    /// Starts empty, so a document sent without lines stores only its header row.
    /// </summary>
    public List<CreateCusDeliveryOrderD> CusDeliveryOrderDList { get; set; } = new List<CreateCusDeliveryOrderD>();
}

public class CreateCusDeliveryOrderD
{
    public string DocumentDID { get; set; }
    public string StockID { get; set; }
    public string UnitID { get; set; }
    public string StockBarcode { get; set; }
    public decimal Quantity { get; set; }
    public int ItemNo { get; set; } = 0;
    public string Remark { get; set; }
    public bool IsMatch { get; set; } = false;
    /// <summary>
    /// These defaults go unchanged to the line insert, which sends them as given and maps none of
    /// them to DBNull.
    /// </summary>
    public string MatchDocumentNo { get; set; } = "";
    public string MatchType { get; set; } = "";
    public int MatchItemNo { get; set; } = 0;
    public DateTime CreateOn { get; set; }
}
