/*
 * Sets request rules for the web token query: Email must be present and a valid address, and
 * Password must be present. CascadeMode.Stop skips the format check on an empty email, so only one
 * message appears.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.GetAccessWebToken;

public class GetAccessWebTokenQueryValidator : AbstractValidator<GetAccessWebTokenQuery>
{
    public GetAccessWebTokenQueryValidator()
    {
        RuleFor(v => v.Email).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(Resource.ValidationError_UsernameRequired).EmailAddress().WithMessage(v => string.Format(Resource.ValidationError_UsernameInvalid, v.Email));
        RuleFor(v => v.Password).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(Resource.ValidationError_PasswordIsRequred);
    }
}
