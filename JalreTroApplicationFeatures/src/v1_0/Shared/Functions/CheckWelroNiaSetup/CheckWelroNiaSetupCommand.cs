using MediatR;
using JalreTro.Application.Common.Extensions;
using JalreTro.AppResources;
using JalreTro.Application.Common.Models;
using Microsoft.Extensions.Http;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure;
using System.Net.Http;
using System.Web;
using JalreTro.Application.Common.Helpers;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup
{
    /// <summary>
    /// Request for the WelroNia setup check. ConnectionID is carried as plain text, and this type
    /// holds no rules on its format.
    /// </summary>
    public class CheckWelroNiaSetupCommand : IRequest<Envelope<CheckWelroNiaSetupResponse>>
    {
        public string ConnectionID { get; set; }

        /// <summary>
        /// The terminal that sent the request, echoed in the response; the check does not read it.
        /// </summary>
        public string? TerminalID { get; set; }
    }
}
