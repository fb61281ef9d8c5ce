/*
 * Carries the connection identifier for a location list request, which the handler resolves to its
 * stored connection record.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetGalsaRoLocationListQuery : IRequest<Envelope<GetGalsaRoLocationListResponse>>
    {
        public string ConnectionID { get; set; }
    }
}
