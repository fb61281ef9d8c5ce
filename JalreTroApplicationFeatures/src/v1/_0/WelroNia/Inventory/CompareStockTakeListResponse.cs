/*
 * Defines the response shapes for the stock-take comparison. The outer response carries the setup
 * check and one summary per document, and each summary holds its detail rows.
 * ExecCompareResponseStockTake receives the stored procedure's rows. The two MapFromEntity methods
 * turn a row into a detail and seed a summary from a document's first row. The handler then adds
 * each later row to that summary's totals and flags.
 */
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class CompareStockTakeListResponse
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
    public List<CompareResponseStockTake> CompareList { get; set; }
}

public class CompareResponseStockTake
{
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public string ConnectionID { get; set; }
    /// <summary>
    /// The default only matters when a summary is built without MapFromEntity. The mapping always
    /// sets this value.
    /// </summary>
    public bool IsAllMatch { get; set; } = false;
    public int TotalItemERP { get; set; } = 0;
    public int TotalItemGalsaRo { get; set; } = 0;
    public decimal TotalQtyERP { get; set; } = 0;
    public decimal TotalQtyGalsaRo { get; set; } = 0;
    public List<CompareResponseDetailsStockTake> DetailsList { get; set; } = new();

    public static CompareResponseStockTake MapFromEntity(ExecCompareResponseStockTake details, string ConnectionID)
    {
        var lst = new List<CompareResponseDetailsStockTake>() { CompareResponseDetailsStockTake.MapFromEntity(details) };

        return new CompareResponseStockTake()
        {
            DocumentMID = details.DocumentMID,
            DocumentDate = details.DocumentDate,
            ConnectionID = ConnectionID,
            IsAllMatch = !lst.Where(x => x.IsQuantityMismatch == "Y" || x.IsMissingInGalsaRo == "Y").Any(),
            DetailsList = lst,
            TotalItemGalsaRo = details.IsMissingInGalsaRo == "Y" ? 0 : 1,
            TotalItemERP = 1,
            TotalQtyGalsaRo = details.GalsaRo_Quantity,
            TotalQtyERP = details.ERP_Quantity,
        };
    }

}

public class CompareResponseDetailsStockTake
{
    public string DocumentDID { get; set; }
    public string DocumentMID { get; set; }
    public int ItemNo { get; set; }
    public string StockID { get; set; }
    public string StockUOMID { get; set; }
    /// <summary>
    /// These "Y" defaults apply only to objects built by hand. MapFromEntity overwrites them with
    /// the row's values, which may be null.
    /// </summary>
    public string IsMissingInGalsaRo { get; set; } = "Y";
    public string IsQuantityMismatch { get; set; } = "Y";
    public decimal QuantityERP { get; set; } = 0;
    public decimal QuantityGalsaRo { get; set; } = 0;
    public decimal QuantityDifference { get; set; } = 0;

    public static CompareResponseDetailsStockTake MapFromEntity(ExecCompareResponseStockTake details)
    {
        return new CompareResponseDetailsStockTake()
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
/// This is the row shape returned by WelroNia_CompareStockTakeList. Dapper maps columns by name, so
/// renaming a property also requires a matching column name.
/// </summary>
public class ExecCompareResponseStockTake
{
    public string DocumentDID { get; set; }
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public int ItemNo { get; set; } = 0;
    public string ERP_StockID { get; set; }
    public string GalsaRo_StockID { get; set; }
    public string IsMissingInGalsaRo { get; set; } = "Y";
    public string IsQuantityMismatch { get; set; } = "Y";
    public string ERP_UOM { get; set; }
    public string GalsaRo_UOM { get; set; }
    public decimal ERP_Quantity { get; set; } = 0;
    public decimal GalsaRo_Quantity { get; set; } = 0;
    public decimal QuantityDifference { get; set; } = 0;
}
