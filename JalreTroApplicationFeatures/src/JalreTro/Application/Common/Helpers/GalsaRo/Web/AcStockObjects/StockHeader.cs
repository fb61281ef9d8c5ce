namespace JalreTro.Application.Common.Helpers.GalsaRo.Web.AcStockObjects
{
    /// <summary>
    /// One row of the stock listing (Acvw_AcStockCompany) with the row count of the whole filtered list.
    /// </summary>
    public class StockHeader
    {
        public int TotalStock { get; set; }
        public string AcStockCompanyID { get; set; }
        public string AcStockID { get; set; }
        public string AcStockUOMID { get; set; }
        public string StockBarcode { get; set; }
        public string StockDescription1 { get; set; }
        public string StockDescription2 { get; set; }
        public decimal StockReferenceCost { get; set; }
        public decimal StockPrice1 { get; set; }
        public decimal StockBalanceQuantity { get; set; }
    }
}
