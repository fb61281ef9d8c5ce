/*
 * Validates the location-list query before its handler runs. It rejects a null, empty or
 * whitespace ConnectionID with the required-item message, which names the connection resource text
 * followed by " ID".
 */
using FluentValidation;
using JalreTro.AppResources;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;

public class GetGalsaRoUserLocationAsAllowedListQueryValidator : AbstractValidator<GetGalsaRoUserLocationAsAllowedListQuery> {
	public GetGalsaRoUserLocationAsAllowedListQueryValidator() {
		string inputRequired = Resource.WelroNia_ConnectionID + " ID";

		RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, inputRequired));
	}
}
