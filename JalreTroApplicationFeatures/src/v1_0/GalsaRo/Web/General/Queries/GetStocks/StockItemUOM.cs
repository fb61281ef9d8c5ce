namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetStocks
{
    /// <summary>
    /// One unit of a stock item of the stock picker, with its price and barcode.
    /// </summary>
    public class StockItemUOM
    {
        public string StockID { get; set; }
        public string StockUOMID { get; set; }
        public string StockDescription { get; set; }
        public decimal StockUOMRate { get; set; }
        public string StockUOMDescription { get; set; }
        public decimal UnitPrice { get; set; }
        public string StockBarcode { get; set; }
        public string ItemIsGSTInclusive { get; set; }
    }
}
