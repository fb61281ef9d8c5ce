/*
 * Checks a RequestObject with FluentValidation: the request date must be present and the requester
 * and body must be non-empty, each failing with a message from the Resource file.
 */
using FluentValidation;
using JalreTro.AppResources;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateEinvoiceGetSubmissionData
{
    public class RequestObjectValidator : AbstractValidator<RequestObject>
    {
        public RequestObjectValidator()
        {
            RuleFor(v => v.RequestDate).NotNull().WithMessage(Resource.ValidationError_RequestDate);
            // NotEmpty also fails on null, so no separate NotNull check is needed.
            RuleFor(v => v.RequestBy).NotEmpty().WithMessage(Resource.ValidationError_RequestBy);
            RuleFor(v => v.RequestBody).NotEmpty().WithMessage(Resource.ValidationError_RequestBody);
        }
    }
}
