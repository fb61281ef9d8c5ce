/*
 * Checks a customer-list query before it is handled. ConnectionID must not be null, empty or
 * whitespace; otherwise the error message fills the required-item resource with the connection
 * resource text plus " ID".
 */
using FluentValidation;
using JalreTro.AppResources;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;

public class GetGalsaRoCustomerListQueryValidator : AbstractValidator<GetGalsaRoCustomerListQuery> {
	public GetGalsaRoCustomerListQueryValidator() {
		string inputRequired = Resource.WelroNia_ConnectionID + " ID";

		RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, inputRequired));
	}
}
