/*
 * Receives a multipart upload, sends the form-bound FileUploadCommand through Sender and maps the
 * resulting Envelope to an HTTP result with TryGetResult.
 */
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.FileUpload;
using JalreTro.WebAPI.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace JalreTro.WebAPI.Controllers.v1_0;

[Route("api/v1.0/[controller]")]
[Authorize]
public class FileUploadController : ApiController
{
    [ProducesResponseType(typeof(ApiSuccessResponse<FileUploadResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost(nameof(UploadFile))]
    [RequestFormLimits(MultipartBodyLengthLimit = 999999999)]
    public async Task<IActionResult> UploadFile([FromForm]FileUploadCommand request, CancellationToken cancellationToken)
    {
        // The request-abort token is forwarded so the handler can stop work if the client
        // disconnects.
        Envelope<FileUploadResponse> response = await Sender.Send(request, cancellationToken);

        return TryGetResult(response);
    }

}
