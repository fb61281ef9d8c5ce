/*
 * Signs a user in with email and password and returns an access token, but only for a client
 * version that the stored system version covers. The handler first reads the system row and
 * compares versions. It then runs Identity's password sign-in, looks the user up by the same
 * email, refuses suspended accounts and asks IAuthService for tokens. Finally it tries to open
 * each configured AcGalsaroConfigurations database and lists those that fail, without letting that
 * probe stop the login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MediatR;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Models.Identity;
using System.Threading;
using JalreTro.Application.Common.Contracts.Application;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using FluentValidation;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using Microsoft.AspNetCore.Identity;
using JalreTro.AppResources;
using Microsoft.Data.SqlClient;
using JalreTro.Domain.Entities;

using System.Net;
using System.Net.Http;


using System.Transactions;
using Dapper;


using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Application.Common.Services;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.GetAccessToken
{
    public class GetAccessTokenQuery : IRequest<Envelope<GetAccessTokenResponse>>
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string CompatibleVersion { get; set; }
        public class GetAccessTokenQueryHandler : IRequestHandler<GetAccessTokenQuery, Envelope<GetAccessTokenResponse>>
        {
            private readonly ApplicationUserManager _userManager;
            private readonly SignInManager<ApplicationUser> _signInManager;
            private readonly IAuthService _authService;
            private readonly IApplicationDbContext _dbContext;

            public GetAccessTokenQueryHandler(ApplicationUserManager userManager,
                SignInManager<ApplicationUser> signInManager,
                IAuthService authService,
                IApplicationDbContext dbContext)
            {
                _userManager = userManager;
                _signInManager = signInManager;
                _authService = authService;
                _dbContext = dbContext;
            }

            public async Task<Envelope<GetAccessTokenResponse>> Handle(GetAccessTokenQuery request, CancellationToken cancellationToken)
            {
                var systemSetting = await _dbContext.AcSystemTellaNex.FirstOrDefaultAsync();

                // A version such as "2025.4 Build 0007" splits into "2025.4" and "0007", which
                // parse as 2025.4 and 7. A value without " Build ", a non-numeric part, or a
                // missing system row throws here, before any sign-in is tried.
                var parts = request.CompatibleVersion.Split(new[] { " Build " }, StringSplitOptions.None);

                decimal reqMajorVersion = Convert.ToDecimal(parts[0]);
                decimal reqBuildNumber = Convert.ToDecimal(parts[1]);

                decimal curMajorVersion = Convert.ToDecimal(systemSetting.SystemVersion);
                decimal curBuildNumber = Convert.ToDecimal(systemSetting.SystemBuildNumber);

                // The check passes when the stored version is the same or newer: the same major
                // with an equal or higher build, or a higher major. With 2025.4 build 5 stored,
                // "2025.4 Build 0003" passes, while "2025.4 Build 0007" and "2026.1 Build 0001"
                // both get BadRequest.
                if (!(
                   (curMajorVersion == reqMajorVersion && curBuildNumber == reqBuildNumber) ||
                   (curMajorVersion == reqMajorVersion && curBuildNumber > reqBuildNumber) ||
                   curMajorVersion > reqMajorVersion
                  ))
                {
                    return Envelope<GetAccessTokenResponse>.Result.BadRequest(Resource.APIError_CompatibleVersionNotMatch);
                }

                // lockoutOnFailure is true, so a wrong password counts toward the account's
                // lockout; the sign-in is not persistent.
                var signInResult = await _signInManager.PasswordSignInAsync(request.Email, request.Password, false, true);

                if (signInResult.Succeeded)
                {
                    // The email serves as the user name here, matching the sign-in call above.
                    var user = await _userManager.FindByNameAsync(request.Email);

                    if (user == null)
                        return Envelope<GetAccessTokenResponse>.Result.ServerError(Resource.ValidationError_InvalidLoginAttempt);

                    if (user.IsSuspended)
                        return Envelope<GetAccessTokenResponse>.Result.ServerError(Resource.ValidationError_YourAccountIsDeactivated, true);

                    // Only the access token is copied into the response; the refresh token goes no
                    // further than the AuthResponse.
                    var (accessToken, refreshToken) = await _authService.GenerateAccessAndRefreshTokens(user, true);

                    var response = new AuthResponse
                    {
                        AccessToken = accessToken,
                        RefreshToken = refreshToken
                    };

                    GetAccessTokenResponse _response = new GetAccessTokenResponse()
                    {
                        AccessToken = response.AccessToken
                    };

                    // If token generation succeeds, proceed with database check
                    try
                    {
                        var failedDatabases = new List<string>();
                        var tenantConfigs = await _dbContext.AcGalsaroConfigurations.ToListAsync(cancellationToken);

                        foreach (var config in tenantConfigs)
                        {
                            // A decoding failure is not caught by the inner try. It ends the whole
                            // probe through the outer catch, and FailedDatabases keeps its empty
                            // default.
                            var connectionString = EncryptionService.DecodeFromBase64(config.GalsaroConStr);

                            try
                            {
                                // The connection is opened and then disposed at the end of this
                                // block. Reaching the end of OpenAsync without an exception counts
                                // as available.
                                using var con = new SqlConnection(connectionString);
                                await con.OpenAsync(cancellationToken);
                                // Connection successful - database is available
                            }
                            catch
                            {
                                // Connection failed - database is not available
                                failedDatabases.Add(config.DatabaseName);
                            }
                        }

                        // This is set only after every configuration has been tried. An entry can
                        // be null, since the DatabaseName column allows nulls.
                        _response.FailedDatabases = failedDatabases;
                    }
                    catch
                    {
                        // Any unexpected errors in the database check process
                    }

                    return Envelope<GetAccessTokenResponse>.Result.Ok(_response);
                }

                // A failed sign-in is turned into an application result and returned with status
                // 500.
                return Envelope<GetAccessTokenResponse>.Result.AddErrors(signInResult.ToApplicationResult(),
                    HttpStatusCode.InternalServerError
                );
            }
        }
    }
}
