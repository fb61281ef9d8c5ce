/*
 * Handles a web login request in three stages. It checks the client's version string against the
 * version stored in the system settings, confirms a user with the given email exists, then
 * authenticates that user through the user manager with lockout and failed-count tracking. On
 * success it returns only the access token from the generated token pair. Every outcome is wrapped
 * in an Envelope, and the login failures share one message, so a caller cannot tell an unknown
 * email from a wrong password or a locked account.
 */
using MediatR;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Models.Identity;
using JalreTro.Domain.Common;
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.Identity;
using Microsoft.AspNetCore.Identity;
using JalreTro.AppResources;
using Microsoft.EntityFrameworkCore;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.GetAccessWebToken;

public class GetAccessWebTokenQuery : IRequest<Envelope<GetAccessWebTokenResponse>>
{
    /// <summary>
    /// Used both to count matching Users by Email and as the user name passed to FindByNameAsync.
    /// </summary>
    public string Email { get; set; }
    public string Password { get; set; }
    /// <summary>
    /// Expected as '&lt;major&gt; Build &lt;build&gt;', e.g. '2.1 Build 40'; both parts must
    /// convert to decimal.
    /// </summary>
    public string CompatibleVersion { get; set; }

    public class GetAccessWebTokenQueryHandler : IRequestHandler<GetAccessWebTokenQuery, Envelope<GetAccessWebTokenResponse>>
    {
        private readonly ApplicationUserManager _userManager;
        private readonly IAuthService _authSvc;
        private readonly IApplicationDbContext _dbContext;

        public GetAccessWebTokenQueryHandler(ApplicationUserManager userManager, SignInManager<ApplicationUser> signInManager, 
                                            IAuthService authService,IApplicationDbContext dbContext)
        {
            _userManager = userManager;
            _authSvc = authService;
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetAccessWebTokenResponse>> Handle(GetAccessWebTokenQuery request, CancellationToken cancellationToken)
        {
            // Reads the first settings row for the current SystemVersion and SystemBuildNumber.
            AcSystemTellaNex systemSetting = await _dbContext.AcSystemTellaNex.FirstOrDefaultAsync();

            // Splitting on the exact text ' Build ' gives two parts; without that separator only
            // one part exists and reading parts[1] throws.
            var parts = request.CompatibleVersion.Split(new[] { " Build " }, StringSplitOptions.None);

            decimal reqMajorVersion = Convert.ToDecimal(parts[0]);
            decimal reqBuildNumber = Convert.ToDecimal(parts[1]);

            decimal curMajorVersion = Convert.ToDecimal(systemSetting.SystemVersion);
            decimal curBuildNumber = Convert.ToDecimal(systemSetting.SystemBuildNumber);

            // Accepts when the current major is higher, or when the majors match and the current
            // build is equal or higher. Example: request '2.1 Build 40' against current 2.1 build
            // 45 passes; against current 2.0 build 99 it returns a bad request.
            if (!((curMajorVersion == reqMajorVersion && curBuildNumber == reqBuildNumber) ||
                (curMajorVersion == reqMajorVersion && curBuildNumber > reqBuildNumber) || 
                curMajorVersion > reqMajorVersion))
                return Envelope<GetAccessWebTokenResponse>.Result.BadRequest(Resource.APIError_CompatibleVersionNotMatch, false);

            bool userExist = false;

            //Check the user is in current tenant database or not
            int userCount = await _dbContext.Users.Where(x => x.Email == request.Email).CountAsync();
            userExist = userCount > 0 ? true : false;

            // The count only picks the branch; the user itself is loaded next by name.
            if (userExist)
            {
                // authenticate the username and password
                var user = await _userManager.FindByNameAsync(request.Email);
                // FindByNameAsync searches by user name, so this path succeeds only when the user
                // name equals the email; otherwise the same invalid-login error is returned.
                if (user == null)
                    return Envelope<GetAccessWebTokenResponse>.Result.ServerError(Resource.ValidationError_InvalidLoginAttempt, false);
                // A locked-out account is rejected before the password is checked, so its failed
                // count is not raised further.
                if (await _userManager.IsLockedOutAsync(user))
                    return Envelope<GetAccessWebTokenResponse>.Result.ServerError(Resource.ValidationError_InvalidLoginAttempt, false);
                if (!await _userManager.CheckPasswordAsync(user, request.Password))
                {
                    // Records the failed attempt, which lets the user manager's lockout settings
                    // lock the account after repeated failures.
                    await _userManager.AccessFailedAsync(user);
                    return Envelope<GetAccessWebTokenResponse>.Result.ServerError(Resource.ValidationError_InvalidLoginAttempt, false);
                }
                // The count is reset as soon as the password matches, even if the account then
                // turns out to be suspended.
                await _userManager.ResetAccessFailedCountAsync(user);
                // Suspension has its own message and passes true as the second argument, unlike
                // the other failures.
                if (user.IsSuspended)
                    return Envelope<GetAccessWebTokenResponse>.Result.ServerError(Resource.ValidationError_YourAccountIsDeactivated, true);

                // generate the tokens
                var (accessToken, refreshToken) = await _authSvc.GenerateAccessAndRefreshTokens(user, true, false);

                //return the tokens
                AuthResponse authResponse = new AuthResponse
                {
                    AccessToken = accessToken,
                    RefreshToken = refreshToken,
                };
                // Only the access token is copied; the refresh token from the generated pair is
                // not returned to the caller.
                GetAccessWebTokenResponse response = new GetAccessWebTokenResponse
                {
                    AccessToken = authResponse.AccessToken
                };
                return Envelope<GetAccessWebTokenResponse>.Result.Ok(response);

            }
            else
            {
                // An unknown email gets the same message as a wrong password.
                return Envelope<GetAccessWebTokenResponse>.Result.ServerError(Resource.ValidationError_InvalidLoginAttempt, false);
            }
        }
    }

}
