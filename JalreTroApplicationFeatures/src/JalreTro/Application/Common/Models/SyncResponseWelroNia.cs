using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Common.Models;

public class SyncResponseWelroNia
{
    public SyncResponseWelroNia() { }

    /// <summary>
    /// A response for one kind of sync: 'S' when the terminal sent the documents.
    /// </summary>
    public SyncResponseWelroNia(char syncType) => SyncType = syncType;

    public char? SyncType { get; set; }

    /// <summary>
    /// Documents stored new, updated, left pending and failed in this sync.
    /// </summary>
    public int TotalNew { get; set; }

    public int TotalUpdate { get; set; }

    public int TotalPending { get; set; }

    public int TotalError { get; set; }

    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }

    public List<ExecResponseWelroNia> SyncGalsaRoResponseList { get; set; } = new();

    public string Title { get; set; }

    public string Message { get; set; }

    public string ErrorMessage { get; set; }

    public bool IsSuccess { get; set; }

    public int StatusCode { get; set; }

    public int SuccessCount { get; set; }

    public int FailedCount { get; set; }

    public int SkipCount { get; set; }

    public int KeyID { get; set; }

    /// <summary>
    /// One document's outcome: its IDs, when it was accepted, what it was posted as, whether a
    /// stored copy was found and matched, the stored and the sent totals, and its numbering.
    /// </summary>
    public string? DocumentMID { get; set; }

    public string? DocumentNo { get; set; }

    public DateTime? AcceptedAt { get; set; }

    public string? PostDocumentMID { get; set; }

    public string? PostDocumentNo { get; set; }

    public bool MatchFound { get; set; }

    public bool IsMatching { get; set; }

    public decimal ExistingTotalItems { get; set; }

    public decimal ExistingTotalQuantity { get; set; }

    public decimal CurrentTotalItems { get; set; }

    public decimal CurrentTotalQuantity { get; set; }

    public GenSequenceResult GenSequenceResult { get; set; } = new();

    /// <summary>
    /// For a batch, one response per document.
    /// </summary>
    public List<SyncResponseWelroNia>? Items { get; set; }

    /// <summary>
    /// Stock rows sent back with the sync; null when the sync returns none.
    /// </summary>
    public List<object>? StockList { get; set; }

    /// <summary>
    /// 0 when the sync succeeded, 1 when it failed (the reason is in ErrorMessage).
    /// </summary>
    public int SyncStatus { get; set; }

    /// <summary>
    /// One document's outcome as a response: its row in SyncGalsaRoResponseList, successful unless
    /// its status is 4 (error) or it says so itself, with its status text as the message.
    /// </summary>
    public static implicit operator SyncResponseWelroNia(ExecResponseWelroNia response) => new()
    {
        IsSuccess = response.IsSuccess || response.Status != "4",
        Message = response.StatusDescription,
        ErrorMessage = response.Status == "4" ? response.StatusDescription : null,
        SyncGalsaRoResponseList = { response }
    };

    /// <summary>
    /// The procedure the sync ran.
    /// </summary>
    public string? Method { get; set; }

    public DateTime? SyncDateTime { get; set; }

    public bool HasError { get; set; }

    /// <summary>
    /// True once the upload was accepted.
    /// </summary>
    public bool Status { get; set; }

    /// <summary>
    /// New for every upload call, so a log entry can be matched to the response.
    /// </summary>
    public string? SyncGUID { get; set; }

    public string? QueueGUID { get; set; }

    public int RetryHours { get; set; }

    public int RetryMinutes { get; set; }

    public int RetryCount { get; set; }

    public DataSyncRecord? DataSyncRecord { get; set; }

    /// <summary>
    /// The documents a sync handled, those that succeeded and those that failed.
    /// </summary>
    public List<string> TotalDocSynced { get; set; } = new();

    public List<string> TotalSuccessDocSynced { get; set; } = new();

    public List<string> TotalFailedDocSynced { get; set; } = new();

    /// <summary>
    /// One entry per document the upload handled, with its outcome.
    /// </summary>
    public List<SyncedDocument> DocumentSynced { get; set; } = new();
}
