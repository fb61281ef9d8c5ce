namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetStocks
{
    /// <summary>
    /// One stock item of the stock picker.
    /// </summary>
    public class StockItem
    {
        public string StockID { get; set; }
        public string StockDescription { get; set; }
    }
}
