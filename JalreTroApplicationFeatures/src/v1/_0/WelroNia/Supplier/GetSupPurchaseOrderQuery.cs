/*
 * Defines the single purchase order request, keyed by ConnectionID and DocumentMID, and a response
 * that holds the setup status and the mapped order; when setup is missing, the order is an empty
 * object.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using System;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;
public class GetSupPurchaseOrderQuery : IRequest<Envelope<GetSupPurchaseOrderResponse>>
{
    public String? ConnectionID { get; set; }
    public String? DocumentMID { get; set; }
}

public class GetSupPurchaseOrderResponse
{
    public CheckWelroNiaSetupResponse? CheckWelroNiaSetup { get; set; }
    public SupPurchaseOrderERP? SupPurchaseOrder { get; set; }
}
