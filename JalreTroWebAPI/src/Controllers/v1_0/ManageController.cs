using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Account.Manage.Commands.ChangeEmail;
using JalreTro.Application.Features.v1_0.Account.Manage.Commands.ChangePassword;
using JalreTro.Application.Features.v1_0.Account.Manage.Commands.ConfirmEmailChange;
using JalreTro.Application.Features.v1_0.Account.Manage.Commands.RefreshUserVerificationCode;
using JalreTro.Application.Features.v1_0.Account.Manage.Commands.SetPassword;
using JalreTro.Application.Features.v1_0.Account.Manage.Commands.UpdateUserAvatar;
using JalreTro.Application.Features.v1_0.Account.Manage.Commands.UpdateUserProfile;
using JalreTro.Application.Features.v1_0.Account.Manage.Commands.VerifyAccessRightByCode;
using JalreTro.Application.Features.v1_0.Account.Manage.Queries.GetUser;
using JalreTro.Application.Features.v1_0.Account.Manage.Queries.GetUserAvatar;
using JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroupAccessRights;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0;

/// <summary>
/// The [controller] token resolves to the class name without its suffix, so every action here sits
/// under api/v1.0/account/Manage/. Renaming the class moves all of these URLs. The class-level
/// Authorize applies to each action unless that action opts out, as ConfirmEmailChange does.
/// </summary>
[Route("api/v1.0/account/[controller]")]
[Authorize]
public class ManageController : ApiController
{

    /// <summary>
    /// Retrieves the current authenticated user's information.
    /// </summary>
    /// <returns>An <see cref="IActionResult"/> containing the user's details or an error message.</returns>
    /// <response code="200">Returns the current user's details.</response>
    /// <response code="404">User not found.</response>
    /// <response code="500">An error occurred while processing the request.</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<GetCurrentUserForEditResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpGet("GetCurrentUser")]
    public async Task<IActionResult> GetCurrentUser()
    {
        // The query is sent with no values set, so the user it applies to is decided after
        // dispatch, not by anything the client passes. Sender hands the request to the handler
        // registered for its type. TryGetResult then turns that response into the HTTP result, so
        // status codes are chosen there rather than in this method.
        var response = await Sender.Send(new GetCurrentUserForEditQuery());
        return TryGetResult(response);
    }

    /// <summary>
    /// Retrieves the current authenticated user's avatar.
    /// </summary>
    /// <returns>An <see cref="IActionResult"/> containing the user's avatar information or an error message.</returns>
    /// <response code="200">Returns the current user's avatar details.</response>
    /// <response code="404">User avatar not found.</response>
    /// <response code="500">An error occurred while processing the request.</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<GetUserAvatarForEditResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpGet("GetUserAvatar")]
    public async Task<IActionResult> GetUserAvatar()
    {
        // As with GetCurrentUser, nothing from the request is passed on, so the avatar returned is
        // chosen after dispatch.
        var response = await Sender.Send(new GetUserAvatarForEditQuery());
        return TryGetResult(response);
    }

