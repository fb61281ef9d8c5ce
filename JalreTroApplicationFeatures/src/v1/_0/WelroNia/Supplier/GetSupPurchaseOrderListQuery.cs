/*
 * Defines the request and response for the paged supplier purchase order list, plus a
 * FluentValidation validator that requires both dates. Paging, search text and sort come from
 * FilterableQuery and are passed by the handler to the stored procedure.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using System;
using JalreTro.AppResources;
using FluentValidation;
using JalreTro.Application.Features.v1._0.WelroNia.Supplier;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;
public class GetSupPurchaseOrderListQuery : FilterableQuery, IRequest<Envelope<GetSupPurchaseOrderListResponse>>
{
    public String? ConnectionID { get; set; }
    public String? LocationID { get; set; }

    public int IsSyncedToGalsaRo { get; set; } = 0;
    /// <summary>
    /// Both dates default to DateTime's default value, which the validator rejects, so a request
    /// must set both.
    /// </summary>
    public DateTime StartDate { get; set; } = default;
    public DateTime EndDate { get; set; } = default;
}

public class GetSupPurchaseOrderListResponse
{
    public CheckWelroNiaSetupResponse? CheckWelroNiaSetup { get; set; }
    /// <summary>
    /// The list is initialized so that the not-set-up response carries an empty page instead of
    /// null.
    /// </summary>
    public PagedList<SupPurchaseOrderERP> SupPurchaseOrderList { get; set; } = new PagedList<SupPurchaseOrderERP>();
    public DateTime SyncedDate { get; set; }
}

public class GetSupPurchaseOrderListQueryValidator : AbstractValidator<GetSupPurchaseOrderListQuery>
{
    public GetSupPurchaseOrderListQueryValidator()
    {
        // NotEmpty fails for default(DateTime), and Cascade Stop ends each rule at its first
        // failure.
        RuleFor(v => v.StartDate).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => String.Format(Resource.Item_IsRequired, String.Format(Resource.General_StartDate)));
        RuleFor(v => v.EndDate).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => String.Format(Resource.Item_IsRequired, String.Format(Resource.General_EndDate)));
    }
}
