/*
 * Checks a RequestObject with FluentValidation and reports a separate localized message from
 * Resource for each failed property.
 */
using FluentValidation;
using JalreTro.Application.Common.Helpers;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateEinvoiceSubmissionData;

public class RequestObjectValidator : AbstractValidator<RequestObject>
{
    public RequestObjectValidator()
    {
        RuleFor(v => v.RequestDate)
            .NotNull().WithMessage(Resource.ValidationError_RequestDate);
        // NotEmpty fails on null and on default or empty values, including whitespace-only
        // strings, so RequestBy and RequestBody need real content; RequestDate only has to be
        // non-null.
        RuleFor(v => v.RequestBy)
            .NotEmpty().WithMessage(Resource.ValidationError_RequestBy);
        RuleFor(v => v.RequestBody)
            .NotEmpty().WithMessage(Resource.ValidationError_RequestBody);
    }
}
