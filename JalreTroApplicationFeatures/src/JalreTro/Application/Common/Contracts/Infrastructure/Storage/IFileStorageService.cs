/*
 * Contract for storing uploaded files under a relative path and describing each stored file with
 * FileMetaData. Uploads can optionally allow renaming and take a base address, and batch uploads
 * also take a default file index. Editing and deleting work from a file's existing URI plus an
 * optional root folder name. GetFileState compares a new upload with an old URL to produce a
 * FileStatus. All asynchronous members except DeleteFileIfExists accept a cancellation token.
 */
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Models;
using System.Linq.Expressions;

namespace JalreTro.Application.Common.Contracts.Infrastructure.Storage;

public interface IFileStorageService
{
    Task<FileMetaData> UploadFile(IFormFile formFile,
                                         string relativePath,
                                         bool fileRenameAllowed = false,
                                         string? baseUri = null,
                                         CancellationToken cancellationToken = default);

    Task<List<FileMetaData>> UploadMultipleFiles(IList<IFormFile> formFiles,
                                                        string relativePath,
                                                        bool fileRenameAllowed = false,
                                                        int defaultFileIndex = 0,
                                                        string? baseUrl = null,
                                                        CancellationToken cancellationToken = default);

    Task<FileMetaData> EditFile(IFormFile formFile,
                                       string relativePath,
                                       string oldFileUri,
                                       string? rootFolderName = null,
                                       CancellationToken cancellationToken = default);

    Task DeleteFileIfExists(string fileUri, string rootFolderName = null);

    FileStatus GetFileState(IFormFile formFile, string oldUrl);
}
