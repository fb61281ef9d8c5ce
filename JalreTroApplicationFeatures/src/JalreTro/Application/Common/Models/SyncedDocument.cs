namespace JalreTro.Application.Common.Models;

/// <summary>
/// One uploaded document's outcome: "Success" or "Failed", with the reason when it failed.
/// </summary>
public class SyncedDocument
{
    public string DocumentMID { get; set; }

    public string Status { get; set; }

    public string ErrorMessage { get; set; }

    public string Message { get; set; }
}
