/*
 * Completes an email change from a confirmation link. The nested handler decodes the link's code,
 * has the user manager apply the new address, and copies that address into the user name. It then
 * answers with a ChangeEmailResponse that carries a new access and refresh token pair. Each step
 * returns early through the Envelope result helpers, so a later step runs only after the earlier
 * ones have succeeded.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Identity;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Models.Identity;
using JalreTro.Application.Features.v1_0.Account.Manage.Commands.ChangeEmail;
using JalreTro.AppResources;
using System.Net;
using System.Text;

namespace JalreTro.Application.Features.v1_0.Account.Manage.Commands.ConfirmEmailChange
{
    public class ConfirmEmailChangeCommand : IRequest<Envelope<ChangeEmailResponse>>
    {
        /// <summary>
        /// UserId, Email and Code are read in Handle. Code must be base64url text and is
        /// overwritten with its decoded form.
        /// </summary>
        public string UserId { get; set; }
        public string Email { get; set; }
        public string Code { get; set; }
        public class ConfirmEmailChangeCommandHandler : IRequestHandler<ConfirmEmailChangeCommand, Envelope<ChangeEmailResponse>>
        {
            private readonly ApplicationUserManager _userManager;
            private readonly ITokenGeneratorService _tokenGeneratorService;

            public ConfirmEmailChangeCommandHandler(ApplicationUserManager userManager, ITokenGeneratorService tokenGeneratorService)
            {
                _userManager = userManager;
                _tokenGeneratorService = tokenGeneratorService;
            }

            public async Task<Envelope<ChangeEmailResponse>> Handle(ConfirmEmailChangeCommand request, CancellationToken cancellationToken)
            {
                // A null or empty id is rejected as a bad request before any lookup is made.
                if (string.IsNullOrEmpty(request.UserId))
                    return Envelope<ChangeEmailResponse>.Result.BadRequest(Resource.ValidationError_InvalidUseIId);


                var user = await _userManager.FindByIdAsync(request.UserId);
                if (user == null)
                {
                    var response = new ChangeEmailResponse
                    {
                        RequireConfirmedAccount = false,
                        DisplayConfirmAccountLink = false,
                        EmailConfirmationUrl = null,
                        SuccessMessage = Resource.General_EmailHasChangedSuccessfully,
                    };
                    return Envelope<ChangeEmailResponse>.Result.Ok(response);
                }

                // The code is base64url-decoded and the bytes are read as UTF-8 to get back the
                // token string that ChangeEmailAsync receives. A null code, or text that is not
                // valid base64url, makes this call throw instead of returning an envelope.
                request.Code = Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(request.Code));
                var changeEmailResult = await _userManager.ChangeEmailAsync(user, request.Email, request.Code);

                // Identity errors are converted by ToApplicationResult and returned with status
                // 500, not as a bad request.
                if (!changeEmailResult.Succeeded)
                    return Envelope<ChangeEmailResponse>.Result.AddErrors(changeEmailResult.Errors.ToApplicationResult(), HttpStatusCode.InternalServerError);

                // The user name is set to the new address. If this step fails, the email change
                // from the previous step has already been applied and is not undone here.
                var setUserNameResult = await _userManager.SetUserNameAsync(user, request.Email);
                if (!setUserNameResult.Succeeded)
                    return Envelope<ChangeEmailResponse>.Result.ServerError(Resource.ValidationError_ChangingYourUserName);

                // Tokens are generated only after both updates succeed, so they are built from the
                // updated user object.
                var authResponse = await GenerateAuthResponseAsync(user);

                {
                    var response = new ChangeEmailResponse
                    {
                        RequireConfirmedAccount = false,
                        DisplayConfirmAccountLink = false,
                        EmailConfirmationUrl = null,
                        SuccessMessage = Resource.General_EmailHasChangedSuccessfully,
                        AuthResponse = authResponse
                    };

                    return Envelope<ChangeEmailResponse>.Result.Ok(response);
                }

            }
            /// <summary>
            /// Builds the AuthResponse from an access token generated with isMobileLogin false and
            /// a refresh token, both from the token generator service.
            /// </summary>
            private async Task<AuthResponse> GenerateAuthResponseAsync(Domain.Entities.Identity.ApplicationUser user)
            {
                var accessToken = await _tokenGeneratorService.GenerateAccessTokenAsync(user, isMobileLogin: false);
                var refreshToken = _tokenGeneratorService.GenerateRefreshToken();

                return new AuthResponse()
                {
                    AccessToken = accessToken,
                    RefreshToken = refreshToken
                };
            }
        }
    }

}
