/*
 * Stock list filters: an optional stock ID and nullable minimum and maximum bounds for item price,
 * reference cost and balance quantity, plus paging and sorting in PageSort.
 */
namespace JalreTro.Application.Common.Helpers.GalsaRo.Web.AcStockObjects
{
    /// <summary>
    /// Filter and paging of the stock list.
    /// </summary>
    public class StockFilter
    {
        public string? StockID { get; set; }
        public decimal? ItemPriceMin { get; set; }
        public decimal? ItemPriceMax { get; set; }
        public decimal? ReferenceCostMin { get; set; }
        public decimal? ReferenceCostMax { get; set; }
        public decimal? BalanceQuantityMin { get; set; }
        public decimal? BalanceQuantityMax { get; set; }
        public PageSort PageSort { get; set; }
    }
}
