/*
 * Carries the result of the purchase requisition comparison: a response holding the setup check
 * and a list of document headers, each owning its detail lines and running totals. Both
 * MapFromEntity methods turn one flat ExecCompareResponsePurchaseReq row into these shapes. The
 * header version also builds the first detail line, sets the starting totals and decides the
 * starting match flag, and the handler then adds the document's further rows.
 */
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;
using System;
using System.Collections.Generic;
using System.Linq;

public class CompareSupPurchaseReqListResponse
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
    public List<CompareResponsePurchaseReq> CompareList { get; set; }
}

public class CompareResponsePurchaseReq
{
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public DateTime DeliveryDate { get; set; }
    public string ConnectionID { get; set; }
    /// <summary>
    /// These defaults matter only for objects built directly, since MapFromEntity always assigns
    /// IsAllMatch and the totals.
    /// </summary>
    public bool IsAllMatch { get; set; } = false;
    public string? StockDepartmentIDERP { get; set; }
    public string? StockDepartmentIDGalsaRo { get; set; }
    public bool IsEnableStockDepartmentControl { get; set; } = false;
    public string? RequestorPOIDERP { get; set; }
    public string? RequestorPOIDGalsaRo { get; set; }
    /// <summary>
    /// DetailsList starts non-null, so the handler can add further lines without a check.
    /// </summary>
    public List<CompareResponseDetailsPurchaseReq> DetailsList { get; set; } = new List<CompareResponseDetailsPurchaseReq>();
    public int TotalItemERP { get; set; } = 0;
    public int TotalItemGalsaRo { get; set; } = 0;
    public decimal TotalQtyERP { get; set; } = 0;
    
    public decimal TotalQtyGalsaRo { get; set; } = 0;
    
    /// <summary>
    /// mappedDetails holds only this row, so the Where/Any test checks just its flags. IsAllMatch
    /// also needs equal requestor IDs and equal stock department IDs; string equality is ordinal,
    /// and two nulls count as equal. TotalItemGalsaRo is 0 only for an exact "Y", so a null or
    /// other flag counts as present. Example: quantities 4 and 4 with flags "N" and "N" but
    /// different requestor IDs give IsAllMatch false, with both quantity totals 4.
    /// </summary>
    public static CompareResponsePurchaseReq MapFromEntity(ExecCompareResponsePurchaseReq details, string ConnectionID, bool isEnableStockDepartmentControl = false)
    {
        // Map Details
        var mappedDetails = new List<CompareResponseDetailsPurchaseReq>()
        {
            CompareResponseDetailsPurchaseReq.MapFromEntity(details)
        };
    
        // Create the response object
        return new CompareResponsePurchaseReq
        {
            DocumentMID = details.DocumentMID,
            DocumentDate = details.DocumentDate,
            DeliveryDate = details.DeliveryDate,
            IsEnableStockDepartmentControl = isEnableStockDepartmentControl,
            StockDepartmentIDGalsaRo = details.GalsaRo_StockDepartmentID,
            StockDepartmentIDERP = details.ERP_StockDepartmentID,
            ConnectionID = ConnectionID,
            IsAllMatch = !mappedDetails.Where(x => x.IsQuantityMismatch == "Y" || x.IsMissingInGalsaRo == "Y").Any() && details.ERP_PORequestorID == details.GalsaRo_PORequestorID && details.ERP_StockDepartmentID == details.GalsaRo_StockDepartmentID,
            RequestorPOIDGalsaRo = details.GalsaRo_PORequestorID,
            RequestorPOIDERP = details.ERP_PORequestorID,
            DetailsList = mappedDetails,
            TotalItemGalsaRo = details.IsMissingInGalsaRo == "Y" ? 0 : 1, 
            TotalItemERP = 1,
            TotalQtyGalsaRo = details.GalsaRo_Quantity,
            TotalQtyERP = details.ERP_Quantity,
        };
    }
}

public class CompareResponseDetailsPurchaseReq
{
    public string DocumentDID { get; set; }
    public string DocumentMID { get; set; }
    public int ItemNo { get; set; }
    public string StockID { get; set; }
    public string StockUOMID { get; set; }
    public decimal QuantityERP { get; set; }
    public decimal QuantityGalsaRo { get; set; }
    public decimal QuantityDifference { get; set; }
    /// <summary>
    /// MapFromEntity replaces these "Y" defaults with the row's values, including null when the row
    /// has none.
    /// </summary>
    public string IsMissingInGalsaRo { get; set; } = "Y";
    public string IsQuantityMismatch { get; set; } = "Y";
    
    /// <summary>
    /// Stock and unit come only from the ERP columns, so a line missing in GalsaRo still carries
    /// them. QuantityDifference is taken from the row as delivered and is not recalculated here.
    /// </summary>
    public static CompareResponseDetailsPurchaseReq MapFromEntity(ExecCompareResponsePurchaseReq details)
    {
        return new CompareResponseDetailsPurchaseReq
        {
            DocumentMID = details.DocumentMID,
            DocumentDID = details.DocumentDID,
            ItemNo = details.ItemNo,
            StockID = details.ERP_StockID,
            StockUOMID = details.ERP_UOM,
            QuantityERP = details.ERP_Quantity,
            QuantityGalsaRo = details.GalsaRo_Quantity,
            QuantityDifference = details.QuantityDifference,
            IsMissingInGalsaRo = details.IsMissingInGalsaRo,
            IsQuantityMismatch = details.IsQuantityMismatch
        };
    }
}
