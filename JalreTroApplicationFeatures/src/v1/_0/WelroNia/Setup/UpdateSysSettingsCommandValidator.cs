/*
 * Rejects an UpdateSysSettingsCommand unless both IDs are present, each UDGroup field names UDG1,
 * UDG2 or UDG3, and both closing times are non-empty. Messages are built from resource strings, so
 * they follow the current culture.
 */
#nullable disable
using MediatR;
using FluentValidation;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using System.Transactions;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup;

public class UpdateSysSettingsCommandValidator : AbstractValidator<UpdateSysSettingsCommand>
{
    public UpdateSysSettingsCommandValidator()
    {
        // Cascade(CascadeMode.Stop) ends a property's chain at its first failure, so an empty
        // value gets only the required message.
        RuleFor(v => v.SysSettingID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_SysSettings, " ID")));
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_DBConnection, " ID")));
        // Because NotEmpty runs first under Stop, Must never receives a null string. The
        // comparison ignores case under the current culture, so "udg3" passes while "UDG4" or "UDG
        // 1" fails.
        RuleFor(v => v.StockTakeUDGroup).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_DefaultStockTakeUDG))).Must(m => m.Equals("UDG1", StringComparison.CurrentCultureIgnoreCase) || m.Equals("UDG2", StringComparison.CurrentCultureIgnoreCase) || m.Equals("UDG3", StringComparison.CurrentCultureIgnoreCase)).WithMessage(m => string.Format(Resource.Item_IsInvalid, Resource.WelroNia_DefaultStockTakeUDG));
        RuleFor(v => v.SupPOReqUDGroup).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_DefaultSupPOReqUDG))).Must(m => m.Equals("UDG1", StringComparison.CurrentCultureIgnoreCase) || m.Equals("UDG2", StringComparison.CurrentCultureIgnoreCase) || m.Equals("UDG3", StringComparison.CurrentCultureIgnoreCase)).WithMessage(m => string.Format(Resource.Item_IsInvalid, Resource.WelroNia_DefaultSupPOReqUDG));
        // Closing times are checked only for presence, so any non-empty text passes here, such as
        // "11:00 AM" or "noon".
        RuleFor(v => v.StockTakeUDGClosingTime).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_DefaultStockTakeUDGClosingTime)));
        RuleFor(v => v.SupPOReqUDGClosingTime).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_DefaultSupPOReqUDGClosingTime)));
    }
}
