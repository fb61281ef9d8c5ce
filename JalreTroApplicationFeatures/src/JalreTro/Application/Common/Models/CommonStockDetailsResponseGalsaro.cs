/*
 * Holds one stock item's details: its IDs, barcode, description and image, its classification IDs,
 * company and location, balances, costs, five price levels, point-of-sale and promotion prices and
 * dates, and status flags.
 */
namespace JalreTro.Application.Common.Models;

public class CommonStockDetailsResponseGalsaro
{
    public string? AcStockID { get; set; }
    public string? AcStockUOMID { get; set; }
    public string? StockBarcode { get; set; }
    public string? StockDescription1 { get; set; }
    public byte[]? StockImage { get; set; }
    public string? StockISBN { get; set; }
    public string? StockArticleNo { get; set; }
    public string? AcStockBrandID { get; set; }
    public string? AcStockCategoryID { get; set; }
    public string? AcStockGroupID { get; set; }
    public string? AcStockColorID { get; set; }
    public string? AcStockSizeID { get; set; }
    public string? AcStockUDGroup1ID { get; set; }
    public string? AcStockUDGroup2ID { get; set; }
    public string? AcStockUDGroup3ID { get; set; }
    public string? AcStockDepartmentID { get; set; }
    public string? AcCompanyID { get; set; }
    public string? AcLocationID { get; set; }
    /// <summary>
    /// The decimals and bools below default to 0 and false when a source leaves them unset, unlike
    /// the nullable strings, so a zero quantity or price cannot be told apart from a missing one.
    /// </summary>
    public decimal BalanceQuantity { get; set; }
    public decimal BalanceQuantityLocation { get; set; }
    public decimal StockCost { get; set; }
    public decimal StockReferenceCost { get; set; }
    public decimal StockPrice1 { get; set; }
    public decimal StockPrice2 { get; set; }
    public decimal StockPrice3 { get; set; }
    public decimal StockPrice4 { get; set; }
    public decimal StockPrice5 { get; set; }
    public decimal StockPOSPrice { get; set; }
    public decimal StockPOSPromoPrice { get; set; }
    public decimal StockPOSPromoMemberPrice { get; set; }
    public decimal StockDiscountAmount { get; set; }
    public decimal StockDiscountAmountForMember { get; set; }
    /// <summary>
    /// Both dates are nullable, so a promotion may lack a start or an end. HasPromo is a separate
    /// flag, and nothing in this class ties it to these dates.
    /// </summary>
    public DateTime? PromoStartDate { get; set; }
    public DateTime? PromoEndDate { get; set; }
    public bool HasPromo { get; set; }
    public bool IsActive { get; set; }
    public bool IsConsignIn { get; set; }
    public bool IsMasterBarcode { get; set; }
}
