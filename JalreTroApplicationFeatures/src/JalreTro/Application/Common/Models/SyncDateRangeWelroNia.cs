namespace JalreTro.Application.Common.Models;

/// <summary>
/// Outcome of posting a document within a post-date range.
/// </summary>
public class SyncDateRangeWelroNia
{
    /// <summary>
    /// The post numbers given, separated by ";"; empty when nothing was in the range.
    /// </summary>
    public string StockTakePostNo { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;
}
