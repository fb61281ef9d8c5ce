namespace JalreTro.Application.Common.Models;

/// <summary>
/// What a sync carried between the terminal and the ERP, as JSON text per direction.
/// </summary>
public class DataSyncRecord
{
    public string WelroNiaToGalsaRo { get; set; }
}
