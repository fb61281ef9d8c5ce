/*
 * Exposes one POST endpoint that hands a GetLocationsQuery to Sender and turns the awaited
 * Envelope into the HTTP result through the base controller's TryGetResult.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Locations.Queries.GetLocations;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web.Location
{
    /// <summary>
    /// The [controller] token becomes "Location", so the action below answers at
    /// api/v1.0/web/Location/GetLocations.
    /// </summary>
    [Route("api/v1.0/web/[controller]")]
    [BpAPIAuthorize]
    public class LocationController : ApiController
    {
        [ProducesResponseType(typeof(ApiSuccessResponse<GetLocationsResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetLocations")]
        public async Task<IActionResult> GetLocations(GetLocationsQuery request)
        {
            Envelope<GetLocationsResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }
    }
}
