/*
 * Rejects a token request whose Email is empty or not an email address (the message names the
 * given value) or whose Password is empty. CompatibleVersion has no rule, so its format is checked
 * only when the handler parses it.
 */
using FluentValidation;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.AppResources;
using Microsoft.Extensions.Configuration;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.GetAccessToken
{
    public class GetAccessTokenQueryValidator : AbstractValidator<GetAccessTokenQuery>
    {
        public GetAccessTokenQueryValidator()
        {
            RuleFor(v => v.Email)
                    .NotEmpty().WithMessage(Resource.ValidationError_UsernameRequired)
                        .EmailAddress().WithMessage(v => string.Format(Resource.ValidationError_UsernameInvalid, v.Email));
            RuleFor(v => v.Password)
                    .NotEmpty().WithMessage(Resource.ValidationError_PasswordIsRequred);
        }
    }
}
