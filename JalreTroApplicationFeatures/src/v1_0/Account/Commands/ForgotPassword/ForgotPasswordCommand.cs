/*
 * Handles a forgot-password request. The validator checks the email's presence, shape and length.
 * The handler then looks up the user and sends a reset link only to a user with a confirmed email
 * and a password. It returns an Envelope holding either a success message or a 422 error keyed on
 * Email.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;
using System.Net;

namespace JalreTro.Application.Features.v1_0.Account.Commands.ForgotPassword
{
    public class ForgetPasswordCommand : IRequest<Envelope<ForgetPasswordResponse>>
    {
        public string Email { get; set; }

        /// <summary>
        /// Send reset password link
        /// </summary>
        public class ForgotPasswordCommandHandler : IRequestHandler<ForgetPasswordCommand, Envelope<ForgetPasswordResponse>>
        {
            private readonly ApplicationUserManager _userManager;

            public ForgotPasswordCommandHandler(ApplicationUserManager userManager)
            {
                _userManager = userManager;
            }

            public async Task<Envelope<ForgetPasswordResponse>> Handle(ForgetPasswordCommand request, CancellationToken cancellationToken)
            {
                var user = await _userManager.FindByEmailAsync(request.Email);

                // An unknown email gets the same message as an ineligible user below.
                if (user == null)
                    return Envelope<ForgetPasswordResponse>.Result.AddErrors(new Dictionary<string, string> { { "Email", "Invalid User." } }, HttpStatusCode.UnprocessableEntity, null, false);

                // Accounts without a local password are refused below, since they have no password
                // to reset.
                var userHasPassword = await _userManager.HasPasswordAsync(user);

                // An unconfirmed email or a missing password gets the same "Invalid User." error
                // as an unknown email, so the reply does not show which check failed.
                if (user == null || !user.EmailConfirmed || !userHasPassword)
                    return Envelope<ForgetPasswordResponse>.Result.AddErrors(new Dictionary<string, string> { { "Email", "Invalid User." } }, HttpStatusCode.UnprocessableEntity, null, false);

                // The link is sent before the response is built; the response carries no code and
                // keeps the confirm-link flag off.
                await _userManager.SendResetPasswordAsync(user);

                var response = new ForgetPasswordResponse
                {
                    DisplayConfirmPasswordLink = false,
                    SuccessMessage = Resource.General_PasswordResetLinkSent
                };

                return Envelope<ForgetPasswordResponse>.Result.Ok(response);
            }
        }
    }

    public class ForgetPasswordValidator : AbstractValidator<ForgetPasswordCommand>
    {
        public ForgetPasswordValidator()
        {
            RuleFor(v => v.Email)
                .NotEmpty().WithMessage(Resource.ValidationError_UsernameRequired)
                .EmailAddress().WithMessage(v => string.Format(Resource.ValidationError_UsernameInvalid, v.Email))
                .MaximumLength(100).WithMessage(Resource.ValidationError_UsernameNotExceed200Characters)
                .MinimumLength(6).WithMessage(Resource.ValidationError_UsernameAtLeast6Characters);
        }
    }

    public class ForgetPasswordResponse
    {
        public string? Code { get; set; }
        public string? SuccessMessage { get; set; }
        public bool DisplayConfirmPasswordLink { get; set; }
    }
}
