/*
 * Administers users through four MediatR requests under api/v1.0/identity/Users/: listing,
 * updating, deleting and reading app login logs. Each action has its own BpAuthorize policy, for
 * viewing, editing or deleting. A signed-in user who lacks that policy gets a
 * ForbiddenAccessException, which BpExceptionHandler turns into 403. In every action, the
 * handler's envelope goes through TryGetResult.
 */
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Identity.Users.Commands.DeleteUser;
using JalreTro.Application.Features.v1_0.Identity.Users.Commands.UpdateUser;
using JalreTro.Application.Features.v1_0.Identity.Users.Queries;
using JalreTro.Application.Features.v1_0.Identity.Users.Queries.GetUsers;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0;

/// <summary>
/// User administration under api/v1.0/identity/Users/, each action under the user policy it needs.
/// </summary>
[Route("api/v1.0/identity/[controller]")]
public class UsersController : ApiController
{
    [BpAuthorize(Policy = Policies.CanViewUser)]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetUsersResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetUsers")]
    public async Task<IActionResult> GetUsers(GetUsersQuery request)
    {
        Envelope<GetUsersResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }

    [BpAuthorize(Policy = Policies.CanEditUser)]
    [ProducesResponseType(typeof(ApiSuccessResponse<string>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPut("UpdateUser")]
    public async Task<IActionResult> UpdateUser(UpdateUserCommand request)
    {
        Envelope<string> response = await Sender.Send(request);
        return TryGetResult(response);
    }

    [BpAuthorize(Policy = Policies.CanDeleteUser)]
    [ProducesResponseType(typeof(ApiSuccessResponse<string>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpDelete("DeleteUser")]
    public async Task<IActionResult> DeleteUser(string id)
    {
        // This action takes only the id and builds the command itself. Under ApiController, a
        // simple string parameter is bound from the query string rather than the body.
        Envelope<string> response = await Sender.Send(new DeleteUserCommand { Id = id });
        return TryGetResult(response);
    }

    /// <summary>
    /// Reading the login logs needs only the view policy, the same one as listing users.
    /// </summary>
    [BpAuthorize(Policy = Policies.CanViewUser)]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetUserAppLoginLogsResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetUserAppLoginLogs")]
    public async Task<IActionResult> GetUserAppLoginLogs(GetUserAppLoginLogsQuery request)
    {
        Envelope<GetUserAppLoginLogsResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }
}
