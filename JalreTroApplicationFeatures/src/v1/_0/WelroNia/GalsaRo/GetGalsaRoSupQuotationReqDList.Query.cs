/*
 * Declares the request for quotation-request lines and the FluentValidation rules that require
 * both of its IDs.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;


namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;


public class GetGalsaRoSupQuotationReqDListQueryValidator : AbstractValidator<GetGalsaRoSupQuotationReqDListQuery>
{
    public GetGalsaRoSupQuotationReqDListQueryValidator()
    {
        // NotEmpty rejects null, empty and whitespace-only strings; the message lambda is
        // evaluated only when the rule fails.
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_ConnectionID, " ID")));
        // The header ID is required too, because the handler passes it straight to the procedure
        // as @AcSupQuotationReqMID.
        RuleFor(v => v.AcSupQuotationReqMID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_SupPOReq, " MID")));
    }
}

public class GetGalsaRoSupQuotationReqDListQuery : IRequest<Envelope<GetGalsaRoSupQuotationReqDListResponse>>
{
    public string ConnectionID { get; set; }
    public string AcSupQuotationReqMID { get; set; }

}
