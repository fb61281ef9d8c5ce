/*
 * Serves four user-related POST endpoints covering location access filtering, whether location
 * control is enabled, and reading and updating a user form setting. Each action sends its request
 * object through Sender and passes the returned Envelope to TryGetResult, so nothing in this class
 * inspects or alters the request or the result.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Commands.UpdateUserFormSetting;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Queries.GetIsEnabledLocationControl;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Queries.GetLocationAccessibleFilter;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Queries.GetUserFormSetting;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web.Report
{
    /// <summary>
    /// The route comes from the class name, not the namespace, so although this class sits in the
    /// Report namespace its actions answer at api/v1.0/web/User/{action}.
    /// </summary>
    [Route("api/v1.0/web/[controller]")]
    [BpAPIAuthorize]
    public class UserController : ApiController
    {
        /// <summary>
        /// Declares the 200 ApiSuccessResponse and 500 ApiErrorResponse shapes for API metadata
        /// only; it does not itself pick the status code.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetLocationAccessibleFilterResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetLocationAccessibleFilter")]
        public async Task<IActionResult> GetLocationAccessibleFilter(GetLocationAccessibleFilterQuery request)
        {
            Envelope<GetLocationAccessibleFilterResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetIsEnabledLocationControlResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetIsEnabledLocationControl")]
        public async Task<IActionResult> GetIsEnabledLocationControl(GetIsEnabledLocationControlQuery request)
        {
            Envelope<GetIsEnabledLocationControlResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetUserFormSettingResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetUserFormSetting")]
        public async Task<IActionResult> GetUserFormSetting(GetUserFormSettingQuery request)
        {
            Envelope<GetUserFormSettingResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The update goes through the same Sender.Send path as the reads and is also a POST, so
        /// the posted data must bind to UpdateUserFormSettingQuery.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<UpdateUserFormSettingResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("UpdateUserFormSetting")]
        public async Task<IActionResult> UpdateUserFormSetting(UpdateUserFormSettingQuery request)
        {
            // Awaiting here means the response is built only after Send has completed for the
            // update request.
            Envelope<UpdateUserFormSettingResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }

    }
}
