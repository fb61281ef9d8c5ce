/*
 * Gives the signed-in user a fresh verification code through a MediatR request. The handler reads
 * the user id from the current HTTP context, loads that user, draws random codes until one is not
 * held by another user, saves it, and wraps the outcome in an Envelope. A missing id gives bad
 * request, an unknown user gives unauthorized, and a failed save gives internal server error with
 * the identity errors.
 */
using Microsoft.EntityFrameworkCore;
using MediatR;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System.Net;

namespace JalreTro.Application.Features.v1_0.Account.Manage.Commands.RefreshUserVerificationCode
{
    /// <summary>
    /// Carries no data, because the user is taken from the request context.
    /// </summary>
    public class RefreshUserVerificationCodeCommand : IRequest<Envelope<RefreshUserVerificationCodeResponse>>
    {        
        public class RefreshUserVerificationCodeCommandHandler : IRequestHandler<RefreshUserVerificationCodeCommand, Envelope<RefreshUserVerificationCodeResponse>>
        {
            private readonly ApplicationUserManager _userManager;
            private readonly IHttpContextAccessor _httpContextAccessor;

            public RefreshUserVerificationCodeCommandHandler(ApplicationUserManager userManager, IHttpContextAccessor httpContextAccessor)
            {
                _userManager = userManager;
                _httpContextAccessor = httpContextAccessor;
            }

            public async Task<Envelope<RefreshUserVerificationCodeResponse>> Handle(RefreshUserVerificationCodeCommand request, CancellationToken cancellationToken)
            {
                // A null or empty id means the caller is not identified.
                string userId = _httpContextAccessor.GetUserId();

                if (string.IsNullOrEmpty(userId))
                    return Envelope<RefreshUserVerificationCodeResponse>.Result.BadRequest(Resource.ValidationError_InvalidUseIId);

                var user = await _userManager.FindByIdAsync(userId);

                if (user == null)
                    return Envelope<RefreshUserVerificationCodeResponse>.Result.Unauthorized(Resource.ValidationError_UnableToLoadUser);

                //// Generate new Code               
                // The code alone finds its user when access rights are verified, so no other user may hold it.
                do user.VerificationCode = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
                while (await _userManager.Users.AnyAsync(u => u.Id != user.Id && u.VerificationCode == user.VerificationCode));
                // The new code exists only in memory until this save.
                var identityResult = await _userManager.UpdateAsync(user);
                // Built before the save's outcome is known, but returned only when the save
                // succeeds.
                var response = new RefreshUserVerificationCodeResponse
                {
                    NewVerificationCode = user.VerificationCode,
                    IsSuccess = true
                 };

                return !identityResult.Succeeded ? Envelope<RefreshUserVerificationCodeResponse>.Result.AddErrors(identityResult.Errors.ToApplicationResult(), HttpStatusCode.InternalServerError)
                    : Envelope<RefreshUserVerificationCodeResponse>.Result.Ok(response);
            }
        }
    }

    public class RefreshUserVerificationCodeResponse
    {
        /// <summary>
        /// Six uppercase hex characters: the GUID "N" format gives 32 lowercase hex digits, so
        /// "3f2a9c…" becomes "3F2A9C".
        /// </summary>
        public string NewVerificationCode { get; set; }
        public bool IsSuccess { get; set; } = false;
    }
}
