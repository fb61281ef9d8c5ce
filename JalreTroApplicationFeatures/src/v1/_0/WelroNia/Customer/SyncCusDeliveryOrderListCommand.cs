using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.WelroNia;
using System.Transactions;
using Newtonsoft.Json;
using JalreTro.Application.Common.Services;

namespace JalreTro.Application.Features.v1._0.WelroNia.Customer
{
    /// <summary>
    /// Carries a connection and one delivery order MID. The reply is a SyncResponseWelroNia, not
    /// the CommonResponseWelroNia used by delete and resync.
    /// </summary>
    public class SyncCusDeliveryOrderListCommand : IRequest<Envelope<SyncResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string CusDeliveryOrderMID { get; set; }
    }
}
