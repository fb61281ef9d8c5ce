namespace JalreTro.Application.Common.Models;

/// <summary>
/// One row per document from the WelroNia sync, resync and delete procedures.
/// </summary>
public class ExecResponseWelroNia
{
    public string DocumentMID { get; set; }

    /// <summary>
    /// The stock take the row is about: DocumentMID under the stock take's own name.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string AcWelroNiaStockTakeMID { get => DocumentMID; set => DocumentMID = value; }

    public bool IsSuccess { get; set; }

    public string Message { get; set; }

    public string Title { get; set; }

    public string Status { get; set; }

    public string StatusDescription { get; set; }

    public bool ExecResult { get; set; }

    public string ResultMessage { get; set; }

    public decimal ExistingTotalItems { get; set; }

    public decimal ExistingTotalQuantity { get; set; }

    /// <summary>
    /// The document is stored already but differs from what was sent.
    /// </summary>
    public bool HaveInconsistentResult { get; set; }

    /// <summary>
    /// The structure sync run before the posting, and the posting's date-range outcome.
    /// </summary>
    public SyncResponseWelroNia? SyncResponse { get; set; }

    public SyncDateRangeWelroNia? DateRangeResult { get; set; }
}
