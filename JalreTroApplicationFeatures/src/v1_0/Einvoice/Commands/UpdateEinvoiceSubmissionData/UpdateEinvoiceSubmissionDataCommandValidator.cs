/*
 * Validates UpdateEinvoiceSubmissionDataCommand: the configuration ID, document number, request
 * object and response object must all be present. The request object's own fields are then checked
 * by RequestObjectValidator.
 */
using FluentValidation;
using JalreTro.AppResources;
using JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateEinvoiceGetSubmissionData;

namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateEinvoiceSubmissionData
{
    public class UpdateEinvoiceSubmissionDataCommandValidator : AbstractValidator<UpdateEinvoiceSubmissionDataCommand>
    {
        public UpdateEinvoiceSubmissionDataCommandValidator()
        {
            RuleFor(v => v.AcGalsaroConfigurationID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(Resource.ValidationError_GalsaroConfigurationIDRequired);
            RuleFor(v => v.DocumentNumber).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(Resource.ValidationError_DocumentNumberRequired);
            // With CascadeMode.Stop, a missing RequestObj reports only the required message.
            // RequestObjectValidator runs only when an object is present.
            RuleFor(v => v.RequestObj).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(Resource.ValidationError_RequestObjectRequired)
                .SetValidator(new RequestObjectValidator());
            RuleFor(v => v.ResponseObj).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(Resource.ValidationError_ResponseObjectRequired);
        }
    }
}
