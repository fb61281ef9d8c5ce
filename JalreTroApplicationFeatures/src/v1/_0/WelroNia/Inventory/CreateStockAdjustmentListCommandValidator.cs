/*
 * Checks a command that creates a batch of stock adjustments before it is handled. The connection
 * and terminal IDs must be set, the list must hold at least one header, and each header's
 * TotalItem must equal its number of detail lines. Each header and each of its detail lines is
 * then checked for required fields and a positive quantity. Messages come from localized resource
 * strings, and the bracketed header DocumentMID or line DocumentDID in them shows which document
 * failed.
 */
using System.Linq;
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class CreateStockAdjustmentListCommandValidator : AbstractValidator<CreateStockAdjustmentListCommand>
    {
        public CreateStockAdjustmentListCommandValidator()
        {
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
            RuleFor(v => v.TerminalID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_Terminal, " ID")));
            // Cascade Stop halts at the first failing check, so the count comparison below runs
            // only on a non-empty list.
            RuleFor(v => v.StockAdjustmentList)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockAdjustment)))
                .Must(v => v.Count > 0)
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockAdjustment)))
                .Must(list => list.All(x => x.TotalItem == x.StockAdjustmentDList.Count))
                .WithMessage(m => {
                    // The message finds the first header whose count disagrees and reports it. For
                    // example, header MID A1 with TotalItem 3 but two detail lines gives "[A1] -
                    // TotalItem(3)" against "Details List Count(2)". "Unknown" and 0 are used when
                    // no such header is found.
                    return string.Format(
                        Resource.Item_ANotSameB,
                        $"[{m.StockAdjustmentList.FirstOrDefault(x => x.TotalItem != x.StockAdjustmentDList.Count)?.DocumentMID ?? "Unknown"}] - " +
                        $"TotalItem({m.StockAdjustmentList.FirstOrDefault(x => x.TotalItem != x.StockAdjustmentDList.Count)?.TotalItem ?? 0})",
                        $"Details List Count({m.StockAdjustmentList.FirstOrDefault(x => x.TotalItem != x.StockAdjustmentDList.Count)?.StockAdjustmentDList.Count ?? 0})");
                });

            // Each header is checked on its own: first its detail lines, then its own fields.
            // Failures from every header and line are collected instead of stopping at the first
            // one.
            RuleForEach(v => v.StockAdjustmentList).ChildRules(stockAdjustmentM =>
            {
                stockAdjustmentM.RuleForEach(m => m.StockAdjustmentDList).ChildRules(stockAdjustmentD =>
                {
                    stockAdjustmentD.RuleFor(m => m.DocumentDID)
                        .NotEmpty()
                        .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " DID")));

                    stockAdjustmentD.RuleFor(m => m.StockID)
                        .NotEmpty()
                        .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.General_Stock} ID"));

                    stockAdjustmentD.RuleFor(m => m.UnitID)
                        .NotEmpty()
                        .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]UOM ID"));

                    stockAdjustmentD.RuleFor(m => m.AcAdjustmentTypeID)
                        .NotEmpty()
                        .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.WelroNia_StockAdjustmentType}"));

                    // The quantity is turned into text and parsed as a double, so a value that
                    // does not parse fails, and so do 0 and negative values.
                    stockAdjustmentD.RuleFor(m => m.Quantity)
                        .Must(m => double.TryParse(m.ToString(), out var variable) && variable > 0)
                        .WithMessage(m => string.Format(Resource.Item_MoreThanA, $"[{m.DocumentDID}]{Resource.General_Quantity}", "0"));
                });
                stockAdjustmentM.RuleFor(m => m.DocumentMID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " MID")));

                stockAdjustmentM.RuleFor(m => m.DocumentDate)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_DocumentDate}"));

                // NotEmpty rejects a type's default value, so a TotalItem of 0 fails here as well
                // as a missing one.
                stockAdjustmentM.RuleFor(m => m.TotalItem)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.WelroNia_TotalItem}"));

                stockAdjustmentM.RuleFor(v => v.LocationID)
                    .Cascade(CascadeMode.Stop)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_Location} ID"));

                stockAdjustmentM.RuleFor(v => v.CreatedOn)
                    .Cascade(CascadeMode.Stop)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_CreatedOn}"));
            });
        }
    }
}
