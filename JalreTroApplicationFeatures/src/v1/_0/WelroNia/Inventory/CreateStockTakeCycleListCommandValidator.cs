/*
 * Declares FluentValidation rules for CreateStockTakeCycleListCommand: the connection and terminal
 * IDs are required, and each list entry must carry a document ID, document date, location ID and
 * creation time.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class CreateStockTakeCycleListCommandValidator : AbstractValidator<CreateStockTakeCycleListCommand>
    {
        public CreateStockTakeCycleListCommandValidator()
        {
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
               .NotEmpty().WithMessage((m) => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.TerminalID).Cascade(CascadeMode.Stop)
               .NotEmpty().WithMessage((m) => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_Terminal, " ID")));

            // Child messages put the entry's DocumentMID in brackets so each error names its
            // entry. The two DateTime fields fail NotEmpty when left at DateTime's default value,
            // for example when they are omitted from the request.
            RuleForEach(v => v.StockTakeCycleList).ChildRules(stockTakeM =>
            {
                // Matches the handler's own empty-ID check on the same field.
                stockTakeM.RuleFor(m => m.DocumentMID)
               .NotEmpty().WithMessage((m) => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " MID")));

                stockTakeM.RuleFor(m => m.DocumentDate)
               .NotEmpty().WithMessage((m) => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.General_DocumentDate));

                stockTakeM.RuleFor(m => m.LocationID)
               .NotEmpty().WithMessage((m) => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_Location} ID"));

                stockTakeM.RuleFor(m => m.CreatedOn)
               .NotEmpty().WithMessage((m) => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.General_CreatedOn));
            });
        }
    }
}
