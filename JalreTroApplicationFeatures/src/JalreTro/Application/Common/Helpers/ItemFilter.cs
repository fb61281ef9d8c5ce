namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// Filter of the ERP stock list.
    /// </summary>
    public class ItemFilter
    {
        public string? LocationID { get; set; }
        public string? StringToFilter { get; set; }
        public bool FilterBarcode { get; set; }
        public GalsaRo.Web.PageSort PageSort { get; set; }
    }
}
