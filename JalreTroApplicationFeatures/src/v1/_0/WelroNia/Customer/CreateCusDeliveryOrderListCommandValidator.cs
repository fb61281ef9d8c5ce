/*
 * Validates a request that carries a list of customer delivery orders, each with its own detail
 * lines, before the request is processed. The top-level rules require a connection, a terminal and
 * a non-empty order list, and they check that each order's declared item total matches its number
 * of detail lines. Nested child rules then check each order header and each of its detail lines.
 * Every message is built from localized resource strings. Header messages are prefixed with the
 * order's DocumentMID and detail messages with the line's DocumentDID, so a failure points to the
 * record that caused it.
 */
using JalreTro.AppResources;
using System.Linq;
using FluentValidation;

namespace JalreTro.Application.Features.v1._0.WelroNia.Customer;

public class CreateCusDeliveryOrderListCommandValidator : AbstractValidator<CreateCusDeliveryOrderListCommand>
{
    public CreateCusDeliveryOrderListCommandValidator()
    {
        RuleFor(v => v.ConnectionID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

        RuleFor(v => v.TerminalID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_Terminal, " ID")));

        // Cascade Stop ends this chain at the first failing Must. A null or empty list reports
        // only "required", and list.All is never run against a null list.
        RuleFor(v => v.CusDeliveryOrderList)
            .Cascade(CascadeMode.Stop)
            .Must(v => v != null && v.Count > 0)
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_DeliveryOrder)))
            .Must(list => list.All(x => x.TotalItem == x.CusDeliveryOrderDList.Count))
            .WithMessage(m =>
            {
                // The message is built separately from the check, so it searches the list again
                // for the first mismatched order. Only that order is named, even when several
                // orders mismatch.
                var firstInvalidItem = m.CusDeliveryOrderList.FirstOrDefault(x => x.TotalItem != x.CusDeliveryOrderDList.Count);

                // These fallbacks ("Unknown" and 0) keep the message from failing if no mismatched
                // item or no value is found.
                var part1 = firstInvalidItem?.DocumentMID ?? "Unknown";
                var part2 = $"TotalItem({firstInvalidItem?.TotalItem ?? 0})";
                var part3 = $"Details List Count({firstInvalidItem?.CusDeliveryOrderDList.Count ?? 0})";

                return string.Format(Resource.Item_ANotSameB, $"[{part1}] - {part2}", part3);
            });

        // The nested rules run once per order, and the inner rules run once per detail line of
        // that order. Failures from every element are collected, not just the first.
        RuleForEach(v => v.CusDeliveryOrderList).ChildRules(CusDeliveryOrderM =>
        {
            CusDeliveryOrderM.RuleForEach(m => m.CusDeliveryOrderDList).ChildRules(CusDeliveryOrderD =>
            {
                CusDeliveryOrderD.RuleFor(m => m.DocumentDID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " DID")));

                CusDeliveryOrderD.RuleFor(m => m.StockID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.General_Stock} ID"));

                CusDeliveryOrderD.RuleFor(m => m.UnitID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentDID + "]UOM ID"));

                CusDeliveryOrderD.RuleFor(m => m.StockBarcode)
                   .NotEmpty()
                   .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentDID + "]" + Resource.WelroNia_StockBarcode));

                // The value is converted to text and parsed as a double. If parsing fails,
                // quantity stays 0 and the rule fails. For example, 2.5 passes, while 0, -1 or
                // unparseable text is reported as not more than 0.
                CusDeliveryOrderD.RuleFor(m => m.Quantity)
                    .Must(m2 =>
                    {
                        double.TryParse(m2.ToString(), out var quantity);

                        return quantity > 0;
                    })
                    .WithMessage(m => string.Format(Resource.Item_MoreThanA, "[" + m.DocumentDID + "]" + Resource.General_Quantity, "0"));

                CusDeliveryOrderD.RuleFor(m => m.CreateOn)
                    .NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentDID + "]" + Resource.General_CreatedOn));
            });

            CusDeliveryOrderM.RuleFor(m => m.DocumentMID)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " MID")));

            CusDeliveryOrderM.RuleFor(m => m.DocumentDate)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.General_DocumentDate));

            // NotEmpty also rejects a default numeric value. An order whose TotalItem is 0 fails
            // here, even though it passes the count-match check when it has no detail lines.
            CusDeliveryOrderM.RuleFor(m => m.TotalItem)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.WelroNia_TotalItem));

            CusDeliveryOrderM.RuleFor(m => m.LocationID)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.General_Location));

            CusDeliveryOrderM.RuleFor(m => m.TotalItem)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.WelroNia_TotalItem));

            CusDeliveryOrderM.RuleFor(m => m.CreatedOn)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + Resource.General_CreatedOn));

            // The customer, salesman, terms and currency rules use the same pattern. Each reports
            // the field name with " ID" appended, prefixed by the order's DocumentMID.
            CusDeliveryOrderM.RuleFor(m => m.CustomerID)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_Customer} ID"));

            CusDeliveryOrderM.RuleFor(m => m.SalesmanID)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_Salesman} ID"));

            CusDeliveryOrderM.RuleFor(m => m.TermID)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.WelroNia_Terms} ID"));

            CusDeliveryOrderM.RuleFor(m => m.CurrencyID)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.WelroNia_Currency} ID"));
        });
    }
}
