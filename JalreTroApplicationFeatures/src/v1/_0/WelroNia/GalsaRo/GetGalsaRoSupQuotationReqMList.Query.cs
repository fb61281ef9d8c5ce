/*
 * Declares the header-list request and its validation rules.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;


namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;


public class GetGalsaRoSupQuotationReqMListQueryValidator : AbstractValidator<GetGalsaRoSupQuotationReqMListQuery>
{
    public GetGalsaRoSupQuotationReqMListQueryValidator()
    {
        // Same connection rule as the line query: NotEmpty fails on null, empty or whitespace-only
        // input.
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_ConnectionID, " ID")));
        // Only ConnectionID and LocationID are required; SupplierID and the department filter are
        // optional.
        RuleFor(v => v.LocationID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, AppResources.Resource.General_Location));
    }
}

public class GetGalsaRoSupQuotationReqMListQuery : IRequest<Envelope<GetGalsaRoSupQuotationReqMListResponse>>
{
    public string ConnectionID { get; set; }
    public string LocationID { get; set; }
    public string SupplierID { get; set; }
    /// <summary>
    /// With these defaults, a request that sets neither filter sends N and an empty department ID
    /// to the procedure.
    /// </summary>
    public bool IsFilterStockDepartment { get; set; } = false;
    public string FilterStockDepartmentID { get; set; } = "";

}
