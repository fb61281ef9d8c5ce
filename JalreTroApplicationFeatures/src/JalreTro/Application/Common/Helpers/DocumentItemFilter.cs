/*
 * Optional filters on a customer's documents by alphabet, date range, outstanding flag and total
 * price range, plus the page and sort settings in PageSort.
 */
namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// Filter and paging of a customer document list.
    /// </summary>
    public class DocumentItemFilter
    {
        public string? AlphabetFilter { get; set; }
        public DateTime? DocumentDateFrom { get; set; }
        public DateTime? DocumentDateTo { get; set; }
        public string? IsOutstandingFilter { get; set; }
        public decimal? TotalPriceMin { get; set; }
        public decimal? TotalPriceMax { get; set; }
        public GalsaRo.Web.PageSort PageSort { get; set; }
    }
}
