/*
 * Lists and replaces the linked GalsaRo users through two MediatR requests, each answered by
 * TryGetResult from the handler's envelope. The class has no authorize attribute of its own.
 * Instead, each action carries a BpAuthorize with its own policy: CanViewUser for reading and
 * CanEditUser for updating.
 */
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Identity.LinkedGalsaroUsers.Commands.UpdateLinkedGalsaroUserList;
using JalreTro.Application.Features.v1_0.Identity.LinkedGalsaroUsers.Queries.GetLinkedGalsaroUserList;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0;

/// <summary>
/// The GalsaRo (ERP) users linked to a user, under api/v1.0/identity/LinkedGalsaroUsers/.
/// </summary>
[Route("api/v1.0/identity/[controller]")]
public class LinkedGalsaroUsersController : ApiController
{
    [BpAuthorize(Policy = Policies.CanViewUser)]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetLinkedGalsaroUserListResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetLinkedGalsaroUserList")]
    public async Task<IActionResult> GetLinkedGalsaroUserList(GetLinkedGalsaroUserListQuery request)
    {
        Envelope<GetLinkedGalsaroUserListResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// This action is bound to PUT, not POST. The handler's envelope carries only a string, which
    /// becomes the data of the success response.
    /// </summary>
    [BpAuthorize(Policy = Policies.CanEditUser)]
    [ProducesResponseType(typeof(ApiSuccessResponse<string>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPut("UpdateLinkedGalsaroUserList")]
    public async Task<IActionResult> UpdateLinkedGalsaroUserList(UpdateLinkedGalsaroUserListCommand request)
    {
        Envelope<string> response = await Sender.Send(request);
        return TryGetResult(response);
    }
}
