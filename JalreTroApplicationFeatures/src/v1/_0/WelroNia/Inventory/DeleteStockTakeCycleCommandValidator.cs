/*
 * Rejects a DeleteStockTakeCycleCommand whose connection or cycle ID is null, empty or whitespace,
 * each with an Item_IsRequired message built from a resource name plus " ID".
 */
using FluentValidation;
using AppResources = JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class DeleteStockTakeCycleCommandValidator : AbstractValidator<DeleteStockTakeCycleCommand>
{
    public DeleteStockTakeCycleCommandValidator()
    {
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));

        // Cascade Stop halts each rule chain at its first failure.
        RuleFor(v => v.StockTakeCycleID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_StockTakeCycle, " ID")));
    }
}
