/*
 * Carries the URI reported by the storage service for the uploaded file.
 */
namespace JalreTro.Application.Features.v1_0.FileUpload;

public class FileUploadResponse
{
    public string? FileUri { get; set; }
}
