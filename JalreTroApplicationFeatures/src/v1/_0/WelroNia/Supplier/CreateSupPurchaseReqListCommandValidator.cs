/*
 * Validates a command that carries a connection ID, a terminal ID and a list of supplier purchase
 * request headers, each with its own list of detail lines. Top-level rules check the two IDs and
 * require a non-empty header list. They also require each header's TotalItem to equal its
 * detail-line count. Child rules then check each header and each detail line. Their messages carry
 * the header's DocumentMID or the line's DocumentDID in brackets, so one failure among many lines
 * can be traced to its document.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using MediatR;
using AppResources = JalreTro.AppResources;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using FluentValidation;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    public class CreateSupPurchaseReqListCommandValidator : AbstractValidator<CreateSupPurchaseReqListCommand>
    {
        public CreateSupPurchaseReqListCommandValidator()
        {


            // NotEmpty fails on null, on an empty string and on a type's default value. The
            // message nests two formats: the resource label gets " ID" appended, then the result
            // fills the Item_IsRequired template.
            RuleFor(v => v.ConnectionID)
               .Cascade(CascadeMode.Stop)
               .NotEmpty()
               .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                   string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));
            
            RuleFor(v => v.TerminalID)
               .Cascade(CascadeMode.Stop)
               .NotEmpty()
               .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                   string.Format(AppResources.Resource.WelroNia_Terminal , " ID")));

            // CascadeMode.Stop matters here: when the list is null or empty, the first Must fails
            // and the count check below is skipped. Without it, list.All would run on a null list.
            RuleFor(v => v.SupPurchaseReqList)
                   .Cascade(CascadeMode.Stop)
                   .Must(v => v != null && v.Count > 0)
                   .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                       string.Format(AppResources.Resource.WelroNia_SupPOReq )))
                   .Must(list => list.All(x => x.TotalItem == x.SupPurchaseReqDList.Count))
                   .WithMessage(m => {
                       string commonMsg = AppResources.Resource.Item_ANotSameB;
                       // The message reports only the first header whose TotalItem differs from
                       // its detail count. For example, a header with TotalItem 3 and 2 detail
                       // lines yields "[its MID] - TotalItem(3)" and "Details List Count(2)".
                       // "Unknown" and 0 are the fallbacks when no header is found.
                       string itemAMsg = $"[{m.SupPurchaseReqList.FirstOrDefault(x => x.TotalItem != x.SupPurchaseReqDList.Count)?.DocumentMID ?? "Unknown"}] - " +
                                       $"TotalItem({m.SupPurchaseReqList.FirstOrDefault(x => x.TotalItem != x.SupPurchaseReqDList.Count)?.TotalItem ?? 0})";
                       string itemBMsg = $"Details List Count({m.SupPurchaseReqList.FirstOrDefault(x => x.TotalItem != x.SupPurchaseReqDList.Count)?.SupPurchaseReqDList.Count ?? 0})";

                       return String.Format(
                         commonMsg,
                         itemAMsg, itemBMsg);
                   });


            // ChildRules applies these rules to every header in turn. The nested block does the
            // same for each detail line of that header.
            RuleForEach(v => v.SupPurchaseReqList).ChildRules(supPurchaseReqM =>
            {

                supPurchaseReqM.RuleForEach(m => m.SupPurchaseReqDList).ChildRules(supPurchaseReqD =>
                {

                    supPurchaseReqD.RuleFor(m => m.DocumentDID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                        string.Format(AppResources.Resource.General_Document, " DID")));

                    // Every detail message is prefixed with "[DocumentDID]" so the failing line
                    // can be found. This one builds the text by interpolation, the others by
                    // concatenation.
                    supPurchaseReqD.RuleFor(m => m.StockID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                        $"[{m.DocumentDID}]{AppResources.Resource.General_Stock} ID"));

                    supPurchaseReqD.RuleFor(m => m.UnitID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                        "[" + m.DocumentDID + "]UOM ID"));

                    supPurchaseReqD.RuleFor(m => m.StockBarcode)
                    .NotEmpty()
                    .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                        "[" + m.DocumentDID + "]" + AppResources.Resource.WelroNia_StockBarcode));

                    // Quantity passes only if its ToString form parses as a double
                    // (current-culture format) greater than zero. For example, 2.5 passes, while 0
                    // or -1 fails with the Item_MoreThanA message and "0" as the limit.
                    supPurchaseReqD.RuleFor(m => m.Quantity)
                    .Must(m2 => double.TryParse(m2.ToString(), out var value) && value > 0)
                    .WithMessage(m => string.Format(AppResources.Resource.Item_MoreThanA,
                        "[" + m.DocumentDID + "]" + AppResources.Resource.General_Quantity, "0"));

                    // CreateOn and CreatedOn fail when null or left at their default value.
                    supPurchaseReqD.RuleFor(m => m.CreateOn)
                    .NotEmpty()
                    .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                        "[" + m.DocumentDID + "]" + AppResources.Resource.General_CreatedOn));

                });

                supPurchaseReqM.RuleFor(m => m.DocumentMID)
               .NotEmpty()
               .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                   string.Format(AppResources.Resource.General_Document, " MID")));

                supPurchaseReqM.RuleFor(m => m.DocumentDate)
                    .NotEmpty()
                    .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                        "[" + m.DocumentMID + "]" + AppResources.Resource.General_DocumentDate));

                // Because NotEmpty rejects zero, a header with TotalItem 0 fails here. Together
                // with the count rule, every header must therefore have at least one detail line.
                supPurchaseReqM.RuleFor(m => m.TotalItem)
                   .NotEmpty()
                   .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                       "[" + m.DocumentMID + "]" + AppResources.Resource.WelroNia_TotalItem));

                supPurchaseReqM.RuleFor(m => m.LocationID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                        "[" + m.DocumentMID + "]" + AppResources.Resource.General_Location));

                supPurchaseReqM.RuleFor(m => m.TotalItem)
                   .NotEmpty()
                   .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                       "[" + m.DocumentMID + "]" + AppResources.Resource.WelroNia_TotalItem));

                supPurchaseReqM.RuleFor(m => m.CreatedOn)
                   .NotEmpty()
                   .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                       "[" + m.DocumentMID + "]" + AppResources.Resource.General_CreatedOn));

                supPurchaseReqM.RuleFor(m => m.SupPORequestorID)
                    .NotEmpty()
                    .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                        "[" + m.DocumentMID + "]" + AppResources.Resource.WelroNia_Requestor));

            });
        }
    }



}
