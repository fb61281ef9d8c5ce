/*
 * Validates a ReSyncStockAdjustmentCommand by requiring both ConnectionID and StockAdjustmentMID
 * to be non-empty. Each rule stops at its first failure and builds its message by formatting one
 * resource string into another.
 */
#nullable disable

using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class ReSyncStockAdjustmentCommandValidator : AbstractValidator<ReSyncStockAdjustmentCommand>
{
  public ReSyncStockAdjustmentCommandValidator()
  {
    RuleFor(v => v.ConnectionID)
      .Cascade(CascadeMode.Stop)
      .NotEmpty()
      .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

    RuleFor(v => v.StockAdjustmentMID)
      .Cascade(CascadeMode.Stop)
      .NotEmpty()
      .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockAdjustment, " MID")));
  }
}
