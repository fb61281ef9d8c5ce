namespace JalreTro.Application.Common.Models;

/// <summary>
/// Where an uploaded file was stored.
/// </summary>
public class FileMetaData
{
    public string FileUri { get; set; }
}
