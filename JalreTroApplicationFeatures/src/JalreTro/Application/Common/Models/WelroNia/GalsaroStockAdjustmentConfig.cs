namespace JalreTro.Application.Common.Models.WelroNia;

/// <summary>
/// A connection's stock-adjustment settings: the location its adjustments are booked to and how
/// often and how long a failed sync is retried.
/// </summary>
public class GalsaroStockAdjustmentConfig
{
    public string? AcDYMLocationID { get; set; }

    public int AcDYM_RetryHours { get; set; }

    public int AcDYM_RetryMinutes { get; set; }

    public int AcDYM_RetryCount { get; set; }

    /// <summary>
    /// The payload an accepted upload answers with.
    /// </summary>
    public SyncResponseWelroNia AcDYM_GalsaRoStockAdjustSuccessData { get; set; } = new() { IsSuccess = true };
}
