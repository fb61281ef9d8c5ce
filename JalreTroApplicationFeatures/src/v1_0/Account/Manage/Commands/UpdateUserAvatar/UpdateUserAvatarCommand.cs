/*
 * Stores a new avatar URI on the signed-in user. The handler loads the user from the HTTP context,
 * overwrites AvatarUri and saves the change through the user manager's UpdateAsync.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System.Net;

namespace JalreTro.Application.Features.v1_0.Account.Manage.Commands.UpdateUserAvatar
{
    /// <summary>
    /// Sets the signed-in user's avatar to an image already uploaded through FileUpload, whose
    /// FileUri is sent here.
    /// </summary>
    public class UpdateUserAvatarCommand : IRequest<Envelope<string>>
    {
        /// <summary>
        /// Saved exactly as given; the validator requires only that it is non-empty and does not
        /// check its form.
        /// </summary>
        public string AvatarUri { get; set; }

        public class UpdateUserAvatarCommandHandler : IRequestHandler<UpdateUserAvatarCommand, Envelope<string>>
        {
            private readonly ApplicationUserManager _userManager;
            private readonly IHttpContextAccessor _httpContextAccessor;

            public UpdateUserAvatarCommandHandler(ApplicationUserManager userManager, IHttpContextAccessor httpContextAccessor)
            {
                _userManager = userManager;
                _httpContextAccessor = httpContextAccessor;
            }

            public async Task<Envelope<string>> Handle(UpdateUserAvatarCommand request, CancellationToken cancellationToken)
            {
                string userId = _httpContextAccessor.GetUserId();

                // An empty user ID gives 400, and an ID with no matching user gives 404 below.
                if (string.IsNullOrEmpty(userId))
                    return Envelope<string>.Result.BadRequest(Resource.ValidationError_InvalidUseIId);

                var user = await _userManager.FindByIdAsync(userId);

                if (user == null)
                    return Envelope<string>.Result.NotFound(Resource.ValidationError_UnableToLoadUser);

                // This sets the value on the loaded user object only; it is persisted by the
                // UpdateAsync call that follows.
                user.AvatarUri = request.AvatarUri;

                var identityResult = await _userManager.UpdateAsync(user);

                // A failed update is returned as 500 with the mapped identity errors, unlike the
                // 400 used for input problems. Success returns a fixed message, not the new URI.
                return !identityResult.Succeeded ? Envelope<string>.Result.AddErrors(identityResult.Errors.ToApplicationResult(), HttpStatusCode.InternalServerError)
                    : Envelope<string>.Result.Ok(Resource.General_UserHasBeenUpdatedSuccessfully);
            }
        }
    }

    public class UpdateUserAvatarCommandValidator : AbstractValidator<UpdateUserAvatarCommand>
    {
        public UpdateUserAvatarCommandValidator()
        {
            RuleFor(v => v.AvatarUri)
                .NotEmpty().WithMessage(string.Format(Resource.Item_IsRequired, Resource.General_ProfilePicture));
        }
    }
}
