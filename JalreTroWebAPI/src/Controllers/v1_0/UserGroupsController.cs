/*
 * Exposes user group management, access right lookups and navigation menu retrieval under
 * api/v1.0/identity/UserGroups. Each action sends its request to Sender and hands the resulting
 * Envelope to the inherited TryGetResult, so no state is shared between calls. Authorization is
 * split between policy-based BpAuthorize checks for viewing, adding, editing and deleting groups,
 * and plain Authorize on the two endpoints that any signed-in user may call. The declared response
 * types document a 200 success wrapper and a 500 error wrapper for every action.
 */
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Identity.UserGroups.Commands.CreateUserGroup;
using JalreTro.Application.Features.v1_0.Identity.UserGroups.Commands.DeleteUserGroup;
using JalreTro.Application.Features.v1_0.Identity.UserGroups.Commands.UpdateUserGroup;
using JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetAccessRights;
using JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetNavMenu;
using JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroupAccessRights;
using JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroupForEdit;
using JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroupList;
using JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroups;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace JalreTro.WebAPI.Controllers.v1_0;

/// <summary>
/// User Group API controller
/// 
/// </summary>
[Route("api/v1.0/identity/[controller]")]
public class UserGroupsController:ApiController
{
    /// <summary>
    /// Four lookups share the CanViewUserGroup policy: this one, GetUserGroupAccessRights,
    /// GetUserGroups and GetAccessRights.
    /// </summary>
    [BpAuthorize(Policy = Policies.CanViewUserGroup)]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetUserGroupForEditResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetUserGroup")]
    public async Task<IActionResult> GetUserGroup(GetUserGroupForEditQuery request)
    {
        Envelope<GetUserGroupForEditResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// The request type is the ForEdit access rights query, while the envelope carries
    /// GetUserGroupAccessRightsResponse. Mapping one to the other is left to the handler.
    /// </summary>
    [BpAuthorize(Policy = Policies.CanViewUserGroup)]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetUserGroupAccessRightsResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetUserGroupAccessRights")]
    public async Task<IActionResult> GetUserGroupAccessRights(GetUserGroupAccessRightsForEditQuery request)
    {
        Envelope<GetUserGroupAccessRightsResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }
    [BpAuthorize(Policy = Policies.CanViewUserGroup)]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetUserGroupsResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetUserGroups")]
    public async Task<IActionResult> GetUserGroups(GetUserGroupsQuery request)
    {
        Envelope<GetUserGroupsResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }
    /// <summary>
    /// Plain Authorize lets any authenticated user reach this list without CanViewUserGroup. By
    /// contrast, GetUserGroups just above does require that policy.
    /// </summary>
    [Authorize]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetUserGroupListResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetUserGroupList")]
    public async Task<IActionResult> GetUserGroupList(GetUserGroupListQuery request)
    {
        Envelope<GetUserGroupListResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Creating a group needs CanAddUserGroup, and the 200 payload is a CreateUserGroupResponse
    /// rather than a bare string.
    /// </summary>
    [BpAuthorize(Policy = Policies.CanAddUserGroup)]
    [ProducesResponseType(typeof(ApiSuccessResponse<CreateUserGroupResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("CreateUserGroup")]
    public async Task<IActionResult> CreateUserGroup(CreateUserGroupCommand request)
    {
        Envelope<CreateUserGroupResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Updates use HTTP PUT with the whole command object and return only a string in the envelope.
    /// </summary>
    [BpAuthorize(Policy = Policies.CanEditUserGroup)]
    [ProducesResponseType(typeof(ApiSuccessResponse<string>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPut("UpdateUserGroup")]
    public async Task<IActionResult> UpdateUserGroup(UpdateUserGroupCommand request)
    {
        Envelope<string> response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Only a string id is bound, and it comes from the query string, for example DELETE
    /// api/v1.0/identity/UserGroups/DeleteUserGroup?id=... The action wraps that id into a
    /// DeleteUserGroupCommand before dispatching it.
    /// </summary>
    [BpAuthorize(Policy = Policies.CanDeleteUserGroup)]
    [ProducesResponseType(typeof(ApiSuccessResponse<string>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpDelete("DeleteUserGroup")]
    public async Task<IActionResult> DeleteUserGroup(string id)
    {
        Envelope<string> response = await Sender.Send(new DeleteUserGroupCommand { Id = id });
        return TryGetResult(response);
    }

    /// <summary>
    /// This lookup sits under the view policy, like the group queries above, rather than under a
    /// separate access rights policy.
    /// </summary>
    [BpAuthorize(Policy = Policies.CanViewUserGroup)]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetAccessRightsResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetAccessRights")]
    public async Task<IActionResult> GetAccessRights(GetAccessRightsQuery request)
    {
        Envelope<GetAccessRightsResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }
    /// <summary>
    /// Like GetUserGroupList, this action needs only an authenticated user. It dispatches a
    /// GetNavMenuCommand and receives a GetNavMenuResponse envelope back.
    /// </summary>
    [Authorize]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetNavMenuResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetNavMenu")]
    public async Task<IActionResult> GetNavMenu(GetNavMenuCommand request)
    {
        Envelope<GetNavMenuResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }
}
