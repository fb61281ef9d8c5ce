/*
 * Stores uploaded files on local disk below the web root and returns URIs built from the same
 * relative path, so a stored file and its URI stay in step. An edit deletes the old file and then
 * uploads the new one. A delete maps a URI, absolute or relative, back to a path under the root.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Common.Contracts.Infrastructure.Storage;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Models;

namespace JalreTro.Infrastructure.Services;

/// <summary>
/// Stores files under the web root (wwwroot), so UseStaticFiles serves them at their relative URI.
/// </summary>
public class LocalFileStorageService(IWebHostEnvironment environment) : IFileStorageService
{
    /// <summary>
    /// Falls back to the content root's wwwroot folder when no web root is set.
    /// </summary>
    private string RootPath => environment.WebRootPath ?? Path.Combine(environment.ContentRootPath, "wwwroot");

    public async Task<FileMetaData> UploadFile(IFormFile formFile, string relativePath, bool fileRenameAllowed = false, string? baseUri = null, CancellationToken cancellationToken = default)
    {
        var folder = Path.Combine(RootPath, relativePath);
        Directory.CreateDirectory(folder);

        // Only the file-name part of the uploaded name is kept. Without fileRenameAllowed, a
        // same-named file is overwritten (FileMode.Create). With it, a 32-hex-digit Guid is
        // appended, so "a.pdf" becomes "a_<guid>.pdf".
        var fileName = Path.GetFileName(formFile.FileName);
        if (fileRenameAllowed && File.Exists(Path.Combine(folder, fileName)))
            fileName = $"{Path.GetFileNameWithoutExtension(fileName)}_{Guid.NewGuid():N}{Path.GetExtension(fileName)}";

        await using (var stream = new FileStream(Path.Combine(folder, fileName), FileMode.Create))
            await formFile.CopyToAsync(stream, cancellationToken);

        // Backslashes become slashes and outer slashes are trimmed: "docs\img\" with "a.pdf" gives
        // "docs/img/a.pdf". That is returned as "/docs/img/a.pdf", or after baseUri with its
        // trailing slash removed.
        var fileUri = $"{relativePath.Replace('\\', '/').Trim('/')}/{fileName}";
        return new FileMetaData { FileUri = string.IsNullOrEmpty(baseUri) ? $"/{fileUri}" : $"{baseUri.TrimEnd('/')}/{fileUri}" };
    }

    public async Task<List<FileMetaData>> UploadMultipleFiles(IList<IFormFile> formFiles, string relativePath, bool fileRenameAllowed = false, int defaultFileIndex = 0, string? baseUrl = null, CancellationToken cancellationToken = default)
    {
        var files = new List<FileMetaData>();
        foreach (var formFile in formFiles)
            files.Add(await UploadFile(formFile, relativePath, fileRenameAllowed, baseUrl, cancellationToken));
        return files;
    }

    public async Task<FileMetaData> EditFile(IFormFile formFile, string relativePath, string oldFileUri, string? rootFolderName = null, CancellationToken cancellationToken = default)
    {
        await DeleteFileIfExists(oldFileUri, rootFolderName);
        // The new file is uploaded without renaming and without a base URI, so it overwrites a
        // same-named file and gets a root-relative URI.
        return await UploadFile(formFile, relativePath, cancellationToken: cancellationToken);
    }

    public Task DeleteFileIfExists(string fileUri, string rootFolderName = null)
    {
        if (!string.IsNullOrEmpty(fileUri))
        {
            // An absolute URI is reduced to its path. The leading slash is trimmed so Path.Combine
            // keeps the root instead of treating the path as rooted.
            var path = Uri.TryCreate(fileUri, UriKind.Absolute, out var uri) ? uri.AbsolutePath : fileUri;
            var fullPath = Path.Combine(RootPath, rootFolderName ?? string.Empty, path.TrimStart('/'));
            if (File.Exists(fullPath))
                File.Delete(fullPath);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// A new upload means Modified. Otherwise an empty old URL means Deleted and any other means
    /// Unchanged.
    /// </summary>
    public FileStatus GetFileState(IFormFile formFile, string oldUrl)
    {
        if (formFile != null)
            return FileStatus.Modified;
        return string.IsNullOrEmpty(oldUrl) ? FileStatus.Deleted : FileStatus.Unchanged;
    }
}
