/*
 * Rejects a GetBatchEinvoiceDataQuery whose AcGalsaroConfigurationID or DocumentNumbers is empty,
 * with one localized message for each of them.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetBatchEinvoiceData;

public class GetBatchEinvoiceDataQueryValidator : AbstractValidator<GetBatchEinvoiceDataQuery>
{
    public GetBatchEinvoiceDataQueryValidator()
    {
        // CascadeMode.Stop ends this property's chain at the first failing check, so any check
        // added after NotEmpty is skipped for an empty value.
        RuleFor(v => v.AcGalsaroConfigurationID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(Resource.ValidationError_GalsaroConfigurationIDRequired);
        // NotEmpty fails on null and on an empty string or collection.
        RuleFor(v => v.DocumentNumbers)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(Resource.ValidationError_DocumentNumberRequired);

    }
}
