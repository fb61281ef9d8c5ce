/*
 * Validates a request to modify a document numbering setup: connection, company, location,
 * document type, prefix and last number must be non-empty, digits must be at least 1, and the
 * record ID is needed only in edit mode. A final rule on the whole command caps the length of the
 * generated number, and each message is built from localized resource strings.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup;
public class ModifySysDocNoCommandValidator : AbstractValidator<ModifySysDocNoCommand> {
    public ModifySysDocNoCommandValidator() {
        RuleFor(v => v.ConnectionID)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_DBConnection, " ID")));

        RuleFor(v => v.CompanyID)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_CompanyID)));

        RuleFor(v => v.LocationID)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Location)));
        RuleFor(v => v.DocType)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_DocType)));
        RuleFor(v => v.Prefix)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_Prefix)));
        // Digits is checked by range rather than emptiness, so zero or a negative value fails with
        // the "more than" message.
        RuleFor(v => v.Digits)
            .GreaterThanOrEqualTo(1)
            .WithMessage(m => string.Format(Resource.Item_MoreThanA, Resource.General_Digits, "1"));
        RuleFor(v => v.LastNumber)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_LastNumber)));

        // A new record needs no SysDocNoID; only when IsEdit is true must the ID of the record
        // being changed be supplied.
        When(v => v.IsEdit, () => {
            RuleFor(v => v.SysDocNoID)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_SysDocNo, " ID")));
        });

        // This rule runs on the whole command because the limit depends on three fields together;
        // for example Prefix "INV" (3), Digits 6 and Suffix "A" (1 plus 1) give 11, which passes.
        RuleFor(v => v)
            .Must(v => {
                // Calculate combined length
                int prefixLen = v.Prefix?.Length ?? 0;
                int digits = v.Digits > 0 ? v.Digits : 5; // default to 5 if not set
                // A non-empty suffix counts one character on top of its own length, so a
                // two-letter suffix adds 3.
                int suffixLen = string.IsNullOrEmpty(v.Suffix) ? 0 : v.Suffix.Length + 1;
                int total = prefixLen + digits + suffixLen;
                return total <= 20;
            })
            .WithMessage(v => {
                int prefixLen = v.Prefix?.Length ?? 0;
                int digits = v.Digits > 0 ? v.Digits : 5;
                int suffixLen = string.IsNullOrEmpty(v.Suffix) ? 0 : v.Suffix.Length + 1;
                int total = prefixLen + digits + suffixLen; return $"The combined length of Prefix, Suffix and LastNumber must not exceed 20 characters.";
            });
    }

}
