/*
 * Validates a command that carries a connection ID, a terminal ID and a list of stock transit
 * headers, each with a list of detail lines. Top-level rules check the IDs and that the list
 * exists and is not empty. A list-level check then requires each header's TotalItem to equal the
 * number of its detail lines. Per-header and per-detail child rules check required fields. Each
 * failure message is built from the localized resource strings.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class CreateStockTransitListCommandValidator : AbstractValidator<CreateStockTransitListCommand>
    {
        public CreateStockTransitListCommandValidator()
        {
            // With CascadeMode.Stop, only the first failing check in this chain is reported.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.TerminalID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_Terminal, " ID")));

            // Cascade Stop matters here: when the list is null or empty, the first Must fails and
            // the count check below is skipped, so list.All never runs on a null list.
            RuleFor(v => v.StockTransitList).Cascade(CascadeMode.Stop)
            .Must(v => v != null && v.Count > 0).WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockTransit)))
            .Must(list =>
                // 確保所有 TotalItem 都等於對應的 DetailList 長度
                list.All(x => x.TotalItem == (x.StockTransitDList?.Count ?? 0))
            ).WithMessage(m => {
                // Reports only the first mismatched header. For example, a header with TotalItem 3
                // and two detail lines gives "[its DocumentMID] - TotalItem(3)" against "Details
                // List Count(2)". A header with a null DocumentMID shows as "Unknown".
                string mismatch = Resource.Item_ANotSameB;
                string aValue = $"[{m.StockTransitList.FirstOrDefault(x => x.TotalItem != (x.StockTransitDList?.Count ?? 0))?.DocumentMID ?? "Unknown"}] - " +
                                $"TotalItem({m.StockTransitList.FirstOrDefault(x => x.TotalItem != (x.StockTransitDList?.Count ?? 0))?.TotalItem ?? 0})";
                string bValue = $"Details List Count({m.StockTransitList.FirstOrDefault(x => x.TotalItem != (x.StockTransitDList?.Count ?? 0))?.StockTransitDList?.Count ?? 0})";

                return string.Format(mismatch, aValue, bValue);
            });


            // This is a separate rule, so the cascade above does not stop it. Header and detail
            // field errors are reported alongside a count mismatch.
            RuleForEach(v => v.StockTransitList).ChildRules(stockTransitM =>
            {
                // 設置 StockTransitD 的驗證規則
                stockTransitM.RuleForEach(m => m.StockTransitDList).ChildRules(stockTransitD =>
                {
                    // Every later detail message is prefixed with "[DocumentDID]", so that each
                    // error can be traced to its line.
                    stockTransitD.RuleFor(m => m.DocumentDID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " DID")));

                    stockTransitD.RuleFor(m => m.StockID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.General_Stock} ID"));

                    stockTransitD.RuleFor(m => m.UnitID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentDID + "]UOM ID"));

                    stockTransitD.RuleFor(m => m.StockBarcode).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentDID + "]" + Resource.WelroNia_StockBarcode));

                    // The quantity is turned into text and parsed as a double, so it passes only
                    // when it parses and is above zero. For example, 2.5 passes, while 0 or -1
                    // fails.
                    stockTransitD.RuleFor(m => m.Quantity).Must(m2 => double.TryParse(m2.ToString(), out double result) && result > 0).WithMessage(m => string.Format(Resource.Item_MoreThanA, "[" + m.DocumentDID + "]" + Resource.General_Quantity, "0"));

                    stockTransitD.RuleFor(m => m.CreatedOn).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentDID + "]" + Resource.General_CreatedOn));
                });

                // 設置當前 StockTransit 的驗證規則
                stockTransitM.RuleFor(m => m.DocumentMID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " MID")));

                // Header messages are prefixed with "[DocumentMID]" to identify which document
                // failed.
                stockTransitM.RuleFor(m => m.DocumentDate).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.General_DocumentDate));

                // NotEmpty rejects the type's default value. A TotalItem of zero therefore fails
                // here, even when it matches an empty detail list.
                stockTransitM.RuleFor(m => m.TotalItem).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.WelroNia_TotalItem));

                stockTransitM.RuleFor(m => m.LocationFromID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.General_Location_From));

                stockTransitM.RuleFor(m => m.LocationToID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.General_Location_To));

                stockTransitM.RuleFor(m => m.LocationTransitID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.General_Location_Transit));

                stockTransitM.RuleFor(m => m.TotalItem).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.WelroNia_TotalItem));

                stockTransitM.RuleFor(m => m.CreatedOn).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.General_CreatedOn));
            });
        }
    }
}
