using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Database.Queries.GetGalsaRoDatabaseList;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web.Database
{
    /// <summary>
    /// [controller] makes this route api/v1.0/web/Database. The class-level authorization filter
    /// applies to this action and to any action added later.
    /// </summary>
    [Route("api/v1.0/web/[controller]")]
    [BpAPIAuthorize]
    public class DatabaseController : ApiController
    {
        #region GetGalsaRoDatabaseList
        /// <summary>
        /// API endpoint for getting the list of databases.
        /// Handles HTTP POST requests and forwards the request to its handler.
        /// </summary>
        /// <param name="request">The request for the database list</param>
        /// <returns>ActionResult containing the database list</returns>
        [HttpPost("GetGalsaRoDatabaseList")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoDatabaseListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        public async Task<IActionResult> GetGalsaRoDatabaseList(GetGalsaRoDatabaseListCommand request)
        {
            // Send returns the envelope typed by the request, and TryGetResult must be given that
            // same response type.
            Envelope<GetGalsaRoDatabaseListResponse> response = await Sender.Send(request);
            return TryGetResult<GetGalsaRoDatabaseListResponse>(response);
        }
        #endregion GetGalsaRoDatabaseList

    }
}
