/*
 * Validates an UpdateTenantCommand. The subdomain name must be non-empty, and the configuration
 * list must be non-null with at least one entry. Each configuration needs a description and a
 * connection string.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Tenants.Commands.UpdateTenant
{
    public class UpdateTenantCommandValidator : AbstractValidator<UpdateTenantCommand>
    {
        public UpdateTenantCommandValidator()
        {
            RuleFor(v => v.SubdomainName)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(Resource.ValidationError_CompanyNameRequired);
            // Null and empty lists fail with the same message.
            RuleFor(v => v.GalsaroConfigs)
                .Must(galsaroConfigs => galsaroConfigs != null && galsaroConfigs.Count > 0)
                .WithMessage(Resource.Company_ValidationError_GalsaroConfiguration);
            RuleForEach(v => v.GalsaroConfigs)
                .ChildRules(galsaroConfig =>
                {
                    // Messages embed the failing configuration's ID through string.Format, so a
                    // caller can tell which entry is at fault.
                    galsaroConfig.RuleFor(config => config.GalsaroDesc)
                            .NotEmpty()
                            .WithMessage(v => string.Format(Resource.Company_ValidationError_GalsaroConfigurationDesc, v.ID));
                    galsaroConfig.RuleFor(config => config.GalsaroConStr)
                            .NotEmpty()
                            .WithMessage(v => string.Format(Resource.Company_ValidationError_GalsaroConfigurationConnectionString, v.ID));
                });
        }
    }
}
