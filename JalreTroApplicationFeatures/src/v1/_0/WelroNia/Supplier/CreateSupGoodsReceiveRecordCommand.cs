using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using JalreTro.AppResources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
#if false
    public record CreateSupGoodsReceiveRecordListCommand(
          string ConnectionID
          , string TerminalID
          , List<CreateSupGoodsReceiveRecord> SupGoodsReceiveRecordList
          ) : IRequest<Result<string>>;
#endif

    /// <summary>
    /// Validates a receipt batch before it is saved. The rules for the IDs, the list and each
    /// record run independently, so one request can report errors from all of them.
    /// </summary>
    public class CreateSupGoodsReceiveRecordListCommandValidator : AbstractValidator<CreateSupGoodsReceiveRecordListCommand>
    {
        public CreateSupGoodsReceiveRecordListCommandValidator()
        {
            _ = RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));

            _ = RuleFor(v => v.TerminalID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_Terminal, " ID")));

            // Stop cascade means the count check below runs only when the list is non-null and
            // non-empty, so All never sees a null list.
            _ = RuleFor(v => v.SupGoodsReceiveRecordList)
                .Cascade(CascadeMode.Stop)
                .Must(v => v != null && v.Count > 0).WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                                    string.Format(AppResources.Resource.WelroNia_GReceiveN)))
                .Must(list => list.All(x => x.TotalItem == x.SupGoodsReceiveRecordDList.Count))
                .WithMessage(m =>
                {
                    // The message recomputes the mismatch and names only the first failing record,
                    // even if several differ. For example, TotalItem 3 against 2 detail lines
                    // reports "TotalItem(3)" and "Details List Count(2)".
                    var byMatch = m.SupGoodsReceiveRecordList.FirstOrDefault(x => x.TotalItem != x.SupGoodsReceiveRecordDList.Count);
                    return string.Format(AppResources.Resource.Item_ANotSameB,
                           $"[{byMatch?.DocumentMID ?? "Unknown"}] - " +
                           $"TotalItem({byMatch?.TotalItem ?? 0})",
                           $"Details List Count({byMatch?.SupGoodsReceiveRecordDList.Count ?? 0})");
                });


            _ = RuleForEach(v => v.SupGoodsReceiveRecordList)
                .ChildRules(supGoodsReceiveRecordM =>
                {
                    // Each detail message is prefixed with its DocumentDID so the terminal can
                    // tell which line failed. An empty DocumentDID gives a bare "[]" prefix.
                    supGoodsReceiveRecordM.RuleForEach(m => m.SupGoodsReceiveRecordDList)
                    .ChildRules(supGoodsReceiveRecordD =>
                    {
                        _ = supGoodsReceiveRecordD.RuleFor(m => m.DocumentDID)
                            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.General_Document, " DID")));

                        _ = supGoodsReceiveRecordD.RuleFor(m => m.LocationID)
                           .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, $"[{m.DocumentDID}]{AppResources.Resource.General_Location} ID"));

                        _ = supGoodsReceiveRecordD.RuleFor(m => m.CreateOn)
                           .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, "[" + m.DocumentDID + "]" + AppResources.Resource.General_CreatedOn));
                    });

                    // Header messages are prefixed with the record's DocumentMID for the same
                    // reason.
                    _ = supGoodsReceiveRecordM.RuleFor(m => m.DocumentMID)
                        .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.General_Document, " MID")));

                    _ = supGoodsReceiveRecordM.RuleFor(m => m.DocumentDate)
                        .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + AppResources.Resource.General_DocumentDate));

                    // For a numeric TotalItem, NotEmpty rejects 0. Together with the count match,
                    // this means every record must carry at least one detail line.
                    _ = supGoodsReceiveRecordM.RuleFor(m => m.TotalItem)
                        .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + AppResources.Resource.WelroNia_TotalItem));

                    _ = supGoodsReceiveRecordM.RuleFor(m => m.LocationID)
                        .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + AppResources.Resource.General_Location));

                    _ = supGoodsReceiveRecordM.RuleFor(m => m.TotalItem)
                        .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + AppResources.Resource.WelroNia_TotalItem));

                    _ = supGoodsReceiveRecordM.RuleFor(m => m.CreatedOn)
                       .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + AppResources.Resource.General_CreatedOn));

                    _ = supGoodsReceiveRecordM.RuleFor(m => m.VehicleNumber)
                      .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, "[" + m.DocumentMID + "]" + AppResources.Resource.WelroNia_VehicleNumber));

                    _ = supGoodsReceiveRecordM.RuleFor(m => m.SupplierID)
                       .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, $"[{m.DocumentMID}]{AppResources.Resource.General_Supplier} ID"));

                    _ = supGoodsReceiveRecordM.RuleFor(m => m.TermID)
                      .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, $"[{m.DocumentMID}]{AppResources.Resource.WelroNia_Terms} ID"));

                    _ = supGoodsReceiveRecordM.RuleFor(m => m.CurrencyID)
                      .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, $"[{m.DocumentMID}]{AppResources.Resource.WelroNia_Currency} ID"));
                });
        }
    }
}
