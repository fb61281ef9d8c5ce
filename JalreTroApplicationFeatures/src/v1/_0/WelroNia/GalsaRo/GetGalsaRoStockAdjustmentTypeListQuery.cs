/*
 * Carries the connection identifier for a stock adjustment type list request, resolved by the
 * handler to a stored connection record.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetGalsaRoStockAdjustmentTypeListQuery : IRequest<Envelope<GetGalsaRoStockAdjustmentTypeListResponse>>
    {
        public string ConnectionID { get; set; }
    }
}
