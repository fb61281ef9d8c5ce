/*
 * Checks a CompareStockTransferListCommand before it is handled: ConnectionID, StartDate and
 * EndDate must each be non-empty, and each failure message is the localized required-item text
 * filled with that field's resource label.
 */
using FluentValidation;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class CompareStockTransferListCommandValidator : AbstractValidator<CompareStockTransferListCommand>
    {
        public CompareStockTransferListCommandValidator()
        {
            // The ConnectionID label is the configuration-ID resource text formatted with " ID" as
            // its argument.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));
            RuleFor(v => v.StartDate).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.General_StartDate)));
            RuleFor(v => v.EndDate).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.General_EndDate)));

        }
    }
}
