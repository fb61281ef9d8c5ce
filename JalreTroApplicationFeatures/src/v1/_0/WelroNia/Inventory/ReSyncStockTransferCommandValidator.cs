/*
 * Rejects a ReSyncStockTransferCommand unless both ConnectionID and StockTransferMID are
 * non-empty. Each failure message fills the Item_IsRequired resource with a field label built from
 * another resource plus " ID" or " MID".
 */
using FluentValidation;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class ReSyncStockTransferCommandValidator : AbstractValidator<ReSyncStockTransferCommand>
    {
        public ReSyncStockTransferCommandValidator()
        {
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));
            RuleFor(v => v.StockTransferMID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_StockTransfer, " MID")));
        }
    }
}
