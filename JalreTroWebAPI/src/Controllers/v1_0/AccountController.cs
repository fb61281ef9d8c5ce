using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Features.v1_0.Account.Commands.ForgotPassword;
using JalreTro.Application.Features.v1_0.Account.Commands.Login;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0;

/// <summary>
/// Sign-in and password recovery of the account feature, beside ManageController under
/// api/v1.0/account/. Both actions are open to callers who are not signed in.
/// </summary>
[Route("api/v1.0/account/[controller]")]
[AllowAnonymous]
public class AccountController : ApiController
{
    /// <summary>
    /// Signs in with e-mail and password; a mobile login also records the device.
    /// </summary>
    /// <response code="200">Returns the access and refresh tokens.</response>
    /// <response code="400">Unknown user, no user group, or a group that may not sign in.</response>
    /// <response code="500">Wrong password, locked out, or the system version is not up to date.</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<LoginResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("Login")]
    public async Task<IActionResult> Login(LoginCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Mails a password reset code to a user with a confirmed e-mail and a password.
    /// </summary>
    /// <response code="200">The reset code was sent.</response>
    /// <response code="422">Unknown e-mail, or a user who cannot reset a password.</response>
    [ProducesResponseType(typeof(ApiSuccessResponse<ForgetPasswordResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("ForgetPassword")]
    public async Task<IActionResult> ForgetPassword(ForgetPasswordCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }
}
