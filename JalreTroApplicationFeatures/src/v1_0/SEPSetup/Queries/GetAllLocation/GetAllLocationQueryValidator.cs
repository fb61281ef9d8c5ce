/*
 * Rejects a GetAllLocationQuery whose tenantID is empty, reporting the resource message for a
 * missing ERP tenant ID.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.SEPSetup.Queries.GetAllLocation;

public class GetAllLocationQueryValidator : AbstractValidator<GetAllLocationQuery>
{
	public GetAllLocationQueryValidator()
	{
		RuleFor(v => v.tenantID)
			.Cascade(CascadeMode.Stop)
			.NotEmpty().WithMessage(Resource.ValidationError_ERPTenantIDIsRequired);
	}
}
