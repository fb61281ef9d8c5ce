/*
 * Rejects a configuration query whose tenant ID is Guid.Empty, returning the resource message for
 * a missing tenant ID.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetGalsaroConfigs
{
    public class GetGalsaroConfigsQueryValidator : AbstractValidator<GetGalsaroConfigsQuery>
    {
        public GetGalsaroConfigsQueryValidator()
        {
            RuleFor(v => v.tenantID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(Resource.ValidationError_ERPTenantIDIsRequired);
        }
    }
}
