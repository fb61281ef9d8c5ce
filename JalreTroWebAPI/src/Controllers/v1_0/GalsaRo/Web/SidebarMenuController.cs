using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Database.Queries.GetGalsaRoDatabaseList;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.SidebarMenu.Queries.GetSidebarMenu;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;


namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web;
/// <summary>
/// Handles requests related to SidebarMenuController.
/// </summary>
[Route("api/v1.0/web/[controller]")]
[BpAPIAuthorize]
public class SidebarMenuController : ApiController
{
    #region Queries

    #region Sidebar Menu Controller

    /// <summary>
    /// Gets the sidebar menu.
    /// </summary>
    /// <returns>The the sidebar menu.</returns>
    /// <response code="200">The sidebar menu.</response>
    /// <response code="500">There is an error in our system.</response>
    [HttpPost("GetSidebarMenu")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoDatabaseListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetSidebarMenu(GetSidebarMenuCommand request)
    {
        // The menu sits behind the class-level BpAPIAuthorize filter, so a request that fails that
        // check never reaches this handler. The URL is api/v1.0/web/SidebarMenu/GetSidebarMenu.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    #endregion

    #endregion
}
