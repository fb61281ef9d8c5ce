namespace JalreTro.Application.Common.Helpers.GalsaRo.Web
{
    /// <summary>
    /// Page, sort and grid filters of a list request.
    /// </summary>
    public class PageSort
    {
        public int PageNo { get; set; }
        public int PageSize { get; set; }
        public string? SortByColumn { get; set; }
        public string? SortDirection { get; set; }
        public List<FilterCondition> FilterConditions { get; set; } = new();
    }
}
