/*
 * Validates a stock-take list command with FluentValidation before it is handled. The connection
 * and terminal IDs must be present, and the master list must be non-empty. Each master's TotalItem
 * must equal the number of its detail rows. Every master and each of its detail rows is then
 * checked for required fields. Error texts are built from localized resource strings, with the
 * failing document's MID or DID in brackets so the row can be located.
 */
using System.Linq;
using FluentValidation;
using JalreTro.AppResources;
namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class CreateStockTakeListCommandValidator : AbstractValidator<CreateStockTakeListCommand>
{
    public CreateStockTakeListCommandValidator()
    {
        RuleFor(v => v.ConnectionID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")))
            ;

        RuleFor(v => v.TerminalID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_Terminal, " ID")));

        // Cascade Stop means the count check below runs only after the null-or-empty check passes,
        // so list.All never receives a null list.
        RuleFor(v => v.StockTakeList)
            .Cascade(CascadeMode.Stop)
            .Must((list) => list != null && list.Count > 0)
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockTake)))
            .Must((list) => list.All(x => x.TotalItem == x.StockTakeDList.Count))
            .WithMessage(m => string.Format(Resource.Item_ANotSameB
                , $"[{m.StockTakeList.FirstOrDefault(x => x.TotalItem != x.StockTakeDList.Count)?.DocumentMID ?? "Unknown"}] - " +
                $"TotalItem({m.StockTakeList.FirstOrDefault(x => x.TotalItem != x.StockTakeDList.Count)?.TotalItem ?? 0})"
                , $"Details List Count({m.StockTakeList.FirstOrDefault(x => x.TotalItem != x.StockTakeDList.Count)?.StockTakeDList.Count ?? 0})"))
            ;

        // Nested ChildRules apply the detail rules to every row of every master, alongside the
        // master's own field rules.
        RuleForEach(v => v.StockTakeList).ChildRules(stockTakeM =>
        {
            stockTakeM.RuleForEach(m => m.StockTakeDList).ChildRules(stockTakeD =>
            {
                // The detail messages after this one put the row's DocumentDID in brackets to
                // identify which row failed.
                stockTakeD.RuleFor(m => m.DocumentDID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " DID")));
                stockTakeD.RuleFor(m => m.StockID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.General_Stock} ID"));
                stockTakeD.RuleFor(m => m.UnitID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]UOM ID"));
                stockTakeD.RuleFor(m => m.StockBarcode)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.WelroNia_StockBarcode}"));
                stockTakeD.RuleFor(m => m.CreatedOn)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.General_CreatedOn}"));
            });

            stockTakeM.RuleFor(m => m.DocumentMID)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " MID")));
            stockTakeM.RuleFor(m => m.DocumentDate)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_DocumentDate}"));
            // NotEmpty rejects the type's default value, so a TotalItem of zero fails here even
            // though an empty detail list would satisfy the count check.
            stockTakeM.RuleFor(m => m.TotalItem)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.WelroNia_TotalItem}"));
            stockTakeM.RuleFor(m => m.LocationID)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_Location} ID"));
            stockTakeM.RuleFor(m => m.CreatedOn)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_CreatedOn}"));
        });
    }
}
