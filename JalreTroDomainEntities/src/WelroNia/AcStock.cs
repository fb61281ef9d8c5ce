/*
 * A stock item record held as plain properties: keys, barcode, description, quantities, cost, five
 * price tiers, grouping references, and sync and concurrency fields. It carries
 * AcWelroNiaConnectionID, the same key the document headers in this namespace carry, so an item
 * can be tied to one connection.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

public class AcStock : IConcurrencyStamp
{
    public string AcDYMStockID { get; set; }
    public string AcDYMUOMID { get; set; }
    public string? StockBarcode { get; set; }
    public string AcWelroNiaConnectionID { get; set; }
    public string Description { get; set; }
    public string AcDYMCategoryID { get; set; }
    public string? ThumbnailUrl { get; set; }
    /// <summary>
    /// Each decimal has a backing field set to 0, and its accessors pass values straight through,
    /// so a read before any set returns 0 and a negative value is stored as given.
    /// </summary>
    private decimal balanceQuantity = 0;
    public decimal BalanceQuantity { get => balanceQuantity; set => balanceQuantity = value; }
    private decimal minQuantity = 0;
    public decimal MinQuantity { get => minQuantity; set => minQuantity = value; }
    private decimal stockCost = 0;
    public decimal StockCost { get => stockCost; set => stockCost = value; }
    private decimal stockPrice1 = 0;
    public decimal StockPrice1 { get => stockPrice1; set => stockPrice1 = value; }
    private decimal stockPrice2 = 0;
    public decimal StockPrice2 { get => stockPrice2; set => stockPrice2 = value; }
    private decimal stockPrice3 = 0;
    public decimal StockPrice3 { get => stockPrice3; set => stockPrice3 = value; }
    private decimal stockPrice4 = 0;
    public decimal StockPrice4 { get => stockPrice4; set => stockPrice4 = value; }
    private decimal stockPrice5 = 0;
    public decimal StockPrice5 { get => stockPrice5; set => stockPrice5 = value; }
    public string? AcDYMStockBrandID { get; set; }
    public string? AcDYMStockGroupID { get; set; }
    public string? AcDYMStockColorID { get; set; }
    public string? AcDYMStockSizeID { get; set; }
    /// <summary>
    /// The three user-defined group ID and description pairs start as "NA", so these non-nullable
    /// strings hold a value on a new object.
    /// </summary>
    public string AcDYMStockUDGroup1ID { get; set; } = "NA";
    public string AcDYMStockUDGroup1Desc { get; set; } = "NA";
    public string AcDYMStockUDGroup2ID { get; set; } = "NA";
    public string AcDYMStockUDGroup2Desc { get; set; } = "NA";
    public string AcDYMStockUDGroup3ID { get; set; } = "NA";
    public string AcDYMStockUDGroup3Desc { get; set; } = "NA";
    /// <summary>
    /// These are nullable yet default to "NA_LEVEL2"; an explicit null still replaces the default.
    /// </summary>
    public string? StockDepartmentID { get; set; } = "NA_LEVEL2";
    public string? StockDepartmentLevel2ID { get; set; } = "NA_LEVEL2";
    /// <summary>
    /// Flags held as strings, not bools; no allowed values are checked here.
    /// </summary>
    public string? StockIsWeightItem { get; set; }
    public string? StockIsBOMItem { get; set; }
    public string? StockISBN { get; set; }
    /// <summary>
    /// IsMasterBarcode starts false, and IsActive has no initializer, so a new item is also
    /// inactive until IsActive is set.
    /// </summary>
    public bool IsMasterBarcode { get; set; } = false;
    public string? SyncedBy { get; set; }
    /// <summary>
    /// SyncedOn is non-nullable, so it reads DateTime.MinValue until assigned.
    /// </summary>
    public DateTime SyncedOn { get; set; }
    public string? ConcurrencyStamp { get; set; }
    public string? StockArticleNo { get; set; }
    public bool IsActive { get; set; }
    public string? StockIsConsignIn { get; set; }
}
