/*
 * Rejects a GetSysSettingsQuery whose SysSettingID is null, empty or whitespace.
 */
using FluentValidation;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    public class GetSysSettingsQueryValidator : AbstractValidator<GetSysSettingsQuery>
    {
        public GetSysSettingsQueryValidator()
        {
            RuleFor(v => v.SysSettingID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_SysSettings, " ID")));
        }
    }
}
