/*
 * Requires ConnectionID and StockTakeCycleMID on a DeleteStockTakeCycleMCommand to be non-null and
 * not empty or whitespace, reporting each failure with an Item_IsRequired message.
 */
using FluentValidation;
using Microsoft.Extensions.Configuration;
using AppResources = JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class DeleteStockTakeCycleMCommandValidator : AbstractValidator<DeleteStockTakeCycleMCommand>
{
    public DeleteStockTakeCycleMCommandValidator()
    {
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));

        // The MID message formats the stock-take resource with " MID" instead of " ID".
        RuleFor(v => v.StockTakeCycleMID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_StockTake, " MID")));
    }
}
