/*
 * Exposes eight POST actions under api/v1.0/Einvoice/. Each action takes its query or command from
 * the request and returns what the matching MediatR handler produces. Every action takes the same
 * path: the bound request goes to Sender, and the Envelope that comes back goes to the base
 * class's TryGetResult. That gives 200 with the data, or the envelope's own status code with an
 * ApiErrorResponse. The class-level BpAuthorize has no Policy, so every action needs only a
 * signed-in user. Unlike UsersController, no action adds a policy of its own.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateBatchEinvoiceSubmissionData;
using JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateEinvoiceGetSubmissionData;
using JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateEinvoiceSubmissionData;
using JalreTro.Application.Features.v1_0.Einvoice.Queries.GetBatchEinvoiceData;
using JalreTro.Application.Features.v1_0.Einvoice.Queries.GetEinvoiceData;
using JalreTro.Application.Features.v1_0.Einvoice.Queries.GetEinvoiceValidation;
using JalreTro.Application.Features.v1_0.Einvoice.Queries.GetGalsaroConfigs;
using JalreTro.Application.Features.v1_0.Einvoice.Queries.GetLocationInfo;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0
{
    /// <summary>
    /// The e-invoice data the SEP submission side reads from and writes back to the ERP (the Einvoice
    /// feature folder), under api/v1.0/Einvoice/, one action per request like SEPSetupController.
    /// </summary>
    [Route("api/v1.0/[controller]")]
    [BpAuthorize]
    public class EinvoiceController : ApiController
    {
        /// <summary>
        /// The response attributes document only 200 and 500 for Swagger. TryGetResult answers with
        /// whatever other status the envelope carries, and a caller who is not signed in is stopped
        /// by BpAuthorize's exception before the action runs.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaroConfigsResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaroConfigs")]
        public async Task<IActionResult> GetGalsaroConfigs(GetGalsaroConfigsQuery request)
        {
            // Sender is resolved from HttpContext.RequestServices on first use, so the MediatR
            // pipeline for this query runs inside the current request's scope.
            var response = await Sender.Send(request);
            // An exception thrown by the handler is not caught here and never reaches
            // TryGetResult. Only an envelope with IsError set becomes an error response at this
            // point.
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetLocationInfoResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetLocationInfo")]
        public async Task<IActionResult> GetLocationInfo(GetLocationInfoQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetEinvoiceDataResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetEinvoiceData")]
        public async Task<IActionResult> GetEinvoiceData(GetEinvoiceDataQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetBatchEinvoiceDataResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetBatchEinvoiceData")]
        public async Task<IActionResult> GetBatchEinvoiceData(GetBatchEinvoiceDataQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetEinvoiceValidationResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetEinvoiceValidation")]
        public async Task<IActionResult> GetEinvoiceValidation(GetEinvoiceValidationQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The update actions have the same shape as the read actions: the envelope returned by the
        /// command's handler alone decides whether the answer is 200 or its error status.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<UpdateEinvoiceSubmissionDataResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("UpdateEinvoiceSubmissionData")]
        public async Task<IActionResult> UpdateEinvoiceSubmissionData(UpdateEinvoiceSubmissionDataCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<UpdateBatchEinvoiceSubmissionDataResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("UpdateBatchEinvoiceSubmissionData")]
        public async Task<IActionResult> UpdateBatchEinvoiceSubmissionData(UpdateBatchEinvoiceSubmissionDataCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<UpdateEinvoiceGetSubmissionDataResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("UpdateEinvoiceGetSubmissionData")]
        public async Task<IActionResult> UpdateEinvoiceGetSubmissionData(UpdateEinvoiceGetSubmissionDataCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }
    }
}
