/*
 * Validates the list-sync command by requiring only ConnectionID to be non-empty.
 * StockAdjustmentMID may be null or empty, and the handler then sends it as an empty string.
 */
#nullable disable

using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class SyncStockAdjustmentListCommandValidator : AbstractValidator<SyncStockAdjustmentListCommand>
{
  public SyncStockAdjustmentListCommandValidator()
  {
    RuleFor(v => v.ConnectionID)
      .Cascade(CascadeMode.Stop)
      .NotEmpty()
      .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
  }
}
