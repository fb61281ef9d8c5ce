using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.AppResources;
using Dapper;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class CompareStockTakeCycleListCommand : IRequest<Envelope<CompareStockTakeCycleListResponse>>
{
    /// <summary>
    /// Used only to look up the setup. The stored procedure gets the resolved connection's
    /// AcWelroNiaConnectionID, while each returned document echoes this value unchanged.
    /// </summary>
    public string ConnectionID { get; set; }
    /// <summary>
    /// Both dates go to the stored procedure unchanged, time part included.
    /// </summary>
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}
