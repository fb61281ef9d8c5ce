/*
 * Groups three report endpoints under one route prefix. Each action awaits Sender.Send with its
 * model-bound request and returns whatever TryGetResult makes of the Envelope, with no logic or
 * shared state between the actions.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Report.Commands.SendReportThroughEmail;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Report.Queries.GetReportData;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Report.Queries.GetReportFormats;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web.Report
{
    /// <summary>
    /// With the [controller] token replaced by "Report", actions resolve to
    /// api/v1.0/web/Report/{name}, and the class-level BpAPIAuthorize covers all three.
    /// </summary>
    [Route("api/v1.0/web/[controller]")]
    [BpAPIAuthorize]
    public class ReportController : ApiController
    {
        /// <summary>
        /// These ProducesResponseType attributes only describe the 200 and 500 shapes for API
        /// metadata; the status actually sent comes from TryGetResult.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetReportDataResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetReportData")]
        public async Task<IActionResult> GetReportData(GetReportDataQuery request)
        {
            Envelope<GetReportDataResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetReportFormatsResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetReportFormats")]
        public async Task<IActionResult> GetReportFormats(GetReportFormatsQuery request)
        {
            Envelope<GetReportFormatsResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The URL segment is fixed by this template, so it stays SendReportEmail even though the
        /// request type is SendReportThroughEmailQuery, and renaming the method would not change
        /// it.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<SendReportThroughEmailResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("SendReportEmail")]
        public async Task<IActionResult> SendReportEmail(SendReportThroughEmailQuery request)
        {
            Envelope<SendReportThroughEmailResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }
    }
}
