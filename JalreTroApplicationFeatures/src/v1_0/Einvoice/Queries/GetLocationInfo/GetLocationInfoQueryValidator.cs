/*
 * Rejects a location-info query whose configuration ID is Guid.Empty or whose location ID is null,
 * empty or whitespace, reporting a separate resource message for each field.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetLocationInfo;

public class GetLocationInfoQueryValidator : AbstractValidator<GetLocationInfoQuery>
{
    public GetLocationInfoQueryValidator()
    {
        RuleFor(v => v.AcGalsaroConfigurationID)
           .Cascade(CascadeMode.Stop)
           .NotEmpty().WithMessage(Resource.ValidationError_GalsaroConfigurationIDRequired);

        RuleFor(v => v.LocationID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(Resource.ValidationError_LocationIDRequired);
    }
}
