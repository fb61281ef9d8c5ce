/*
 * Validates a single e-invoice data query by requiring both a configuration ID and a document
 * number, each rule reporting its own resource message.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetEinvoiceData
{
    public class GetEinvoiceDataQueryValidator : AbstractValidator<GetEinvoiceDataQuery>
    {
        public GetEinvoiceDataQueryValidator()
        {
            // NotEmpty fails on null, empty or default values, and Stop ends this property's rule
            // chain at its first failure.
            RuleFor(v => v.AcGalsaroConfigurationID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(Resource.ValidationError_GalsaroConfigurationIDRequired);

            RuleFor(v => v.DocumentNumber)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(Resource.ValidationError_DocumentNumberRequired);
        }
    }
}
