/*
 * Validates an UpdateSysSetupCommand: the connection, configuration and company IDs, the two group
 * codes and their two closing times are all required. Each rule uses CascadeMode.Stop, so once the
 * required check fails no later check on that property runs, and each field reports at most one
 * message. The two group codes are also limited to UDG1, UDG2 or UDG3.
 */
using FluentValidation;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup;

public class UpdateDBConnectionCommandValidator : AbstractValidator<UpdateSysSetupCommand>
{
    public UpdateDBConnectionCommandValidator()
    {
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_DBConnection, " ID")));

        RuleFor(v => v.GalsaRoConfigurationID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));

        RuleFor(v => v.CompanyID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_CompanyID)));

        // Stop matters here: a null group would make m.Equals in Must throw, but NotEmpty fails
        // first. The comparison ignores case under the current culture, so "udg2" passes, "UDG4"
        // fails with the invalid message, and "" gives only the required message.
        RuleFor(v => v.StockTakeUDGroup).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_DefaultStockTakeUDG)))
            .Must(m => m.Equals("UDG1", StringComparison.CurrentCultureIgnoreCase) || m.Equals("UDG2", StringComparison.CurrentCultureIgnoreCase) || m.Equals("UDG3", StringComparison.CurrentCultureIgnoreCase)).WithMessage(m => string.Format(AppResources.Resource.Item_IsInvalid, AppResources.Resource.WelroNia_DefaultStockTakeUDG));

        RuleFor(v => v.SupPOReqUDGroup).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_DefaultSupPOReqUDG)))
            .Must(m => m.Equals("UDG1", StringComparison.CurrentCultureIgnoreCase) || m.Equals("UDG2", StringComparison.CurrentCultureIgnoreCase) || m.Equals("UDG3", StringComparison.CurrentCultureIgnoreCase)).WithMessage(m => string.Format(AppResources.Resource.Item_IsInvalid, AppResources.Resource.WelroNia_DefaultSupPOReqUDG));

        // Closing times are checked only for being non-empty; no format or range is enforced here.
        RuleFor(v => v.StockTakeUDGClosingTime).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_DefaultStockTakeUDGClosingTime)));

        RuleFor(v => v.SupPOReqUDGClosingTime).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_DefaultSupPOReqUDGClosingTime)));
    }
}
