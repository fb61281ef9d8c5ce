/*
 * Rejects a CompareSupGoodsReturnNoteListCommand whose ConnectionID, StartDate or EndDate is
 * empty, giving each failure a localized "is required" message built from resource strings.
 */
using FluentValidation;
using JalreTro.AppResources;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;


namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

public class CompareSupGoodsReturnNoteListCommandValidator : AbstractValidator<CompareSupGoodsReturnNoteListCommand>
{

    public CompareSupGoodsReturnNoteListCommandValidator()
    {
        RuleFor(v => v.ConnectionID)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

        // NotEmpty also fails when a date holds its type's default value, so an unset date is
        // rejected, not only a null one.
        RuleFor(v => v.StartDate)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_StartDate)));

        RuleFor(v => v.EndDate)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_EndDate)));
    }
}
