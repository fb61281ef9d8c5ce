/*
 * Holds the payload returned by the compare handler: the setup check result plus a list of
 * document headers. Each header carries its per-item details, ERP and GalsaRo item counts, and
 * quantity totals. Procedure rows map one-to-one into details through
 * CompareResponseDetailsStockTakeCycle.MapFromEntity. The header's MapFromEntity seeds the totals
 * from a document's first row, and the handler adds each later row to them.
 */
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class CompareStockTakeCycleListResponse
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
    public List<CompareResponseStockTakeCycle> CompareList { get; set; }
}

public class CompareResponseStockTakeCycle
{
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public string ConnectionID { get; set; }
    /// <summary>
    /// MapFromEntity always overwrites this value from the first row, so the false default holds
    /// only for headers built another way.
    /// </summary>
    public bool IsAllMatch { get; set; } = false;
    public List<CompareResponseDetailsStockTakeCycle> DetailsList { get; set; } = new List<CompareResponseDetailsStockTakeCycle>();
    public int TotalItemERP { get; set; } = 0;
    public int TotalItemGalsaRo { get; set; } = 0;
    public decimal TotalQtyERP { get; set; } = 0m;
    public decimal TotalQtyGalsaRo { get; set; } = 0m;
    /// <summary>
    /// Seeds from a document's first row: one ERP item, and one GalsaRo item unless the row is
    /// flagged missing. ConnectionID is the caller's value, not the row's.
    /// </summary>
    public static CompareResponseStockTakeCycle MapFromEntity(ExecCompareResponseStockTakeCycle details, string ConnectionID)
    {
        // The one-element list lets the IsAllMatch expression read the flags from the mapped
        // detail. With a single row, the result is true only when neither flag is "Y".
        List<CompareResponseDetailsStockTakeCycle> detailsList = [CompareResponseDetailsStockTakeCycle.MapFromEntity(details)];
        return new CompareResponseStockTakeCycle
        {
            DocumentMID = details.DocumentMID,
            DocumentDate = details.DocumentDate,
            ConnectionID = ConnectionID,
            IsAllMatch = !detailsList.Where(x => x.IsQuantityMismatch == "Y" || x.IsMissingInGalsaRo == "Y").Any(),
            DetailsList = detailsList,
            TotalItemGalsaRo = details.IsMissingInGalsaRo == "Y" ? 0 : 1,
            TotalItemERP = 1,
            TotalQtyGalsaRo = details.GalsaRo_Quantity,
            TotalQtyERP = details.ERP_Quantity,
        };
    }
}
public class CompareResponseDetailsStockTakeCycle
{
    public string DocumentDID { get; set; }
    public string DocumentMID { get; set; }
    public int ItemNo { get; set; }
    /// <summary>
    /// StockID and StockUOMID take the ERP side's values. The GalsaRo_StockID and GalsaRo_UOM
    /// columns are not carried into the details.
    /// </summary>
    public string StockID { get; set; }
    public string StockUOMID { get; set; }
    public decimal QuantityERP { get; set; } = 0;
    public decimal QuantityGalsaRo { get; set; } = 0;
    /// <summary>
    /// QuantityDifference is copied from the procedure's column, not recomputed from QuantityERP
    /// and QuantityGalsaRo.
    /// </summary>
    public decimal QuantityDifference { get; set; } = 0;
    /// <summary>
    /// MapFromEntity copies both flags from the row, so these "Y" defaults hold only for a detail
    /// built without it.
    /// </summary>
    public string IsMissingInGalsaRo { get; set; } = "Y";
    public string IsQuantityMismatch { get; set; } = "Y";
    public static CompareResponseDetailsStockTakeCycle MapFromEntity(ExecCompareResponseStockTakeCycle details)
    {
        return new CompareResponseDetailsStockTakeCycle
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
            IsQuantityMismatch = details.IsQuantityMismatch,
        };
    }
}
/// <summary>
/// Row shape of WelroNia_CompareStockTakeCycleList. Dapper matches columns by name, so a renamed
/// property keeps its default, and the flags then read as "Y".
/// </summary>
public class ExecCompareResponseStockTakeCycle
{
    public string DocumentDID { get; set; }
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public int ItemNo { get; set; } = 0;
    public string ERP_StockID { get; set; }
    public string GalsaRo_StockID { get; set; }
    public string ERP_UOM { get; set; }
    public string GalsaRo_UOM { get; set; }
    public decimal ERP_Quantity { get; set; } = 0m;
    public decimal GalsaRo_Quantity { get; set; } = 0m;
    public decimal QuantityDifference { get; set; } = 0m;
    public string IsMissingInGalsaRo { get; set; } = "Y";
    public string IsQuantityMismatch { get; set; } = "Y";
}
