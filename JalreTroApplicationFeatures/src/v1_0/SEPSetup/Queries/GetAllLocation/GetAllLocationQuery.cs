/*
 * MediatR request carrying one tenant ID, answered with a GetAllLocationResponse wrapped in an
 * Envelope.
 */
using System;
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.SEPSetup.Queries.GetAllLocation
{
    public class GetAllLocationQuery : IRequest<Envelope<GetAllLocationResponse>>
    {
        public Guid tenantID { get; set; }
    }
}
