/*
 * Overwrites the signed-in user's Name, Surname, JobTitle and PhoneNumber with the request values
 * and saves them through the user manager's UpdateAsync. Only Name is validated.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System.Net;

namespace JalreTro.Application.Features.v1_0.Account.Manage.Commands.UpdateUserProfile
{
    /// <summary>
    /// Saves the signed-in user's own name, job title and mobile number.
    /// </summary>
    public class UpdateUserProfileCommand : IRequest<Envelope<string>>
    {
        /// <summary>
        /// Required by the validator, which checks nothing else about it.
        /// </summary>
        public string Name { get; set; }
        public string? Surname { get; set; }
        public string? JobTitle { get; set; }
        public string? PhoneNumber { get; set; }

        public class UpdateUserProfileCommandHandler : IRequestHandler<UpdateUserProfileCommand, Envelope<string>>
        {
            private readonly ApplicationUserManager _userManager;
            private readonly IHttpContextAccessor _httpContextAccessor;

            public UpdateUserProfileCommandHandler(ApplicationUserManager userManager, IHttpContextAccessor httpContextAccessor)
            {
                _userManager = userManager;
                _httpContextAccessor = httpContextAccessor;
            }

            public async Task<Envelope<string>> Handle(UpdateUserProfileCommand request, CancellationToken cancellationToken)
            {
                string userId = _httpContextAccessor.GetUserId();

                // An empty user ID gives 400; an ID with no matching account gives 404.
                if (string.IsNullOrEmpty(userId))
                    return Envelope<string>.Result.BadRequest(Resource.ValidationError_InvalidUseIId);

                var user = await _userManager.FindByIdAsync(userId);

                if (user == null)
                    return Envelope<string>.Result.NotFound(Resource.ValidationError_UnableToLoadUser);

                // All four fields are copied even when null, so leaving Surname, JobTitle or
                // PhoneNumber out of the request clears the stored value.
                user.Name = request.Name;
                user.Surname = request.Surname;
                user.JobTitle = request.JobTitle;
                user.PhoneNumber = request.PhoneNumber;

                var identityResult = await _userManager.UpdateAsync(user);

                // Update failures return 500 with the mapped identity errors; success returns a
                // fixed message.
                return !identityResult.Succeeded ? Envelope<string>.Result.AddErrors(identityResult.Errors.ToApplicationResult(), HttpStatusCode.InternalServerError)
                    : Envelope<string>.Result.Ok(Resource.General_UserHasBeenUpdatedSuccessfully);
            }
        }
    }

    public class UpdateUserProfileCommandValidator : AbstractValidator<UpdateUserProfileCommand>
    {
        public UpdateUserProfileCommandValidator()
        {
            // Only Name has a rule; the other three fields accept any value, including null.
            RuleFor(v => v.Name)
                .NotEmpty().WithMessage(Resource.ValidationError_NameIsRequired);
        }
    }
}
