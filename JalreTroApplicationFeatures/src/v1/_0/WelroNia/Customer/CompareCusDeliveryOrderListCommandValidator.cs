/*
 * Validation rules for CompareCusDeliveryOrderListCommand: ConnectionID, StartDate and EndDate
 * must each be non-empty, and each failure message fills the localized "is required" template with
 * a localized field label.
 */
using JalreTro.AppResources;
using FluentValidation;

namespace JalreTro.Application.Features.v1._0.WelroNia.Customer;

public class CompareCusDeliveryOrderListCommandValidator : AbstractValidator<CompareCusDeliveryOrderListCommand>
{
    public CompareCusDeliveryOrderListCommandValidator()
    {
        // The connection label is itself formatted with " ID" as its argument before it goes into
        // the required template.
        RuleFor(v => v.ConnectionID).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));
        RuleFor(v => v.StartDate).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.General_StartDate)));
        RuleFor(v => v.EndDate).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.General_EndDate)));
    }
}
