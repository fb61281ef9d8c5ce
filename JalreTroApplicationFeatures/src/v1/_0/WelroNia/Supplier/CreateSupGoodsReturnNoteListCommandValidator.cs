/*
 * Validates a command carrying a batch of supplier goods-return notes, each a header with a list
 * of detail lines, before it is processed. It first checks the connection and terminal IDs. It
 * then requires a non-empty header list in which each header's TotalItem equals its number of
 * detail lines. After that it checks the fields of every header and every detail line. Messages
 * are built from localized resource templates, and the header's DocumentMID or the line's
 * DocumentDID is put in brackets so a failure points to a specific row.
 */
#nullable disable
using FluentValidation;
using System;
using System.Linq;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    public class CreateSupGoodsReturnNoteListCommandValidator : AbstractValidator<CreateSupGoodsReturnNoteListCommand>
    {
        public CreateSupGoodsReturnNoteListCommandValidator()
        {
            // The message is a lambda, so the resource string is read when the failure is reported
            // rather than when the validator is built, and it follows the culture current at that
            // moment.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                       string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));
            
            RuleFor(v => v.TerminalID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                                string.Format(AppResources.Resource.WelroNia_Terminal, " ID")));


            // With CascadeMode.Stop the count-match Must runs only after the non-empty check
            // passes, so list is never null inside it. A header with TotalItem 3 and two detail
            // lines fails. A header whose detail list is null counts as 0 lines.
            RuleFor(v => v.SupGoodsReturnNoteList).Cascade(CascadeMode.Stop).Must(v => v != null && v.Count > 0).WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                               string.Format(AppResources.Resource.WelroNia_SupPOReq)))
                               .Must(list => list.All(x => x.TotalItem == (x.SupGoodsReturnNoteDList?.Count ?? 0))).WithMessage(m =>
                               {
                                   // The list is scanned again to find the first header that fails
                                   // the count match. Only that header is named even when several
                                   // mismatch, for example "[DocumentMID] - TotalItem(3)" against
                                   // "Details List Count(2)".
                                   var firstX = m.SupGoodsReturnNoteList.FirstOrDefault(x => x.TotalItem != (x.SupGoodsReturnNoteDList?.Count ?? 0));
                                   string template = AppResources.Resource.Item_ANotSameB;
                                   string aValue = $"[{firstX?.DocumentMID ?? "Unknown"}] - " +
                                                   $"TotalItem({firstX?.TotalItem ?? 0})";
                                   string bValue = $"Details List Count({firstX?.SupGoodsReturnNoteDList?.Count ?? 0})";

                                   return string.Format(template, aValue, bValue);
                               });
            // These per-item child rules are a separate rule chain, so the stop cascade above does
            // not suppress them when the count check fails.
            RuleForEach(v => v.SupGoodsReturnNoteList).ChildRules(supGoodsReturnNoteM =>
            {
                // Detail rules run for each line of each header. Their messages, apart from the
                // DocumentDID rule, carry the line's DocumentDID in brackets.
                supGoodsReturnNoteM.RuleForEach(m => m.SupGoodsReturnNoteDList).ChildRules(supGoodsReturnNoteD =>
                {
                    supGoodsReturnNoteD.RuleFor(m => m.DocumentDID).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                                         string.Format(AppResources.Resource.General_Document, " DID")));

                    supGoodsReturnNoteD.RuleFor(m => m.StockID).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                               $"[{m.DocumentDID}]{AppResources.Resource.General_Stock} ID"));

                    supGoodsReturnNoteD.RuleFor(m => m.UnitID).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                                       $"[{m.DocumentDID}]UOM ID"));

                    supGoodsReturnNoteD.RuleFor(m => m.StockBarcode).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                                        $"[{m.DocumentDID}]{AppResources.Resource.WelroNia_StockBarcode}"));


                    // Quantity is turned into text and parsed as a double, so it passes only when
                    // parsing succeeds and the value is above zero. A value of 0 fails and 2.5
                    // passes.
                    supGoodsReturnNoteD.RuleFor(m => m.Quantity).Must(m2 => double.TryParse(m2.ToString(), out double value) && value > 0).WithMessage(m => string.Format(AppResources.Resource.Item_MoreThanA,
                                   $"[{m.DocumentDID}]{AppResources.Resource.General_Quantity}", "0"));

                    supGoodsReturnNoteD.RuleFor(m => m.CreateOn).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                               $"[{m.DocumentDID}]{AppResources.Resource.General_CreatedOn}"));
                });

                // Header rules follow. Each message after this one is prefixed with the header's
                // DocumentMID.
                supGoodsReturnNoteM.RuleFor(m => m.DocumentMID).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                                             string.Format(AppResources.Resource.General_Document, " MID")));
                supGoodsReturnNoteM.RuleFor(m => m.DocumentDate).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                    $"[{m.DocumentMID}]{AppResources.Resource.General_DocumentDate}"));


                // NotEmpty also rejects a type's default value, so for a numeric TotalItem a zero
                // is rejected here.
                supGoodsReturnNoteM.RuleFor(m => m.TotalItem).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                    $"[{m.DocumentMID}]{AppResources.Resource.WelroNia_TotalItem}"));

                supGoodsReturnNoteM.RuleFor(m => m.LocationID).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                    $"[{m.DocumentMID}]{AppResources.Resource.General_Location}"));

                supGoodsReturnNoteM.RuleFor(m => m.TotalItem).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                    $"[{m.DocumentMID}]{AppResources.Resource.WelroNia_TotalItem}"));

                supGoodsReturnNoteM.RuleFor(m => m.CreatedOn).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                    $"[{m.DocumentMID}]{AppResources.Resource.General_CreatedOn}"));

                supGoodsReturnNoteM.RuleFor(m => m.SupplierID).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                                            $"[{m.DocumentMID}]{AppResources.Resource.General_Supplier} ID"));

                supGoodsReturnNoteM.RuleFor(m => m.TermID).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                    $"[{m.DocumentMID}]{AppResources.Resource.WelroNia_Terms} ID"));

                supGoodsReturnNoteM.RuleFor(m => m.CurrencyID).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                    $"[{m.DocumentMID}]{AppResources.Resource.WelroNia_Currency} ID"));
            });
        }
    }
}
