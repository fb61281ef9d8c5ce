/*
 * Requires a non-empty ConnectionID and StockTakeMID on a CompleteStockTakeCommand; each error
 * names its field by formatting a resource with " ID" or " MID" and inserting it into
 * Item_IsRequired.
 */
namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

using FluentValidation;
using JalreTro.AppResources;

public class CompleteStockTakeCommandValidator : AbstractValidator<CompleteStockTakeCommand>
{
    public CompleteStockTakeCommandValidator()
    {
        RuleFor(v => v.ConnectionID)
            .NotEmpty().WithMessage(m => string.Format(JalreTro.AppResources.Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

        RuleFor(v => v.StockTakeMID)
            .NotEmpty().WithMessage(m => string.Format(JalreTro.AppResources.Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockTake, " MID")));
    }
}
