/*
 * Validates SyncStockTransferListCommand. Only ConnectionID is required; StockTransferMID may be
 * empty, and the handler then sends an empty selection to the procedure.
 */
using FluentValidation;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class SyncStockTransferListCommandValidator : AbstractValidator<SyncStockTransferListCommand>
    {
        public SyncStockTransferListCommandValidator()
        {
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));
        }
    }
}
