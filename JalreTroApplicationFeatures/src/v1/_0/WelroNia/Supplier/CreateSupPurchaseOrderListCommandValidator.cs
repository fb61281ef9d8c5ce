/*
 * Validates a command that carries a connection ID, a terminal ID and a list of purchase order
 * headers, each with its own list of detail rows. Top-level fields are checked first, then the
 * header list must be present and each header's TotalItem must match its detail row count. Every
 * header and every detail row is then checked field by field. Header messages are prefixed with
 * the header's DocumentMID and detail messages with the row's DocumentDID, so a failure points to
 * the record that caused it.
 */
using System;
using System.Linq;
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    public class CreateSupPurchaseOrderListCommandValidator : AbstractValidator<CreateSupPurchaseOrderListCommand>
    {
        public CreateSupPurchaseOrderListCommandValidator()
        {
            // Each top-level rule uses CascadeMode.Stop, so a property reports at most one failure
            // from its own chain.
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.TerminalID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_Terminal, " ID")));

            //check SupPurchaseOrderList is null or count == 0
            RuleFor(v => v.SupPurchaseOrderList)
                .Cascade(CascadeMode.Stop)
                .Must(v => v != null && v.Count > 0)
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_GReceiveN)))
                .Must(list => list.All(x => x.TotalItem == x.SupPurchaseOrderDList.Count))
                    .WithMessage(m =>
                    {
                        // Because the list rule uses CascadeMode.Stop, this message is built only
                        // when the list is non-null, non-empty and failed the All check. The All
                        // check itself never runs on a null or empty list. The first mismatching
                        // header is searched for again here, since the predicate does not pass it
                        // on.
                        var firstMismatch = m.SupPurchaseOrderList.FirstOrDefault(x => x.TotalItem !=
                                                                                      x.SupPurchaseOrderDList.Count);
                        // The "Unknown" and 0 fallbacks apply only if no mismatching header is
                        // found.
                        string documentMid = firstMismatch?.DocumentMID ?? "Unknown";
                        string totalItem = $"TotalItem({firstMismatch?.TotalItem ?? 0})";
                        string detailsCount = $"Details List Count({firstMismatch?.SupPurchaseOrderDList.Count ?? 0})";
                        // For a header "PO1" with TotalItem 3 and two detail rows, a is "[PO1] -
                        // TotalItem(3)" and b is "Details List Count(2)".
                        string a = $"[{documentMid}] - {totalItem}";
                        string b = $"{detailsCount}";
                        return string.Format(Resource.Item_ANotSameB, a, b);
                    });

            // Header rules and the nested detail rules set no cascade mode, so every rule runs and
            // each failure for every row is collected.
            RuleForEach(v => v.SupPurchaseOrderList).ChildRules(supPurchaseOrderM =>
            {
                // Validate each detail row within SupPurchaseOrderD list
                supPurchaseOrderM.RuleForEach(m => m.SupPurchaseOrderDList).ChildRules(supPurchaseOrderD =>
                {

                    // The row's DocumentDID is also the prefix of every other detail message, so
                    // an empty DocumentDID yields messages that start with "[]".
                    supPurchaseOrderD.RuleFor(m => m.DocumentDID)
                        .NotEmpty()
                        .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " DID")));

                    supPurchaseOrderD.RuleFor(m => m.StockID)
                        .NotEmpty()
                        .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.General_Stock} ID"));

                    supPurchaseOrderD.RuleFor(m => m.UnitID)
                        .NotEmpty()
                        .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentDID + "]UOM ID"));

                    supPurchaseOrderD.RuleFor(m => m.StockBarcode)
                        .NotEmpty()
                        .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentDID + "]" + Resource.WelroNia_StockBarcode));

                    // Quantity is turned into a string and parsed as a double, and the parsed
                    // value must be greater than zero. For example, 2.5 passes, while 0 or -1
                    // fails with the "more than 0" message.
                    supPurchaseOrderD.RuleFor(m => m.Quantity)
                        .Must(m2 => Double.TryParse(m2.ToString(), out double x) && x > 0)
                        .WithMessage(m => string.Format(Resource.Item_MoreThanA, "[" + m.DocumentDID + "]" + Resource.General_Quantity, "0"));

                    // The detail row property is CreateOn, while the header property is CreatedOn.
                    supPurchaseOrderD.RuleFor(m => m.CreateOn)
                        .NotEmpty()
                        .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.General_CreatedOn}"));
                });

                // Validate document header details
                supPurchaseOrderM.RuleFor(m => m.DocumentMID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " MID")));

                supPurchaseOrderM.RuleFor(m => m.DocumentDate)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_DocumentDate}"));

                // NotEmpty rejects the property type's default value as well as null.
                supPurchaseOrderM.RuleFor(m => m.TotalItem)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.WelroNia_TotalItem}"));

                // Like the other header messages, this one is prefixed with the header's
                // DocumentMID in brackets.
                supPurchaseOrderM.RuleFor(m => m.LocationID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_Location}"));

                supPurchaseOrderM.RuleFor(m => m.TotalItem)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.WelroNia_TotalItem}"));

                supPurchaseOrderM.RuleFor(m => m.CreatedOn)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_CreatedOn}"));

                supPurchaseOrderM.RuleFor(m => m.SupplierID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_Supplier} ID"));

                supPurchaseOrderM.RuleFor(m => m.TermID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.WelroNia_Terms} ID"));

                // Supplier, term and currency IDs are required on each header, independently of
                // its detail rows.
                supPurchaseOrderM.RuleFor(m => m.CurrencyID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.WelroNia_Currency} ID"));
            });
        }


    }
}
