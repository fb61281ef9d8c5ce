/*
 * Checks the SEP user credentials nested in a registration command and requires both Username and
 * Password. NotEmpty rejects null, empty and whitespace-only strings, each with its own resource
 * message.
 */
using FluentValidation;
using JalreTro.Application.Common.Helpers;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRegistration
{
    public class SEPSetupUserValidator : AbstractValidator<SEPSetupUser>
    {
        public SEPSetupUserValidator()
        {
            RuleFor(v => v.Username)
               .Cascade(CascadeMode.Stop)
               .NotEmpty().WithMessage(Resource.ValidationError_UsernameRequired);


            RuleFor(v => v.Password)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_PasswordRequired);
        }
    }
}
