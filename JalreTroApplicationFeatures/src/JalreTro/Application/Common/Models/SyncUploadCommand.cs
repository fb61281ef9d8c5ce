namespace JalreTro.Application.Common.Models;

/// <summary>
/// Sync of one connection's structure (its settings, read from the ERP) before an upload is posted.
/// IsForceStructureSync runs it even when the settings were synced before.
/// </summary>
public class SyncUploadCommand
{
    public string ConnectionID { get; set; }

    public bool IsForceStructureSync { get; set; }
}
