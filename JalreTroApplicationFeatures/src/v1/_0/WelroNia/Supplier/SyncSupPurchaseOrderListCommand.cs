/*
 * Declares the MediatR request that syncs supplier purchase orders for a WelroNia connection,
 * identified by a connection ID and a purchase order master ID.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.WelroNia;
using System.Transactions;
using FluentValidation;
using Azure.Core;
using Dapper;
using Microsoft.Data.SqlClient;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

/// <summary>
/// Request only; its result type is SyncResponseWelroNia, unlike the CommonResponseWelroNia
/// envelope used by delete and resync.
/// </summary>
public class SyncSupPurchaseOrderListCommand : IRequest<Envelope<SyncResponseWelroNia>>
{
    public string ConnectionID { get; set; } = null!; // Active WelroNia Connection ID
    /// <summary>
    /// Like ConnectionID, it is initialised with null! only to silence nullable warnings, so a
    /// caller that omits it still sends null.
    /// </summary>
    public string SupPurchaseOrderMID { get; set; } = null!;
}
