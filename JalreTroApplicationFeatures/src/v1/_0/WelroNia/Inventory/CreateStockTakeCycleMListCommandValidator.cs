/*
 * Validates a CreateStockTakeCycleMListCommand before it is handled. It first checks the
 * connection and terminal IDs, then checks that the cycle list is present and non-empty, and that
 * each master's TotalItem equals the number of its detail rows. After that it applies
 * required-field rules to every master and to every detail row inside it. Messages are built from
 * resource templates. Master-level messages are prefixed with the master's DocumentMID and
 * detail-level messages with the detail's DocumentDID, so the caller can see which record failed.
 */
using FluentValidation;
using JalreTro.AppResources;
using JalreTro.Application.Common.Models;
using MediatR;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class CreateStockTakeCycleMListCommandValidator : AbstractValidator<CreateStockTakeCycleMListCommand>
    {
        public CreateStockTakeCycleMListCommandValidator() : base()
        {
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                    .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.TerminalID)
                .Cascade(CascadeMode.Stop)
                    .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_Terminal, " ID")));

            // Cascade Stop skips the TotalItem comparison when the list is null or empty, so
            // list.All is never evaluated on a null list.
            RuleFor(v => v.StockTakeCycleList)
                .Cascade(CascadeMode.Stop)
                    .Must(v => v != null && v.Count > 0)
                        .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockTakeCycle)))
                    .Must(list => list.All(x => x.TotalItem == x.StockTakeCycleDList.Count))
                        .WithMessage(m => string.Format(Resource.Item_ANotSameB, $"[{ m.StockTakeCycleList.FirstOrDefault(x => x.TotalItem != x.StockTakeCycleDList.Count)?.DocumentMID ?? "Unknown"}] - " +
                            $"TotalItem({m.StockTakeCycleList.FirstOrDefault(x => x.TotalItem != x.StockTakeCycleDList.Count)?.TotalItem ?? 0})",
                            $"Details List Count({m.StockTakeCycleList.FirstOrDefault(x => x.TotalItem != x.StockTakeCycleDList.Count)?.StockTakeCycleDList.Count ?? 0})"));


            // This is a separate rule from the list check above, so its per-item errors are
            // collected alongside any list-level error.
            RuleForEach(v => v.StockTakeCycleList).ChildRules(stockTakeM =>
            {
                // Stock Take Cycle
                stockTakeM.RuleFor(m => m.DocumentMID)
                    .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " MID")));

                stockTakeM.RuleFor(m => m.DocumentDate)
                    .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_DocumentDate}"));

                stockTakeM.RuleFor(m => m.StockTakeCycleID)
                    .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockTakeCycle, " ID")));

                // NotEmpty rejects a default TotalItem such as 0. Combined with the count check, a
                // master with no detail rows cannot pass both rules.
                stockTakeM.RuleFor(m => m.TotalItem)
                    .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.WelroNia_TotalItem}"));

                stockTakeM.RuleFor(m => m.LocationID)
                    .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_Location} ID"));

                stockTakeM.RuleFor(m => m.CreatedOn)
                    .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentMID}]{Resource.General_CreatedOn}"));



                // Each detail row is validated inside its master, and its messages carry the
                // detail's DocumentDID rather than the master's.
                stockTakeM.RuleForEach(m => m.StockTakeCycleDList).ChildRules(stockTakeD =>
                {
                    // Stock Take Cycle Details
                    stockTakeD.RuleFor(m => m.DocumentDID)
                    .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " DID")));

                    stockTakeD.RuleFor(m => m.StockID)
                    .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.General_Stock} ID"));

                    stockTakeD.RuleFor(m => m.UnitID)
                    .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]UOM ID"));

                    stockTakeD.RuleFor(m => m.StockBarcode)
                    .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.WelroNia_StockBarcode}"));

                    stockTakeD.RuleFor(m => m.CreatedOn)
                   .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, $"[{m.DocumentDID}]{Resource.General_CreatedOn}"));
                }); 
            });
        }
    }
}
