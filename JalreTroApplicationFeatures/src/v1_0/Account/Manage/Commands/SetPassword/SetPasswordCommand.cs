/*
 * Sets a password for the user who is signed in. The handler takes the user id from the current
 * HTTP context, not from the command. It loads that user, adds NewPassword through the user
 * manager and returns a fixed success message. The validator declared beside it checks the length
 * of NewPassword and that ConfirmPassword matches it, because the handler never compares the two
 * fields.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System.Net;

namespace JalreTro.Application.Features.v1_0.Account.Manage.Commands.SetPassword
{
    public class SetPasswordCommand : IRequest<Envelope<SetPasswordResponse>>
    {
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
        public class SetPasswordCommandHandler : IRequestHandler<SetPasswordCommand, Envelope<SetPasswordResponse>>
        {
            private readonly ApplicationUserManager _userManager;
            private readonly IHttpContextAccessor _httpContextAccessor;

            public SetPasswordCommandHandler(ApplicationUserManager userManager, IHttpContextAccessor httpContextAccessor)
            {
                _userManager = userManager;
                _httpContextAccessor = httpContextAccessor;
            }

            public async Task<Envelope<SetPasswordResponse>> Handle(SetPasswordCommand request, CancellationToken cancellationToken)
            {
                // An empty id gives a bad request, while an id with no matching user gives an
                // unauthorized result.
                string userId = _httpContextAccessor.GetUserId();

                if (string.IsNullOrEmpty(userId))
                    return Envelope<SetPasswordResponse>.Result.BadRequest(Resource.ValidationError_InvalidUseIId);
                
                var user = await _userManager.FindByIdAsync(userId);

                if (user == null)
                    return Envelope<SetPasswordResponse>.Result.Unauthorized(Resource.ValidationError_UnableToLoadUser);

                var identityResult = await _userManager.AddPasswordAsync(user, request.NewPassword);               

                if (!identityResult.Succeeded)
                    return Envelope<SetPasswordResponse>.Result.AddErrors(identityResult.Errors.ToApplicationResult(), HttpStatusCode.InternalServerError);

                var response = new SetPasswordResponse
                {
                    SuccessMessage = Resource.General_YourPasswordHasBeenSet + " " + Resource.General_PleaseSignInYourAccountWithNewPassword,
                };

                return Envelope<SetPasswordResponse>.Result.Ok(response);
            }
        }
    }

    public class SetPasswordResponse
    {
        public string SuccessMessage { get; set; }
    }


    public class SetPasswordCommandValidator : AbstractValidator<SetPasswordCommand>
    {
        public SetPasswordCommandValidator()
        {
            // CascadeMode.Stop ends the chain at the first rule that fails. An empty password
            // therefore reports only the required message, and a five-character password fails
            // only MinimumLength(6).
            RuleFor(v => v.NewPassword)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_NewPasswordIsRequired)
                .MaximumLength(100).WithMessage(Resource.ValidationError_NewPasswordMustNotExceed200Characters)
                .MinimumLength(6).WithMessage(Resource.ValidationError_NewPasswordMustBe6Characters);

            // Equal compares against NewPassword on the same command. For example, "abc123"
            // against "abc124" fails with the mismatch message, while an empty value stops at
            // NotEmpty.
            RuleFor(v => v.ConfirmPassword)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_PasswordIsRequired)
                .Equal(v => v.NewPassword).WithMessage(Resource.ValidationError_PasswordAndConfirmationPasswordNotMatch);
        }
    }
}
