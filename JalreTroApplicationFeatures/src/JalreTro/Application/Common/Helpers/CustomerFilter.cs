namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// Filter and paging of the customer list and the dashboards.
    /// </summary>
    public class CustomerFilter
    {
        public string? ID { get; set; }
        public string? Name { get; set; }
        public string? PriceCode { get; set; }
        public decimal? BalanceMin { get; set; }
        public decimal? BalanceMax { get; set; }
        public GalsaRo.Web.PageSort PageSort { get; set; }
    }
}
