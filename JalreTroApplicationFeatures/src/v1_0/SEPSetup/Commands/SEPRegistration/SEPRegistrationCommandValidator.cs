/*
 * Validates an SEP registration command with FluentValidation before it is handled. Each top-level
 * field has its own rule chain with messages from the shared Resource strings.
 * Cascade(CascadeMode.Stop) makes each chain report only its first failure. The nested userInfo
 * and sepUser objects are passed to UserSetupInfoValidator and SEPSetupUserValidator, so their
 * errors join the same result.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRegistration
{
    public class SEPRegistrationCommandValidator : AbstractValidator<SEPRegistrationCommand>
    {
        public SEPRegistrationCommandValidator()
        {
            // Order matters here. Because the chain stops at the first failure, the Must lambda
            // only sees non-empty values already limited to lowercase letters and digits, so
            // calling ToLower on them cannot hit null.
            RuleFor(v => v.SubdomainName)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_SubdomainNameRequired)
                .MaximumLength(450).WithMessage(Resource.ValidationError_SubdomainNameLength)
                .Matches("^[a-z0-9]+$")
                .WithMessage(Resource.ValidationError_SubdomainNameNoSpace)
                .Must(value => value.ToLower() != "smart" && value.ToLower() != "api" && 
                        value.ToLower() != "staging" && value.ToLower() != "api-staging" && value.ToLower() != "submit-staging")
                .WithMessage(Resource.ValidationError_SubdomainName);

            RuleFor(v => v.TIN)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_TaxIdentificationNumberIsRequired)
                .Matches("^[a-zA-Z0-9]+$").WithMessage(Resource.ValidationError_TaxIdAlphanumeric);

            RuleFor(v => v.BRN)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_BusinessRegistrationNumberIsRequired)
                .Matches("^[a-zA-Z0-9]+$").WithMessage(Resource.ValidationError_BusinessRegNoAlphanumeric);

            // AspNetCoreCompatible mode is a loose check that accepts any value with a single '@'
            // that is neither the first nor the last character. The invalid message has the
            // submitted address formatted into it.
            RuleFor(v => v.Email)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_CompanyEmailRequired)
                .EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible)
                .WithMessage(x => string.Format(Resource.ValidationError_CompanyEmailInvalid, x.Email));

            RuleFor(v => v.Contact)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_CompanyContactNumberRequired)
                .Matches("^\\d+$").WithMessage(Resource.ValidationError_ContactNumberDigits);

            RuleFor(v => v.Address)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_CompanyAddressRequired);

            RuleFor(v => v.SepApiVersion)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_SepApiVersionRequired);

            // Child validators run only when the nested object is non-null, so a missing userInfo
            // or sepUser adds no errors here.
            RuleFor(v => v.userInfo)
                .SetValidator(new UserSetupInfoValidator());

            RuleFor(v => v.sepUser)
                .SetValidator(new SEPSetupUserValidator());

        }
    }
}
