/*
 * Changes the signed-in user's password. The handler loads the user from the HTTP context and
 * passes the old and new passwords to the user manager's ChangePasswordAsync. It returns that
 * call's errors as 400, or a sign-in-again message on success. ChangePasswordCommandValidator
 * enforces presence, length and the confirmation match, and the handler never reads
 * ConfirmPassword.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System.Net;

namespace JalreTro.Application.Features.v1_0.Account.Manage.Commands.ChangePassword
{
    public class ChangePasswordCommand : IRequest<Envelope<ChangePasswordResponse>>
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }

        public class ChangePasswordCommandHandler : IRequestHandler<ChangePasswordCommand, Envelope<ChangePasswordResponse>>
        {
            private readonly ApplicationUserManager _userManager;
            private readonly IHttpContextAccessor _httpContextAccessor;

            public ChangePasswordCommandHandler(ApplicationUserManager userManager, IHttpContextAccessor httpContextAccessor)
            {
                _userManager = userManager;
                _httpContextAccessor = httpContextAccessor;
            }

            public async Task<Envelope<ChangePasswordResponse>> Handle(ChangePasswordCommand request, CancellationToken cancellationToken)
            {
                string userId = _httpContextAccessor.GetUserId();

                // A missing user ID is a bad request, while an ID with no matching user is not
                // found.
                if (string.IsNullOrEmpty(userId))
                    return Envelope<ChangePasswordResponse>.Result.BadRequest(Resource.ValidationError_InvalidUseIId);

                var user = await _userManager.FindByIdAsync(userId);

                if (user == null)
                    return Envelope<ChangePasswordResponse>.Result.NotFound(Resource.ValidationError_UnableToLoadUser);

                var identityResult = await _userManager.ChangePasswordAsync(user, request.OldPassword, request.NewPassword);

                // Identity errors are converted with ToApplicationResult and sent with status 400.
                if (!identityResult.Succeeded)
                    return Envelope<ChangePasswordResponse>.Result.AddErrors(identityResult.Errors.ToApplicationResult(), HttpStatusCode.BadRequest);

                // The two resource texts are joined with a single space into one message.
                var response = new ChangePasswordResponse
                {
                    SuccessMessage = Resource.General_YourPasswordHasBeenChanged + " " + Resource.General_PleaseSignInYourAccountWithNewPassword,
                };

                return Envelope<ChangePasswordResponse>.Result.Ok(response);
            }
        }
    }

    public class ChangePasswordResponse
    {
        public string SuccessMessage { get; set; }
    }

    public class ChangePasswordCommandValidator : AbstractValidator<ChangePasswordCommand>
    {
        public ChangePasswordCommandValidator()
        {
            RuleFor(v => v.OldPassword)
                .NotEmpty().WithMessage(Resource.ValidationError_OldPasswordIsRequired);

            // Rules run in the order written, and Cascade Stop halts at the first failure. An
            // empty value reports only that it is required. A 3-character value passes the maximum
            // of 100 and then fails the minimum of 6.
            RuleFor(v => v.NewPassword)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_NewPasswordIsRequired)
                .MaximumLength(100).WithMessage(Resource.ValidationError_NewPasswordMustNotExceed200Characters)
                .MinimumLength(6).WithMessage(Resource.ValidationError_NewPasswordMustBe6Characters);

            // Equal compares against NewPassword exactly, so a confirmation that differs only in
            // letter case fails.
            RuleFor(v => v.ConfirmPassword)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_PasswordIsRequired)
                .Equal(v => v.NewPassword).WithMessage(Resource.ValidationError_PasswordAndConfirmationPasswordNotMatch);
        }
    }
}
