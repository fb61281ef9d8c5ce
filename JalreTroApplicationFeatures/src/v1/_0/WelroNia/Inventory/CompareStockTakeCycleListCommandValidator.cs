/*
 * Declares FluentValidation rules for CompareStockTakeCycleListCommand that require a connection
 * ID, a start date and an end date, each reported through a resource-formatted "is required"
 * message.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class CompareStockTakeCycleListCommandValidator : AbstractValidator<CompareStockTakeCycleListCommand>
    {
        public CompareStockTakeCycleListCommandValidator()
        {
            // The connection label is built by formatting Company_GalsaroConfigurationID with "
            // ID" and then inserting the result into Item_IsRequired.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
               .NotEmpty().WithMessage((m) => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.StartDate).Cascade(CascadeMode.Stop)
               .NotEmpty().WithMessage((m) => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_StartDate)));

            RuleFor(v => v.EndDate).Cascade(CascadeMode.Stop)
               .NotEmpty().WithMessage((m) => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_EndDate)));
        }
    }
}
