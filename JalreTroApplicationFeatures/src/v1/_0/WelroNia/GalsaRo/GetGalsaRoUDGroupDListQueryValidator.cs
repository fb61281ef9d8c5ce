/*
 * Validates the UD group D list query before its handler runs. ConnectionID, LocationID,
 * StockUDGroupID and GroupNumber must each be non-empty, and every failure reports a localized "is
 * required" message naming the field.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetGalsaRoUDGroupDListQueryValidator : AbstractValidator<GetGalsaRoUDGroupDListQuery>
    {
        public GetGalsaRoUDGroupDListQueryValidator()
        {
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop).NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID," ID")));
            RuleFor(v => v.LocationID)
                .Cascade(CascadeMode.Stop).NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Location, " ID")));
            RuleFor(v => v.StockUDGroupID)
                .Cascade(CascadeMode.Stop).NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_UDGroup, " ID")));
            // Unlike the three ID rules, this message formats the UD group number resource with no
            // " ID" argument appended.
            RuleFor(v => v.GroupNumber)
                .Cascade(CascadeMode.Stop).NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_UDGroupNumber)));
        }
    }
}
