using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using Microsoft.AspNetCore.Http;
using AppResources = JalreTro.AppResources.Resource;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    public class GetSysSetupQuery : IRequest<Envelope<GetSysSetupResponse>>
    {
        /// <summary>
        /// Matched with == against AcWelroNiaConnectionID. The validator rejects null, empty or
        /// whitespace values.
        /// </summary>
        public string ConnectionID { get; set; }
    }
}
