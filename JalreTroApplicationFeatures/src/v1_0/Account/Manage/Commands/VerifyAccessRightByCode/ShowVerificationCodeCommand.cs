/*
 * Returns a user's verification code after checking their email and password and, if one is asked
 * for, that they hold a named access right. A new code is created and saved only when the user has
 * none, so repeated calls return the same code.
 */
using Microsoft.EntityFrameworkCore;
using MediatR;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Account.Manage.Commands.VerifyAccessRightByCode
{
    /// <summary>
    /// Hands back the verification code of the user whose email and password are given, when that
    /// user holds the access right asked for. VerifyAccessRightByCode then accepts that code.
    /// </summary>
    public class ShowVerificationCodeCommand : IRequest<Envelope<CommonResponse>>
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string AccessRightCode { get; set; }

        /// <summary>
        /// Login failures come back as BadRequest, but a missing access right comes back as Ok with
        /// IsSuccess false, so callers must read both the envelope status and IsSuccess.
        /// </summary>
        public class ShowVerificationCodeCommandHandler : IRequestHandler<ShowVerificationCodeCommand, Envelope<CommonResponse>>
        {
            private readonly ApplicationUserManager _userManager;
            private readonly IPermissionService _permissionService;

            public ShowVerificationCodeCommandHandler(ApplicationUserManager userManager, IPermissionService permissionService)
            {
                _userManager = userManager;
                _permissionService = permissionService;
            }

            public async Task<Envelope<CommonResponse>> Handle(ShowVerificationCodeCommand request, CancellationToken cancellationToken)
            {
                var user = await _userManager.FindByEmailAsync(request.Email);
                // An unknown email and a wrong password give the same BadRequest, so the response
                // does not reveal which one failed.
                if (user == null || !await _userManager.CheckPasswordAsync(user, request.Password))
                    return Envelope<CommonResponse>.Result.BadRequest(Resource.ValidationError_InvalidLoginAttempt, false);

                // With an empty AccessRightCode the rights check is skipped, and any valid login
                // receives the code.
                if (!string.IsNullOrEmpty(request.AccessRightCode))
                {
                    var accessRights = await _permissionService.GetUserAccessRights(user);
                    // Matches on Name with ordinal, case-sensitive equality, so "Sales" does not
                    // match "sales".
                    if (!accessRights.Any(x => x.Name == request.AccessRightCode))
                        return Envelope<CommonResponse>.Result.Ok(new CommonResponse
                        {
                            IsSuccess = false,
                            Message = string.Format(Resource.ValidationError_NotAuthorized, "")
                        });
                }

                // An existing code is reused as it is. A new one is the first six hex digits of a
                // GUID, uppercased, for example "3F9A0C", giving 16^6 possible codes.
                if (string.IsNullOrEmpty(user.VerificationCode))
                {
                    // The code alone finds its user when access rights are verified, so no other user may hold it.
                    do user.VerificationCode = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
                    while (await _userManager.Users.AnyAsync(u => u.Id != user.Id && u.VerificationCode == user.VerificationCode));
                    // Saves the code so the next call finds it set and returns it unchanged.
                    await _userManager.UpdateAsync(user);
                }

                // The code travels in Id, not in Message.
                return Envelope<CommonResponse>.Result.Ok(new CommonResponse
                {
                    Id = user.VerificationCode,
                    IsSuccess = true,
                    Message = Resource.General_VerificationCode
                });
            }
        }
    }
}
