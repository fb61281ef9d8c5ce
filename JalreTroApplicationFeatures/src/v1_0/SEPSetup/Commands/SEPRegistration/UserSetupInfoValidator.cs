/*
 * Checks the user info nested in a registration command. Username must be non-empty, and UserEmail
 * must be non-empty and then pass the loose AspNetCoreCompatible email check. With the stop
 * cascade, an empty email gets only the required message, not also the format message that embeds
 * the rejected address.
 */
using FluentValidation;
using JalreTro.Application.Common.Helpers;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRegistration
{
    public class UserSetupInfoValidator : AbstractValidator<UserSetupInfo>
    {
        public UserSetupInfoValidator()
        {
            RuleFor(v => v.Username)
               .Cascade(CascadeMode.Stop)
               .NotEmpty().WithMessage(Resource.ValidationError_UsernameRequired);

            RuleFor(v => v.UserEmail)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_EmailRequired)
                .EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible)
                .WithMessage(x => string.Format(Resource.ValidationError_EmailInvalid, x.UserEmail));
        }
    }
}
