/*
 * Uploads a single form file through the storage service obtained from the injected provider and
 * returns the stored file's URI. The file always goes to the fixed folder "users/profile
 * pictures", and the command's rename flag is passed through unchanged.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Common.Contracts.Infrastructure.Storage;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.FileUpload;

public class FileUploadCommand : IRequest<Envelope<FileUploadResponse>>
{
    public IFormFile? File { get; set; }
    public bool FileRenameAllowed { get; set; }

    public class UploadUserProfilePictureCommandHandler : IRequestHandler<FileUploadCommand, Envelope<FileUploadResponse>>
    {
        private readonly IStorageProvider _storageProvider;

        public UploadUserProfilePictureCommandHandler(IStorageProvider storageProvider) => _storageProvider = storageProvider;

        public async Task<Envelope<FileUploadResponse>> Handle(FileUploadCommand request, CancellationToken cancellationToken)
        {
            // The loop body returns on its first pass, so it runs at most once. Only a token that
            // is already cancelled on entry skips the body, which then yields a BadRequest with
            // the cancellation message.
            while (!cancellationToken.IsCancellationRequested)
            {
                var storageService = await _storageProvider.InvokeStorageService();
                var fileMetaData = await storageService.UploadFile(request.File, "users/profile pictures", request.FileRenameAllowed, cancellationToken: cancellationToken);

                var response = new FileUploadResponse()
                {
                    FileUri = fileMetaData.FileUri,
                };

                return Envelope<FileUploadResponse>.Result.Ok(response);
            }

            return Envelope<FileUploadResponse>.Result.BadRequest(Resource.ValidationError_FileUploadCancelled);
        }
    }
}
