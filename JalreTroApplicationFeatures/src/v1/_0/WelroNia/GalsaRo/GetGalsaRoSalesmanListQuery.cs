/*
 * Carries the connection identifier for a salesman list request; the handler resolves it to a
 * stored connection record.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetGalsaRoSalesmanListQuery : IRequest<Envelope<GetGalsaRoSalesmanListResponse>>
    {
        public string ConnectionID { get; set; }
    }
}
