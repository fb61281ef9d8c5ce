using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;


namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;


#if DUPLICATE_CLASS
/// <summary>
/// Only ConnectionID is required. LocationID and StockUDGroupID reach the procedure unchecked, null
/// included.
/// </summary>
public class GetGalsaRoUDGroupDListQueryValidator : AbstractValidator<GetGalsaRoUDGroupDListQuery>
{
    public GetGalsaRoUDGroupDListQueryValidator()
    {
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_ConnectionID, " ID")));
    }
}
#endif

/// <summary>
/// GroupNumber defaults to 1. It goes to the procedure and into the logged handler name.
/// </summary>
public class GetGalsaRoUDGroupDListQuery : IRequest<Envelope<GetGalsaRoUDGroupDListResponse>>
{
    public string ConnectionID { get; set; }
    public string LocationID { get; set; }
    public string StockUDGroupID { get; set; }
    public int GroupNumber { get; set; } = 1;

}
