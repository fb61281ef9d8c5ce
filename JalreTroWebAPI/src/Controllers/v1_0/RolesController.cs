using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Features.v1_0.Identity.Permissions.Queries.GetPermissions;
using JalreTro.Application.Features.v1_0.Identity.Roles.Commands.CreateRole;
using JalreTro.Application.Features.v1_0.Identity.Roles.Commands.DeleteRole;
using JalreTro.Application.Features.v1_0.Identity.Roles.Commands.UpdateRole;
using JalreTro.Application.Features.v1_0.Identity.Roles.Queries.GetRoleForEdit;
using JalreTro.Application.Features.v1_0.Identity.Roles.Queries.GetRoleList;
using JalreTro.Application.Features.v1_0.Identity.Roles.Queries.GetRolePermissions;
using JalreTro.Application.Features.v1_0.Identity.Roles.Queries.GetRoles;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0;

/// <summary>
/// The route resolves to api/v1.0/identity/Roles/, so renaming the class changes every URL.
/// BpAuthorize applies to all actions here and none opts out, unlike ManageController's
/// AllowAnonymous.
/// </summary>
[Route("api/v1.0/identity/[controller]")]
[BpAuthorize]
public class RolesController : ApiController
{
    /// <summary>
    /// Get role detail by id
    /// </summary>
    /// <param name="request">Request object</param>
    /// <returns>role data</returns>
    /// <response code="200">If role found</response>
    /// <response code="401">User not authorized</response>
    /// <response code="404">Role not found</response>
    /// <response code="500">Returns exception</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<GetRoleForEditResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetRole")]
    public async Task<IActionResult> GetRole(GetRoleForEditQuery request)
    {
        // The read endpoints in this controller are mapped to POST and take a query object, so a
        // GET to these routes will not match.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Get role permissions
    /// </summary>
    /// <param name="request">Request object</param>
    /// <returns>role access rights</returns>
    /// <response code="200">If data found</response>
    /// <response code="401">User not authorized</response>
    /// <response code="404">Data not found</response>
    /// <response code="500">Returns exception</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<GetRolePermissionsResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetRolePermissions")]
    public async Task<IActionResult> GetRolePermissions(GetRolePermissionsForEditQuery request)
    {
        // The request type is GetRolePermissionsForEditQuery but the answer is
        // GetRolePermissionsResponse. When changing this contract, look for both names.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Get list of roles
    /// </summary>
    /// <param name="request">Request object</param>
    /// <returns>list of roles</returns>
    /// <response code="200">If roles list found</response>
    /// <response code="401">User not authorized</response>
    /// <response code="500">Returns exception</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<GetRolesResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetRoles")]
    public async Task<IActionResult> GetRoles(GetRolesQuery request)
    {
        // GetRoles and GetRoleList share a summary but are different queries with different
        // responses, GetRolesResponse and GetRoleListResponse. Changing one leaves the other as it
        // is.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Get list of roles
    /// </summary>
    /// <param name="request">Request object</param>
    /// <returns>list of roles</returns>
    /// <response code="200">If roles list found</response>
    /// <response code="401">User not authorized</response>
    /// <response code="500">Returns exception</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<GetRoleListResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetRoleList")]
    public async Task<IActionResult> GetRoleList(GetRoleListQuery request)
    {
        // This returns GetRoleListResponse, not the GetRolesResponse shape used one action above.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Create new role
    /// </summary>
    /// <param name="request">Request object</param>
    /// <returns>Operation result</returns>
    /// <response code="200">If creation success</response>
    /// <response code="400">Validation error</response>
    /// <response code="401">User not authorized</response>
    /// <response code="500">Returns exception</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<CreateRoleResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("CreateRole")]
    public async Task<IActionResult> CreateRole(CreateRoleCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Update role
    /// </summary>
    /// <param name="request">Request object</param>
    /// <returns>Operation result</returns>
    /// <response code="200">If updated successfully</response>
    /// <response code="400">Validation error</response>
    /// <response code="401">User not authorized</response>
    /// <response code="500">Returns exception</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<string>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPut("UpdateRole")]
    public async Task<IActionResult> UpdateRole(UpdateRoleCommand request)
    {
        // UpdateRole answers with a plain string payload, unlike CreateRole, which returns
        // CreateRoleResponse.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Delete role
    /// </summary>
    /// <param name="id">Role id</param>
    /// <returns>Operation result</returns>
    /// <response code="200">If deleted successfully</response>
    /// <response code="401">User not authorized</response>
    /// <response code="500">Returns exception</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<string>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpDelete("DeleteRole")]
    public async Task<IActionResult> DeleteRole(string id)
    {
        // The route template has no id segment, so id is bound as a simple value from the request,
        // for example DELETE api/v1.0/identity/Roles/DeleteRole?id=abc. Only Id is set on
        // DeleteRoleCommand here.
        var response = await Sender.Send(new DeleteRoleCommand { Id = id });
        return TryGetResult(response);
    }

    /// <summary>
    /// Gets a list of permissions available in the system.
    /// </summary>
    /// <returns>A response containing the permissions.</returns>
    /// <response code="200">If permissions are retrieved successfully.</response>
    /// <response code="401">If the user is not authorized.</response>
    /// <response code="500">If permissions couldn't be retrieved.</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<GetPermissionsResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetPermissions")]
    public async Task<IActionResult> GetPermissions(GetPermissionsQuery request)
    {
        // This lists the permissions available in the system, not those of one role, which come
        // from GetRolePermissions. It still takes a query object and uses POST like the other
        // reads.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

}
