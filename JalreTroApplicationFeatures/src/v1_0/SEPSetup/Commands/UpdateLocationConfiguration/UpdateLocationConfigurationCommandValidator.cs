/*
 * Checks an update-location-configuration command before it is handled, requiring the ERP tenant
 * ID, the SEP tenant ID and the companies location list, and reporting each failure with a
 * localized resource message.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.UpdateLocationConfiguration;

public class UpdateLocationConfigurationCommandValidator : AbstractValidator<UpdateLocationConfigurationCommand>
{
    public UpdateLocationConfigurationCommandValidator()
    {
        RuleFor(v => v.tenantID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(Resource.ValidationError_ERPTenantIDIsRequired);

        RuleFor(v => v.SEPTenantID)
          .Cascade(CascadeMode.Stop)
          .NotEmpty().WithMessage(Resource.ValidationError_SEPTenantIDIsRequired);

        // Cascade Stop ends each rule chain at its first failing check, so a property yields at
        // most one error.
        RuleFor(v => v.CompaniesLocationList)
          .Cascade(CascadeMode.Stop)
          .NotEmpty().NotNull().WithMessage(Resource.ValidationError_CompaniesLocationList);

    }
}
