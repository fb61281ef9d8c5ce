/*
 * Requires a ConnectionID on the purchase-order query, and declares a MediatR request carrying a
 * connection ID and start and end dates that answers with an enveloped comparison response.
 */
using MediatR;
using JalreTro.Application.Common;
using JalreTro.Application.Common.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;
using JalreTro.AppResources;
using FluentValidation;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

public class GetSupPurchaseOrderQueryValidator : AbstractValidator<GetSupPurchaseOrderQuery>
{
    public GetSupPurchaseOrderQueryValidator()
    {
        // The message nests the formatted connection-ID label into the required-item template.
        RuleFor(v => v.ConnectionID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
    }
}

public class CompareSupPurchaseReqListCommand : IRequest<Envelope<CompareSupPurchaseReqListResponse>>
{
    public string ConnectionID { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}
