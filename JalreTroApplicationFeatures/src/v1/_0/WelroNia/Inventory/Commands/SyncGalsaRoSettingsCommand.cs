using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;

using MediatR;
using JalreTro.Domain.Entities.WelroNia;
using Microsoft.EntityFrameworkCore;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory.Commands
{
    /// <summary>
    /// Carries only the connection ID. The result uses the same CommonResponseWelroNia envelope as
    /// the stock sync.
    /// </summary>
    public class SyncGalsaRoSettingsCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
    }
}
