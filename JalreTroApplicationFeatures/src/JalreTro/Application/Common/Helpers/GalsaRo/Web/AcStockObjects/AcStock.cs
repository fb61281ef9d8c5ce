/*
 * Flat stock record for one item: ID, barcode, names and unit of measure, reference cost, item
 * price and stock cost with costing method, markup settings, type, brand, group, category, color,
 * size and user-defined group descriptions, five price tiers with margins, and quantity levels.
 */
namespace JalreTro.Application.Common.Helpers.GalsaRo.Web.AcStockObjects
{
    /// <summary>
    /// One stock item with its prices, costs and levels (Acvw_AcStockCompany, under the aliases the stock detail query gives).
    /// </summary>
    public class AcStock
    {
        /// <summary>
        /// An integer, unlike the decimal quantities below; StockHeader has a TotalStock field of
        /// the same type.
        /// </summary>
        public int TotalStock { get; set; }
        public string AcStockID { get; set; }
        public string StockBarcode { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public string UOM { get; set; }
        public decimal ReferenceCost { get; set; }
        public decimal ItemPrice { get; set; }
        public string AcCostingMethodDesc { get; set; }
        public decimal StockCost { get; set; }
        public string StockPriceMarkupOption { get; set; }
        public decimal StockPriceMarkupByPercent { get; set; }
        public string AcStockTypeID { get; set; }
        public string AcStockBrandDesc { get; set; }
        public string AcStockGroupID { get; set; }
        public string AcStockCategoryDesc { get; set; }
        public string AcStockColorDesc { get; set; }
        public string AcStockSizeDesc { get; set; }
        public string AcStockUDGroup1Desc { get; set; }
        public string AcStockUDGroup2Desc { get; set; }
        public string AcStockUDGroup3Desc { get; set; }
        /// <summary>
        /// Five fixed price tiers; each StockPriceN pairs with StockPriceNProfitMarginPercent
        /// below, so a sixth tier would need new fields on both sides.
        /// </summary>
        public decimal StockPrice1 { get; set; }
        public decimal StockPrice2 { get; set; }
        public decimal StockPrice3 { get; set; }
        public decimal StockPrice4 { get; set; }
        public decimal StockPrice5 { get; set; }
        public decimal StockPrice1ProfitMarginPercent { get; set; }
        public decimal StockPrice2ProfitMarginPercent { get; set; }
        public decimal StockPrice3ProfitMarginPercent { get; set; }
        public decimal StockPrice4ProfitMarginPercent { get; set; }
        public decimal StockPrice5ProfitMarginPercent { get; set; }
        /// <summary>
        /// The quantity levels and Quantity itself are decimals, so fractional amounts fit.
        /// </summary>
        public decimal QuantityMinimumLevel { get; set; }
        public decimal QuantityMaximumLevel { get; set; }
        public decimal QuantityReorderLevel { get; set; }
        public decimal QuantityReoderDefaultValue { get; set; }
        public decimal QuantityNormalLevel { get; set; }
        public decimal Quantity { get; set; }
    }
}
