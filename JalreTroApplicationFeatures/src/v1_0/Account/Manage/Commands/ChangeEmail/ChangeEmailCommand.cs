/*
 * Starts a change of the signed-in user's email. The handler resolves the user from the HTTP
 * context and rejects an address that is the current one or already held by any account. It then
 * hands the new address to the user manager's SendChangeEmailAsync; the user record is not changed
 * here. ChangeEmailCommandValidator checks only that Email is present and well formed.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Account.Manage.Commands.ChangeEmail
{
    /// <summary>
    /// Starts an email change for the signed-in user: a code is mailed to the new address, and
    /// ConfirmEmailChange with that code makes the change.
    /// </summary>
    public class ChangeEmailCommand : IRequest<Envelope<ChangeEmailResponse>>
    {
        /// <summary>
        /// The new address; its presence and format are enforced by the validator below, not by the
        /// handler.
        /// </summary>
        public string Email { get; set; }

        public class ChangeEmailCommandHandler : IRequestHandler<ChangeEmailCommand, Envelope<ChangeEmailResponse>>
        {
            private readonly ApplicationUserManager _userManager;
            private readonly IHttpContextAccessor _httpContextAccessor;

            public ChangeEmailCommandHandler(ApplicationUserManager userManager, IHttpContextAccessor httpContextAccessor)
            {
                _userManager = userManager;
                _httpContextAccessor = httpContextAccessor;
            }

            public async Task<Envelope<ChangeEmailResponse>> Handle(ChangeEmailCommand request, CancellationToken cancellationToken)
            {
                string userId = _httpContextAccessor.GetUserId();

                if (string.IsNullOrEmpty(userId))
                    return Envelope<ChangeEmailResponse>.Result.BadRequest(Resource.ValidationError_InvalidUseIId);

                var user = await _userManager.FindByIdAsync(userId);

                if (user == null)
                    return Envelope<ChangeEmailResponse>.Result.NotFound(Resource.ValidationError_UnableToLoadUser);

                // The comparison ignores case, so an address that differs from the current one
                // only in letter case counts as unchanged.
                if (string.Equals(user.Email, request.Email, StringComparison.OrdinalIgnoreCase))
                    return Envelope<ChangeEmailResponse>.Result.BadRequest(Resource.General_EmailIsUnchanged);

                // Any account found under the new address blocks the change.
                if (await _userManager.FindByEmailAsync(request.Email) != null)
                    return Envelope<ChangeEmailResponse>.Result.BadRequest(Resource.General_EmailisAlreadyTaken);

                await _userManager.SendChangeEmailAsync(user, request.Email);

                // The flags are fixed: confirmation is always required, no link or URL is
                // returned, and AuthResponse is left null.
                var response = new ChangeEmailResponse
                {
                    RequireConfirmedAccount = true,
                    DisplayConfirmAccountLink = false,
                    EmailConfirmationUrl = null,
                    SuccessMessage = Resource.General_ConfirmLinkToChangeEmail
                };

                return Envelope<ChangeEmailResponse>.Result.Ok(response);
            }
        }
    }

    public class ChangeEmailCommandValidator : AbstractValidator<ChangeEmailCommand>
    {
        public ChangeEmailCommandValidator()
        {
            // Cascade Stop reports only the first failure, so an empty Email gets the required
            // message and not the format message as well.
            RuleFor(v => v.Email)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_EmailRequired)
                .EmailAddress().WithMessage(v => string.Format(Resource.ValidationError_EmailInvalid, v.Email));
        }
    }
}
