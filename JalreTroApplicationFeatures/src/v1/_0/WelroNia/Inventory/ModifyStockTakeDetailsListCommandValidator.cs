/*
 * Builds FluentValidation rules in the constructor for the command that changes stock-take detail
 * lines, with each failure message built from resource strings.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// Requires a connection ID, a document MID and a non-empty StockTakeDList. Stop ends each rule
    /// at its first failure.
    /// </summary>
    public class ModifyStockTakeDetailsListCommandValidator : AbstractValidator<ModifyStockTakeDetailsListCommand>
    {
        public ModifyStockTakeDetailsListCommandValidator()
        {
            // The inner string.Format result becomes the argument to Item_IsRequired, and the
            // lambda builds the message only when the rule fails.
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
            RuleFor(v => v.DocumentMID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " MID")));
            // This one Must check rejects both a null list and an empty list.
            RuleFor(v => v.StockTakeDList)
                .Cascade(CascadeMode.Stop)
                .Must(v => v != null && v.Count > 0).WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format("Details List")));
        }
    }
}
