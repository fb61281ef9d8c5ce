/*
 * Exposes two POST actions under api/v1.0/web/Dashboard/. Each passes its command to MediatR
 * through Sender and turns the resulting envelope into the HTTP answer with TryGetResult. The
 * class is guarded by BpAPIAuthorize rather than the BpAuthorize used by the other controllers.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Dashboard.Queries.GetAgingSummary;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Dashboard.Queries.GetDashboard;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web;
/// <summary>
/// Handles requests related to DashboardController.
/// </summary>
[Route("api/v1.0/web/[controller]")]
[BpAPIAuthorize]
public class DashboardController : ApiController
{
    [HttpPost("GetDashboard")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetDashboardResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetDashboard(GetDashboardCommand request)
    {
        // The command is sent as it was bound. TryGetResult gives 200 with the data, or the
        // envelope's status code with an ApiErrorResponse.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    [HttpPost("GetAgingSummary")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetAgingSummaryResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetAgingSummary(GetAgingSummaryCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }
}
