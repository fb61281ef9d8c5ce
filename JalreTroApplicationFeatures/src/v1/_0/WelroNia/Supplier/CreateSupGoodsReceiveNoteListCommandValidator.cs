/*
 * Checks a request to book a batch of supplier goods-receipt documents. The request must carry a
 * connection and a terminal and a non-empty document list, and each document's TotalItem must
 * equal its number of detail lines. Each document then has its header fields checked, and each of
 * its detail lines is checked too. Messages are built from localized resource strings and are
 * prefixed with the record's MID or DID.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

/// <summary>
/// Validates a batch of supplier goods-receipt documents and their detail lines before booking,
/// returning localized messages.
/// </summary>
public class CreateSupGoodsReceiveNoteListCommandValidator : AbstractValidator<CreateSupGoodsReceiveNoteListCommand>
{
    /// <summary>
    /// Rules are only registered here. FluentValidation runs them in this order when the command is
    /// validated, so the messages come out in the same order, with the request-level fields first.
    /// </summary>
    public CreateSupGoodsReceiveNoteListCommandValidator()
    {
        // The message nests two formats: the configuration label is filled with " ID", and the
        // result is put into the required-item template.
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
        RuleFor(v => v.TerminalID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_Terminal, " ID")));

        // Cascade.Stop makes an empty list fail with only the "required" message, so the
        // item-count comparison runs only on a non-empty list.
        RuleFor(v => v.SupGoodsReceiveNoteList).Cascade(CascadeMode.Stop).Must(v => v != null && v.Count > 0).WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_GReceiveN)))
            .Must(list => list.All(x => x.TotalItem == (x.SupGoodsReceiveNoteDList?.Count ?? 0)))
            .WithMessage(m => string.Format(Resource.Item_ANotSameB,
            $"[{m.SupGoodsReceiveNoteList.FirstOrDefault(x => x.TotalItem != (x.SupGoodsReceiveNoteDList?.Count ?? 0))?.DocumentMID ?? "Unknown"}] - " +
             $"TotalItem({m.SupGoodsReceiveNoteList.FirstOrDefault(x => x.TotalItem != (x.SupGoodsReceiveNoteDList?.Count ?? 0))?.TotalItem ?? 0})",
            $"Details List Count({m.SupGoodsReceiveNoteList.FirstOrDefault(x => x.TotalItem != (x.SupGoodsReceiveNoteDList?.Count ?? 0))?.SupGoodsReceiveNoteDList?.Count ?? 0})"));

        // Each document and detail line is checked separately, and messages are prefixed with its
        // MID or DID so a failure can be traced to its record.
        RuleForEach(v => v.SupGoodsReceiveNoteList).ChildRules(supGoodsReceiveNoteM =>
        {
            // The detail rules are declared before the header rules, so within one document the
            // failures of its lines are listed ahead of its own header failures.
            supGoodsReceiveNoteM.RuleForEach(m => m.SupGoodsReceiveNoteDList).ChildRules(supGoodsReceiveNoteD =>
            {
                supGoodsReceiveNoteD.RuleFor(m => m.DocumentDID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " DID")));

                // The DID goes in brackets before the label, so a line with DocumentDID D7 and no
                // stock gives a label that starts with "[D7]".
                supGoodsReceiveNoteD.RuleFor(m => m.StockID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.General_Stock} ID"));

                supGoodsReceiveNoteD.RuleFor(m => m.UnitID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]UOM ID"));

                supGoodsReceiveNoteD.RuleFor(m => m.StockBarcode).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.WelroNia_StockBarcode}"));

                // Quantity is turned into text and parsed as a double. Anything that doesn't parse
                // fails, as do 0 and negatives: 2.5 passes, 0 and -1 fail.
                supGoodsReceiveNoteD.RuleFor(m => m.Quantity).Must(m2 =>
                {
                    // ToString and TryParse both use the current culture here, so a value written
                    // with a comma decimal separator parses back the same way.
                    string input = m2.ToString();
                    if (double.TryParse(input, out double val))
                        return val > 0;

                    return false;
                }).WithMessage(m => string.Format(Resource.Item_MoreThanA, $"[{m.DocumentDID}]{Resource.General_Quantity}", "0"));

                // NotEmpty also fails a value left at its type's default, so an unset date here
                // counts as missing.
                supGoodsReceiveNoteD.RuleFor(m => m.CreateOn).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.General_CreatedOn}"));

            });

            // This message has no bracket prefix, because the MID itself is the value that is
            // missing.
            supGoodsReceiveNoteM.RuleFor(m => m.DocumentMID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " MID")));

            supGoodsReceiveNoteM.RuleFor(m => m.DocumentDate).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_DocumentDate}"));

            // NotEmpty treats a TotalItem of zero as missing.
            supGoodsReceiveNoteM.RuleFor(m => m.TotalItem).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.WelroNia_TotalItem}"));

            supGoodsReceiveNoteM.RuleFor(m => m.LocationID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_Location}"));

            supGoodsReceiveNoteM.RuleFor(m => m.TotalItem).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.WelroNia_TotalItem}"));

            supGoodsReceiveNoteM.RuleFor(m => m.CreatedOn).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_CreatedOn}"));

            // The supplier, term and currency IDs follow the same pattern: each is required, and a
            // failure is reported under the document's MID.
            supGoodsReceiveNoteM.RuleFor(m => m.SupplierID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_Supplier} ID"));

            supGoodsReceiveNoteM.RuleFor(m => m.TermID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.WelroNia_Terms} ID"));

            supGoodsReceiveNoteM.RuleFor(m => m.CurrencyID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.WelroNia_Currency} ID"));
            
        });
    }
}
