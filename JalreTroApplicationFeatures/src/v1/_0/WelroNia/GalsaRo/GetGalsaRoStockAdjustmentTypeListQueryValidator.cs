/*
 * Rejects a stock adjustment type query whose ConnectionID is null, empty or whitespace; the
 * message nests the connection label with " ID" inside the required-field text.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetGalsaRoStockAdjustmentTypeListQueryValidator : AbstractValidator<GetGalsaRoStockAdjustmentTypeListQuery>
    {
        public GetGalsaRoStockAdjustmentTypeListQueryValidator()
        {
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
        }
    }
}
