using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetSystemEnvironmentSettings;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web;

/// <summary>
/// Handles requests related to SystemController.
/// </summary>
[Route("api/v1.0/web/[controller]")]
public class SystemController : ApiController
{


    #region Queries

    /// <summary>
    /// This API Gets the system environment settings.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The the system environment settings.</returns>
    /// <response code="200">Details of the system environment settings.</response>
    /// <response code="500">There is an error in our system.</response>

    [HttpGet("GetSystemEnvironmentSettings")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetSystemEnvironmentSettingsResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetSystemEnvironmentSettings(CancellationToken cancellationToken = default)
    {
        // This controller has no BpAPIAuthorize filter, so these settings are served without that
        // check. The query takes no input, and the request's cancellation token is forwarded so an
        // aborted call can stop the handler early.
        var response = await Sender.Send(new GetSystemEnvironmentSettingsQuery(), cancellationToken);
        return TryGetResult(response);
    }

    #endregion
}
