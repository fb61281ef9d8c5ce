/*
 * Rejects a single-rule query whose BarcodeScanRuleID is null, empty or whitespace. The
 * required-item message is built from the scan-rule resource formatted with " ID".
 */
using FluentValidation;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup;

public class GetSysBarcodeScanRuleQueryValidator : AbstractValidator<GetSysBarcodeScanRuleQuery>
{
    public GetSysBarcodeScanRuleQueryValidator()
    {
        RuleFor(v => v.BarcodeScanRuleID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_BarcodeScanRule, " ID")));

    }
}
