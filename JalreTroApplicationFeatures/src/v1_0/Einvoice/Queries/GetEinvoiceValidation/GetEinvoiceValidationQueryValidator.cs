/*
 * Rejects a validation query before handling when the configuration ID is Guid.Empty or the
 * document number is null, empty or whitespace; each rule stops at its first failure and reports
 * its resource message.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetEinvoiceValidation
{
    public class GetEinvoiceValidationQueryValidator : AbstractValidator<GetEinvoiceValidationQuery>
    {
        public GetEinvoiceValidationQueryValidator()
        {
            RuleFor(v => v.AcGalsaroConfigurationID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_GalsaroConfigurationIDRequired);

            RuleFor(v => v.DocumentNumber)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(Resource.ValidationError_DocumentNumberRequired);
        }
    }
}
