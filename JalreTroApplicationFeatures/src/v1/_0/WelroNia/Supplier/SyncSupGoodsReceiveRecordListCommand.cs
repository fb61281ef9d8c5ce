using Dapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using Microsoft.Data.SqlClient;
using System.Transactions;
using JalreTro.Application.Common.Services;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    /// <summary>
    /// Command class
    /// </summary>
    public class SyncSupGoodsReceiveRecordListCommand : IRequest<Envelope<SyncResponseWelroNia>>
    {
        /// <summary>
        /// Identifies the connection whose supplier goods-receive records are synced.
        /// </summary>
        public string ConnectionID { get; set; }
        /// <summary>
        /// The request carries a record MID as well; the response type is SyncResponseWelroNia, not
        /// CommonResponseWelroNia.
        /// </summary>
        public string SupGoodsReceiveRecordMID { get; set; }
    }
}
