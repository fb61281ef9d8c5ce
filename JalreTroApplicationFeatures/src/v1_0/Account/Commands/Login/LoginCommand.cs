/*
 * Signs a user in by email and password and issues tokens. The handler reads the system version
 * flag and finds the user by case-insensitive email. It requires a user group that exists and
 * whose portal login is not "N". Only then, when the flag is true, does it check the password with
 * lockout on failure. A user who is not suspended gets an access and refresh token pair, mobile
 * logins also store a device log row, and two-factor and failed attempts come back as their own
 * results.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Models.Identity;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.Identity;
using System.Net;

namespace JalreTro.Application.Features.v1_0.Account.Commands.Login
{
    public class LoginCommand : IRequest<Envelope<LoginResponse>>
    {
        public string Email { get; set; }
        public string Password { get; set; }

        //mobile login
        public bool IsMobileLogin { get; set; } = false; 
        /// <summary>
        /// The device fields are read only when IsMobileLogin is true, where they are copied into
        /// the login log row; otherwise their empty defaults are ignored.
        /// </summary>
        public string ConnectionID { get; set; } = "";
        public string DeviceID { get; set; } = "";
        public string DeviceName { get; set; } = "";
        public string AppVersion { get; set; } = "";
        public string AppType { get; set; } = ""; 

        /// <summary>
        /// Signin to portal
        /// </summary>
        public class LoginCommandHandler : IRequestHandler<LoginCommand, Envelope<LoginResponse>>
        {
            private readonly ApplicationUserManager _userManager;
            private readonly SignInManager<ApplicationUser> _signInManager;
            private readonly IAuthService _authService;
            private readonly IApplicationDbContext _dbContext;

            public LoginCommandHandler(
                ApplicationUserManager userManager,
                SignInManager<ApplicationUser> signInManager,
                IAuthService authService,
                IApplicationDbContext dbContext)
            {
                _userManager = userManager;
                _signInManager = signInManager;
                _authService = authService;
                _dbContext = dbContext;
            }

            public async Task<Envelope<LoginResponse>> Handle(LoginCommand request, CancellationToken cancellationToken)
            {

                // Check if the system is new version
                var isUpdatedLatestVersion = await _dbContext.AcSystemTellaNex
                                   .Select(x => x.IsUpdatedLatestVersion)
                                   .FirstOrDefaultAsync(cancellationToken);

                // Find user by username
                var existedUser = await _dbContext.Users.Where(u => u.Email.ToString().ToUpper() == request.Email.ToUpper()).FirstOrDefaultAsync();
                
                // The group and version checks below run before the password is tested. An unknown
                // email, a missing or disabled group, or an old version all fail without a sign-in
                // attempt and leave the lockout count untouched.
                if (existedUser == null)
                {
                    return Envelope<LoginResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.General_UserAccount), false);
                }

                // Check if user allows login portal
                if (existedUser.AcTellaNexUserGroupID == null)
                {
                    return Envelope<LoginResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.UserGroup_UserGroupID), false);
                }
                else
                {
                    // Group IDs are matched by upper-casing both sides; for example, "ab12" on the
                    // user matches "AB12" on the group.
                    var userGroup = await _dbContext.AcTellaNexUserGroup.Where(u => u.AcTellaNexUserGroupID.ToString().ToUpper()
                                                                    == existedUser.AcTellaNexUserGroupID.ToUpper()).FirstOrDefaultAsync();

                    if (userGroup == null)
                    {
                        return Envelope<LoginResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.UserGroup_UserGroupName), false);
                    }
                    else
                    {
                        // Only the exact value "N" blocks the portal; any other value, including
                        // null or lowercase "n", lets the login continue.
                        if (userGroup.EnablePortalLogin == "N")
                        {
                            return Envelope<LoginResponse>.Result.BadRequest(string.Format(Resource.General_AccountNotAllowLoginPortal, Resource.UserGroup_UserGroupName), false);
                        }
                    }              
                }

                /// if user allow login then fluent to next step
                if (isUpdatedLatestVersion == true)
                {
                    // Check if user password is valid
                    var result = await _signInManager.PasswordSignInAsync(request.Email, request.Password, isPersistent: false, lockoutOnFailure: true);

                    // A wrong password, a lockout or a not-allowed result skips this block;
                    // two-factor is checked next, and anything else reaches the error result at
                    // the end.
                    if (result.Succeeded)
                    {
                        // The user is reloaded by name using the email, which PasswordSignInAsync
                        // also received as its user name.
                        var user = await _userManager.FindByNameAsync(request.Email);

                        if (user == null)
                            return Envelope<LoginResponse>.Result.ServerError(Resource.ValidationError_InvalidLoginAttempt, false);

                        // Suspension is checked only after the password succeeds, so a suspended
                        // user with a wrong password gets the generic sign-in failure instead.
                        if (user.IsSuspended)
                            return Envelope<LoginResponse>.Result.ServerError(Resource.ValidationError_YourAccountIsDeactivated, true);

                        var (accessToken, refreshToken) = await _authService.GenerateAccessAndRefreshTokens(user, true, request.IsMobileLogin);
                        var authResponse = new AuthResponse
                        {
                            AccessToken = accessToken,
                            RefreshToken = refreshToken
                        };

                        var response = new LoginResponse
                        {
                            AuthResponse = authResponse,
                            RequiresTwoFactor = false
                        };

                        // A non-mobile login leaves this empty object unused; only the mobile
                        // branch replaces it with a filled row and saves it.
                        var appLoginLog = new SysAppLoginLog();

                        //mobile login
                        if (request.IsMobileLogin == true)
                        {
                            // Each mobile login adds a new row keyed by a fresh GUID string,
                            // linking the user ID to the device and app details from the request.
                            appLoginLog = new SysAppLoginLog
                            {
                                SysAppLoginLogID = Guid.NewGuid().ToString(),
                                ERPUserID = user.Id,
                                ConnectionID = request.ConnectionID,
                                AppVersion = request.AppVersion,
                                AppType = request.AppType,
                                DeviceID = request.DeviceID,
                                DeviceName = request.DeviceName,
                            };

                            // Any exception from storing the log row is swallowed, so a failed
                            // write does not stop a login whose tokens are already issued.
                            try
                            {
                                await _dbContext.SysAppLoginLogs.AddAsync(appLoginLog, cancellationToken);
                                await _dbContext.SaveChangesAsync();
                            }
                            catch (Exception) 
                            {  
                            }
                        }

                        return Envelope<LoginResponse>.Result.Ok(response);
                    }

                    // A correct password that needs a second factor gives an Ok result with no
                    // tokens and only RequiresTwoFactor set.
                    if (result.RequiresTwoFactor)
                        return Envelope<LoginResponse>.Result.Ok(new LoginResponse { RequiresTwoFactor = true });

                    // The remaining sign-in failures, such as a wrong password, a lockout or a
                    // not-allowed result, become an error with status 500 built from the Identity
                    // result.
                    return Envelope<LoginResponse>.Result.AddErrors(result.ToApplicationResult(), HttpStatusCode.InternalServerError, null, true);
                }
                else
                {
                    // Reached whenever the version flag is not true, including when
                    // AcSystemTellaNex has no rows.
                    return Envelope<LoginResponse>.Result.ServerError(Resource.ValidationError_IsUpdatedLatestVersionFalse, false);
                }
            }
        }
    }

    public class LoginCommandValidator : AbstractValidator<LoginCommand>
    {
        public LoginCommandValidator()
        {
            // Email must be present and well formed; unlike the forgot-password validator, no
            // length limits apply.
            RuleFor(v => v.Email)
                   .NotEmpty().WithMessage(Resource.ValidationError_UsernameRequired)
                   .EmailAddress().WithMessage(v => string.Format(Resource.ValidationError_UsernameInvalid, v.Email));

            RuleFor(v => v.Password)
                .NotEmpty().WithMessage(Resource.ValidationError_PasswordIsRequred);
        }
    }

    public class LoginResponse
    {
        /// <summary>
        /// True only in the two-factor case, where AuthResponse is left null.
        /// </summary>
        public bool RequiresTwoFactor { get; set; }
        public AuthResponse? AuthResponse { get; set; }
    }
}