    /// <summary>
    /// Updates the profile information of the currently authenticated user.
    /// </summary>
    /// <param name="request">
    /// The request payload containing the updated profile data, including User ID, First Name, Middle Name, Last Name, and Mobile Number.
    /// </param>
    /// <returns>
    /// Returns an HTTP 200 OK response if the profile was successfully updated, or an error response with details.
    /// </returns>
    /// <response code="200">Profile updated successfully.</response>
    /// <response code="400">Validation failed due to invalid or missing input data.</response>
    /// <response code="401">Unauthorized - user is not authenticated.</response>
    /// <response code="404">User not found.</response>
    /// <response code="500">An unexpected error occurred on the server.</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<string>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPut("UpdateUserProfile")]
    public async Task<IActionResult> UpdateUserProfile(UpdateUserProfileCommand request)
    {
        // The bound command is forwarded unchanged, and this method checks none of its fields.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Updates the avatar image of the authenticated user.
    /// </summary>
    /// <param name="request">An object containing the user ID and the image data to set as the avatar.</param>
    /// <returns>
    /// Returns a success response if the avatar is updated successfully; otherwise, returns an error response.
    /// </returns>
    /// <response code="200">Avatar updated successfully.</response>
    /// <response code="400">Invalid image or missing data.</response>
    /// <response code="401">Unauthorized access.</response>
    /// <response code="500">An unexpected error occurred.</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<string>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPut("UpdateUserAvatar")]
    public async Task<IActionResult> UpdateUserAvatar(UpdateUserAvatarCommand request)
    {
        // The image data is passed through as bound, and nothing here limits its size or format.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Changes the user's email address. Requires verification.
    /// </summary>
    /// <param name="request">
    /// A <see cref="ChangeEmailCommand"/> containing the user ID and the new email address.
    /// </param>
    /// <returns>
    /// Returns a success response if the email change request was successful; otherwise, returns an error response.
    /// </returns>
    /// <response code="200">Email change initiated successfully.</response>
    /// <response code="404">User not found.</response>
    /// <response code="500">An error occurred while processing the request.</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<ChangeEmailResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("ChangeEmail")]
    public async Task<IActionResult> ChangeEmail(ChangeEmailCommand request)
    {
        // This is kept separate from ConfirmEmailChange because this action requires a signed-in
        // caller and the confirmation step does not. Both answer with ChangeEmailResponse, so
        // changing that type changes both contracts.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Confirms the user's email change using the provided confirmation code.
    /// </summary>
    /// <param name="request">
    /// A <see cref="ConfirmEmailChangeCommand"/> containing the user ID, the new email address, confirmation code, and the email to be replaced.
    /// </param>
    /// <returns>Returns a success response if the email is successfully updated; otherwise, returns an error message.</returns>
    /// <response code="200">Email updated successfully.</response>
    /// <response code="404">User not found.</response>   
    /// <response code="500">An error occurred while processing the request.</response>
    [AllowAnonymous]
    [ProducesResponseType(typeof(ApiSuccessResponse<ChangeEmailResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPut("ConfirmEmailChange")]
    public async Task<IActionResult> ConfirmEmailChange(ConfirmEmailChangeCommand request)
    {
        // AllowAnonymous overrides the class-level Authorize, so this action runs even with no
        // signed-in user. Anything the handler needs to identify the account must come from the
        // bound command, not from the current user. Removing the attribute would turn away callers
        // who confirm without a session.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Changes the user's password.
    /// </summary>
    /// <param name="request">
    /// A <see cref="ChangePasswordCommand"/> containing the user ID, current password, and the new password.
    /// </param>
    /// <returns>
    /// Returns a success response if the password was changed successfully; otherwise, returns an error message.
    /// </returns>
    /// <response code="200">Password updated successfully.</response>
    /// <response code="400">Invalid current password or new password doesn't meet requirements.</response>
    /// <response code="404">User not found.</response>
    /// <response code="500">An error occurred while processing the request.</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<ChangePasswordResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("ChangePassword")]
    public async Task<IActionResult> ChangePassword(ChangePasswordCommand request)
    {
        // ChangePassword and SetPassword are separate commands on separate routes, and both
        // require a signed-in caller. Which one fits a given account is not decided here.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Sets a password for the user.
    /// </summary>
    /// <param name="request">
    /// A <see cref="SetPasswordCommand"/> containing the user ID, new password and confirmation password.
    /// </param>
    /// <returns>
    /// Returns a success response if the password was set successfully; otherwise, returns an error message.
    /// </returns>
    /// <response code="200">Password updated successfully.</response>
    /// <response code="400">Password and confirmation don't match or new password doesn't meet requirements.</response>
    /// <response code="404">User not found.</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<SetPasswordResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("SetPassword")]
    public async Task<IActionResult> SetPassword(SetPasswordCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Retrieves the access rights of the current authenticated user based on their assigned user groups.
    /// </summary>
    /// <returns>
    /// An <see cref="IActionResult"/> containing the user's access rights grouped by module and action level.
    /// </returns>
    /// <response code="200">Returns the user's access rights.</response>
    /// <response code="404">User not found.</response>
    /// <response code="500">An unexpected error occurred while processing the request.</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<GetUserGroupAccessRightsResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpGet("GetMyAccessRights")]
    public async Task<IActionResult> GetMyAccessRights()
    {
        // The query carries no input, so the rights returned belong to whoever is resolved after
        // dispatch. The response type comes from the user-group feature, so the shape of this
        // answer follows GetUserGroupAccessRightsResponse.
        var response = await Sender.Send(new GetMyAccessRightsQuery());
        return TryGetResult(response);
    }

    /// <summary>
    /// Refreshes the user's current verification code
    /// </summary>
    /// <returns>
    /// Returns an <see cref="IActionResult"/> containing a success message if the code was refreshed successfully, or an error message if the operation failed.
    /// </returns>
    /// <response code="200">Returns a success message.</response>
    /// <response code="404">User not found.</response>
    /// <response code="500">An error occurred while processing the request.</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<RefreshUserVerificationCodeResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("RefreshVerificationCode")]
    public async Task<IActionResult> RefreshVerificationCode(RefreshUserVerificationCodeCommand request)
    {
        // This action takes a bound RefreshUserVerificationCodeCommand, so the client must supply
        // its fields.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Verifies if the user has access to a specific action by checking the verification code.
    /// </summary>
    /// <param name="request">The command containing the access action and user ID.</param>
    /// <returns>
    /// Returns an <see cref="IActionResult"/> containing a boolean value indicating whether the user has access.
    /// </returns>
    /// <response code="200">Returns a boolean value indicating access status.</response>
    /// <response code="400">Invalid request parameters.</response>
    /// <response code="401">Unauthorized access.</response>
    /// <response code="404">User or access right not found.</response>
    /// <response code="500">An unexpected error occurred.</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("VerifyAccessRightByCode")]
    public async Task<IActionResult> VerifyAccessRightByCode(VerifyAccessRightByCodeCommand request)
    {
        // This and ShowVerificationCode both answer with CommonResponse. This one checks a code
        // the client supplies, while ShowVerificationCode hands a code back, so keep their request
        // types distinct.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Shows the verification code that user should use to access the action that they request.
    /// </summary>
    /// <param name="request">The request containing the access action.</param>
    /// <returns>
    /// Returns an <see cref="IActionResult"/> contains a success message that contains the user code.
    /// </returns>
    /// <response code="200">Returns a success message and the code.</response>
    /// <response code="401">Unauthorized access.</response>
    /// <response code="404">Access right not found.</response>
    /// <response code="500">An unexpected error occurred.</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("ShowVerificationCode")]
    public async Task<IActionResult> ShowVerificationCode(ShowVerificationCodeCommand request)
    {
        // This is mapped to POST, so a GET to this route will not match.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

}
