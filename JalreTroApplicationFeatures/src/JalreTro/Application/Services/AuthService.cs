/*
 * Signs a user in with email and password and issues an access and refresh token pair. Login lets
 * SignInManager check the password and count failures toward lockout, then loads the user, refuses
 * suspended accounts and calls GenerateAccessAndRefreshTokens. That method stores a new refresh
 * token and its expiry on the user, saves the user, and only then creates the access token. It
 * takes the refresh lifetime from the token settings that AppSettingsService reads from the
 * database or from configuration.
 */
using Microsoft.AspNetCore.Identity;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Identity;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Models.Identity;
using JalreTro.Application.Features.v1_0.Account.Commands.Login;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;
using System.Net;

namespace JalreTro.Application.Services;
public class AuthService : IAuthService
{
    private readonly ApplicationUserManager _userManager;
    private readonly ITokenGeneratorService _tokenGeneratorService;
    private readonly SignInManager<ApplicationUser> _signInManager;
    private readonly IAppSettingsService _appSettingsService;

    public AuthService(
        ApplicationUserManager userManager,
        ITokenGeneratorService tokenGeneratorService,
        SignInManager<ApplicationUser> signInManager,
        IAppSettingsService appSettingsService)
    {
        _userManager = userManager;
        _tokenGeneratorService = tokenGeneratorService;
        _signInManager = signInManager;
        _appSettingsService = appSettingsService;
    }

    public async Task<Envelope<LoginResponse>> Login(LoginCommand request)
    {
        // Identity sign in
        var signInResult = await _signInManager.PasswordSignInAsync(request.Email, request.Password, isPersistent: false, lockoutOnFailure: true);
        if (signInResult.Succeeded)
        {
            // The email is used as the user name both for the sign-in and for this lookup.
            ApplicationUser? user = await _userManager.FindByNameAsync(request.Email);
            if (user is null)
                return Envelope<LoginResponse>.Result.ServerError(Resource.ValidationError_InvalidLoginAttempt);

            // The suspension check runs only after the password has been accepted, so a suspended
            // account gets the deactivated message instead of tokens.
            if (user.IsSuspended)
                return Envelope<LoginResponse>.Result.ServerError(Resource.ValidationError_YourAccountIsDeactivated, IsShowContactSupport: true);

            var (accessToken, refreshToken) = await GenerateAccessAndRefreshTokens(user);

            var authResponse = new AuthResponse()
            {
                AccessToken = accessToken,
                RefreshToken = refreshToken,
            };
            var response = new LoginResponse()
            {
                AuthResponse = authResponse,
                RequiresTwoFactor = false,
            };
            return Envelope<LoginResponse>.Result.Ok(response);
        }
        else
        {
            // A two-factor sign-in is reported as success carrying only RequiresTwoFactor, with no
            // tokens.
            if (signInResult.RequiresTwoFactor)
                return Envelope<LoginResponse>.Result.Ok(new LoginResponse { RequiresTwoFactor = true });

            // Every other failure, such as a locked-out account or a wrong password, is converted
            // into application errors with a 500 status.
            return Envelope<LoginResponse>.Result
                .AddErrors(signInResult.ToApplicationResult(), HttpStatusCode.InternalServerError, IsShowContactSupport: true);
        }
    }

    public async Task<(string accessToken, string refreshToken)> GenerateAccessAndRefreshTokens(ApplicationUser user, bool hasPassword = true, bool isMobileLogin = false)
    {
        var refreshToken = _tokenGeneratorService.GenerateRefreshToken();
        // The token is set only on the in-memory user here; it is saved when UpdateAsync runs
        // below.
        user.RefreshToken = refreshToken;

        // calculate refreshTokenTimeSpan
        var tokenSettingsResponse = await _appSettingsService.GetTokenSettings();
        double refreshTokenTimeSpan = 0;
        // Mobile logins get a fixed 720 minutes. Otherwise the configured span gets 30 more
        // minutes, so a configured 60 gives an expiry 90 minutes from now, and a missing value
        // throws ArgumentNullException.
        if (isMobileLogin)
        {
            refreshTokenTimeSpan = 30 * 24;
        }
        else
        {
            refreshTokenTimeSpan = tokenSettingsResponse.Payload.RefreshTokenTimeSpan ?? throw new ArgumentNullException(Resource.ValidationError_RefreshTokenTimeSpanNotNull);
            refreshTokenTimeSpan += 30;
        }
        user.RefreshTokenTimeSpan = DateTime.UtcNow.AddMinutes(refreshTokenTimeSpan);
        await _userManager.UpdateAsync(user);

        var accessToken = await _tokenGeneratorService.GenerateAccessTokenAsync(user, hasPassword, isMobileLogin);

        return (accessToken, refreshToken);
    }
}
