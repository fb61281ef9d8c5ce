namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// Row count and amount total of a paged document list.
    /// </summary>
    public class TotalCounts
    {
        public int TotalRecords { get; set; }
        public decimal TotalFinalDocAmount { get; set; }
    }
}
