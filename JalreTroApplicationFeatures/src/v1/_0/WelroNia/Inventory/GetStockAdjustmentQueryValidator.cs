/*
 * Requires a non-empty ConnectionID on GetStockAdjustmentQuery, with a required-field message
 * built from the connection ID resource text.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class GetStockAdjustmentQueryValidator : AbstractValidator<GetStockAdjustmentQuery>
    {
        public GetStockAdjustmentQueryValidator()
        {
            RuleFor(v => v.ConnectionID)
            .NotEmpty()
            .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_ConnectionID, " ID")));
        }
    }
}
