/*
 * Rejects a CloseStockTakeCycleCommand unless ConnectionID, TerminalID and StockTakeCycleID are
 * each non-empty, and reports every missing field separately with a localized "required" message.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class CloseStockTakeCycleCommandValidator : AbstractValidator<CloseStockTakeCycleCommand>
{
    public CloseStockTakeCycleCommandValidator()
    {
        // Each message puts a localized field label inside the Item_IsRequired format, and the
        // label is formatted with " ID", so that suffix appears only if the label resource holds a
        // {0} placeholder.
        RuleFor(v => v.ConnectionID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

        RuleFor(v => v.TerminalID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_Terminal, " ID")));

        RuleFor(v => v.StockTakeCycleID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockTakeCycleClosed, " ID")));
    }
}
