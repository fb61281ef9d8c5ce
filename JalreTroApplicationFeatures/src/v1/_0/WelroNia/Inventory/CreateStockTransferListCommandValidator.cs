/*
 * Validates a request that creates several stock transfers at once. It requires a connection ID, a
 * terminal ID and a non-empty transfer list in which each header's TotalItem equals its number of
 * detail lines. It then checks the required fields on each header and each detail line. Messages
 * are built from resource format strings, and per-item messages carry the header's DocumentMID or
 * the line's DocumentDID in brackets so the failing record can be found.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;


public class CreateStockTransferListCommandValidator : AbstractValidator<CreateStockTransferListCommand>
{
    public CreateStockTransferListCommandValidator()
    {
        // Each top-level rule is independent, so a missing connection ID, a missing terminal ID
        // and a list error are all reported together.
        RuleFor(v => v.ConnectionID)
          .Cascade(CascadeMode.Stop)
          .NotEmpty()
          .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

        RuleFor(v => v.TerminalID)
         .Cascade(CascadeMode.Stop)
         .NotEmpty()
         .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_Terminal, " ID")));


        // CascadeMode.Stop matters here: when the list is null or empty, the later All(...) check
        // never runs and so never dereferences a null list.
        RuleFor(v => v.StockTransferList)
      .Cascade(CascadeMode.Stop)
      .Must(v => v != null && v.Count > 0)
      .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockTransfer)))
      .Must(list => list.All(x => x.TotalItem == x.StockTransferDList.Count))
      .WithMessage(m => string.Format(Resource.Item_ANotSameB,
                                      $"[{m.StockTransferList.FirstOrDefault(x => x.TotalItem != x.StockTransferDList.Count)?.DocumentMID ?? "Unknown"}] - " +
                                      $"TotalItem({m.StockTransferList.FirstOrDefault(x => x.TotalItem != x.StockTransferDList.Count)?.TotalItem ?? 0})",
                                      $"Details List Count({m.StockTransferList.FirstOrDefault(x => x.TotalItem != x.StockTransferDList.Count)?.StockTransferDList.Count ?? 0})"));

        // These nested rules run separately from the count check above, so field errors and count
        // mismatches can appear in the same result.
        RuleForEach(v => v.StockTransferList)
        .ChildRules(stockTransferM =>
        {
            // Child rules for StockTransferDList
            stockTransferM.RuleForEach(m => m.StockTransferDList)
              .ChildRules(stockTransferD =>
              {
                  // Child rules for DocumentDID
                  stockTransferD.RuleFor(m => m.DocumentDID)
                      .NotEmpty()
                      .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " DID")));

                  // Child rules for StockID
                  stockTransferD.RuleFor(m => m.StockID)
                      .NotEmpty()
                      .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.General_Stock} ID"));

                  // Child rules for UnitID
                  stockTransferD.RuleFor(m => m.UnitID)
                      .NotEmpty()
                      .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentDID + "]UOM ID"));

                  // Child rules for StockBarcode
                  stockTransferD.RuleFor(m => m.StockBarcode)
                      .NotEmpty()
                      .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentDID + "]" + Resource.WelroNia_StockBarcode));

                  // Child rules for Quantity
                  stockTransferD.RuleFor(m => m.Quantity)
                      .Must(m2 =>
                      {
                          // The value is turned into text and parsed back as a double. It passes
                          // only if parsing succeeds and the result is above zero, so 0 fails and
                          // 2.5 passes.
                          return double.TryParse(m2.ToString(), out double quantity) && quantity > 0;
                      })
                      .WithMessage(m => string.Format(Resource.Item_MoreThanA, "[" + m.DocumentDID + "]" + Resource.General_Quantity, "0"));

                  // Child rules for CreatedOn
                  stockTransferD.RuleFor(m => m.CreatedOn)
                      .NotEmpty()
                      .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]" + Resource.General_CreatedOn));
              });

            // Child rules for StockTransfer specific fields
            stockTransferM.RuleFor(m => m.DocumentMID)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " MID")));

            // Rule for DocumentDate
            stockTransferM.RuleFor(m => m.DocumentDate)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.General_DocumentDate));

            // Rule for LocationFromID
            stockTransferM.RuleFor(m => m.LocationFromID)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.General_Location_From));

            // Rule for LocationToID
            stockTransferM.RuleFor(m => m.LocationToID)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.General_Location_To));

            // This only requires TotalItem to be present. Its match with the detail count is
            // enforced by the list-level rule.
            stockTransferM.RuleFor(m => m.TotalItem)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.WelroNia_TotalItem));

            // Rule for CreatedOn
            stockTransferM.RuleFor(m => m.CreatedOn)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.General_CreatedOn));
        })
      ;
    }
}
