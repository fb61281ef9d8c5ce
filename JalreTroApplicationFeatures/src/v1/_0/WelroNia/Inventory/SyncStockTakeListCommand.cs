using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    #region Command And Response

    /// <summary>
    /// Carries a connection ID and a stock-take ID. The result comes back as a SyncResponseWelroNia
    /// envelope, not the CommonResponseWelroNia used by the resync command.
    /// </summary>
    public class SyncStockTakeListCommand : IRequest<Envelope<SyncResponseWelroNia>>
    {
        #region Properties

        public string ConnectionID { get; set; }
        public string StockTakeMID { get; set; }

        #endregion Properties
    }

    #endregion Command And Response
}
