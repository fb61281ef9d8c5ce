/*
 * Rejects a salesman list query whose ConnectionID is null, empty or whitespace, with a message
 * built from the connection label plus " ID".
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetGalsaRoSalesmanListQueryValidator : AbstractValidator<GetGalsaRoSalesmanListQuery>
    {
        public GetGalsaRoSalesmanListQueryValidator()
        {
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
        }
    }
}
