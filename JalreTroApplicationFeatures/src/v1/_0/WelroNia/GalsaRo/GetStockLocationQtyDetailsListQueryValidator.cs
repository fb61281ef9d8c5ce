/*
 * FluentValidation rules requiring ConnectionID, AcStockUOMID and AcStockID to be non-empty, each
 * reported through the Resource.Item_IsRequired format. With Cascade Stop, a property's rule chain
 * ends at its first failure.
 */
using FluentValidation;
using JalreTro.AppResources;
using Resource = JalreTro.AppResources.Resource;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetStockLocationQtyDetailsListQueryValidator : AbstractValidator<GetStockLocationQtyDetailsListQuery>
    {
        public GetStockLocationQtyDetailsListQueryValidator()
        {
            // Resource.WelroNia_ConnectionID is used as a format string, with " ID" filled in.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
            RuleFor(v => v.AcStockUOMID).Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format("UOM ID")));
            RuleFor(v => v.AcStockID).Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format("Stock ID")));
        }
    }
}
