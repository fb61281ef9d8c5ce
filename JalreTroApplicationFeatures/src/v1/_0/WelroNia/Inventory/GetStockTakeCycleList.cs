/*
 * Answers a paged stock take cycle query by first checking the setup for the requested connection,
 * then calling a stored procedure through Dapper and mapping each row. An unfinished setup ends
 * early with an Ok response carrying only the setup result, and a supplied connection ID that
 * resolves to no current connection ends with BadRequest. Otherwise the handler fills in a default
 * date window, loads the users, and runs the procedure on the shared connection string inside a
 * read-committed transaction scope. Paging totals are read from the first returned row.
 */
using Dapper;
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Threading;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

#region Get StockTakeCycleList
public class GetStockTakeCycleListHandler : IRequestHandler<GetStockTakeCycleListQuery, Envelope<GetStockTakeCycleListResponse>>
{
    private readonly IWelroNiaService _welroNiaService;
    private readonly IApplicationDbContext _dbContext;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;

    public GetStockTakeCycleListHandler(IWelroNiaService welroNiaService, IApplicationDbContext dbContext, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _dbContext = dbContext;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    /// <summary>
    /// The outer catch turns any failure outside the database block into ServerError without
    /// logging; only the inner block logs.
    /// </summary>
    public async Task<Envelope<GetStockTakeCycleListResponse>> Handle(GetStockTakeCycleListQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper objectHelper = new ObjectHelper();

        try
        {
            var welroNiaSetups = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
            {
                ConnectionID = request.ConnectionID
            });

            // In this case SyncedDate stays at its default and the list is the empty one created
            // by the response initializer.
            if (welroNiaSetups.IsWelroNiaSetup == false)
            {
                return Envelope<GetStockTakeCycleListResponse>.Result.Ok(new GetStockTakeCycleListResponse
                {
                    CheckWelroNiaSetup = welroNiaSetups,
                });
            }

            // Not found DB Data
            if (!string.IsNullOrEmpty(request.ConnectionID))
            {
                // This check runs only when a connection ID is supplied; with an empty one, a
                // missing current connection passes through and the procedure receives an empty
                // @ConnectionID.
                if (welroNiaSetups?.CurrentConnection == null)
                {
                    return Envelope<GetStockTakeCycleListResponse>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection), false);
                }
            }

            // Default date range: 30 days back to the end of 31 days ahead
            if (!request.StartDate.HasValue || !request.EndDate.HasValue)
            {
                // If either bound is missing, both are replaced: for UTC day D the window runs
                // from D-30 at 00:00:00 to D+30 at 23:59:59.
                request.StartDate = DateTime.UtcNow.Date.AddDays(-30);
                request.EndDate = DateTime.UtcNow.Date.AddDays(31).AddSeconds(-1);
            }

            // The whole Users table is loaded once and handed to every row mapping below.
            var dbUserList = await _dbContext.Users.ToListAsync();

            var totalItems = 0;
            var totalPages = 0;

            var processStockTakeCycleList = new List<StockTakeCycleERP>();

            var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
            try
            {
                // Async flow must be enabled so the ambient transaction survives the await on the
                // query; the connection opened inside the scope enlists in it.
                using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(2) }, TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (var sqlConnection = new Microsoft.Data.SqlClient.SqlConnection(connectionString))
                    {
                        sqlConnection.Open();

                        // The EXEC passes arguments by position, so this order must match the
                        // procedure's parameter order, not just the names added below.
                        var sql = "EXEC WelroNia_GetStockTakeCycleList @PageNumber, @PagePerRow, @SearchText, @ConnectionID, @LocationID, @SortBy, @IsClosed, @IsSyncedToGalsaRo, @StartDate, @EndDate";

                        var parameters = new DynamicParameters();
                        parameters.Add("@PageNumber", request.PageNumber);
                        parameters.Add("@PagePerRow", request.RowsPerPage);
                        parameters.Add("@SearchText", request.SearchText ?? "");
                        // The connection ID comes from the resolved setup, not from the request,
                        // and falls back to an empty string.
                        parameters.Add("@ConnectionID", welroNiaSetups.CurrentConnection?.AcWelroNiaConnectionID ?? "", DbType.String);
                        parameters.Add("@LocationID", request.LocationID, DbType.String);
                        parameters.Add("@SortBy", request.SortBy ?? "", DbType.String);
                        parameters.Add("@IsClosed", request.IsClosed);
                        parameters.Add("@IsSyncedToGalsaRo", request.IsSyncedToGalsaRo);
                        parameters.Add("@StartDate", request.StartDate);
                        parameters.Add("@EndDate", request.EndDate);

                        // The procedure runs with a 500-second command timeout, while the
                        // surrounding scope allows two minutes.
                        var spResult = await Dapper.SqlMapper.QueryAsync<AcWelroNiaStockTakeCycle>(sqlConnection, sql, parameters, commandTimeout: 500);

                        // Each row carries the same totals, so the first one is read; an empty
                        // result gives 0 items and 0 pages.
                        totalItems = spResult.FirstOrDefault()?.TotalItems ?? 0;
                        totalPages = spResult.FirstOrDefault()?.TotalPages ?? 0;

                        processStockTakeCycleList = spResult.Select(item =>
                        {
                            // Rows are mapped with two empty lists, so only header-level data and
                            // user lookups reach the result.
                            return StockTakeCycleERP.MapFromEntity(item, new List<StockTakeCycleMERP>(), new List<StockTakeCycleDERP>(), dbUserList);
                        }).ToList();

                        sqlConnection.Close();
                        // Complete is called only after mapping succeeds; an exception skips it
                        // and the scope is disposed uncompleted.
                        tranScope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failure here the error is logged and the handler returns ServerError.
                await _exceptionLogService.LogExceptionError("GetStockTakeCycleList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                // The exception and the request, with its filled-in dates, are both serialized to
                // JSON for the log.
                return Envelope<GetStockTakeCycleListResponse>.Result.ServerError(ex.Message, false);
            }

            // CurrentPage and TotalRowsPerPage echo the request values, while the totals come from
            // the procedure.
            var response = new GetStockTakeCycleListResponse
            {
                CheckWelroNiaSetup = welroNiaSetups,
                StockTakeCycleList = new PagedList<StockTakeCycleERP>
                {
                    CurrentPage = request.PageNumber,
                    TotalRowsPerPage = request.RowsPerPage,
                    TotalPages = totalPages,
                    TotalRows = totalItems,
                    Items = processStockTakeCycleList
                },
                SyncedDate = DateTime.UtcNow
            };
            return Envelope<GetStockTakeCycleListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            return Envelope<GetStockTakeCycleListResponse>.Result.ServerError(ex.Message, false);
        }
    }
}

/// <summary>
/// PageNumber, RowsPerPage, SearchText and SortBy come from FilterableQuery; the two integer flags
/// default to 0 and go to the procedure unchanged.
/// </summary>
public class GetStockTakeCycleListQuery : FilterableQuery, IRequest<Envelope<GetStockTakeCycleListResponse>>
{
    public string? ConnectionID { get; set; }
    public string? LocationID { get; set; }
    public int IsClosed { get; set; } = 0;
    public int IsSyncedToGalsaRo { get; set; } = 0;
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
}

/// <summary>
/// No rules are defined, so every query passes validation.
/// </summary>
public class GetStockTakeCycleListQueryValidator : AbstractValidator<GetStockTakeCycleListQuery>
{
    public GetStockTakeCycleListQueryValidator()
    {
    }
}
#endregion Get StockTakeCycleList

#region Response

#nullable disable
/// <summary>
/// StockTakeCycleList is initialized so responses built without a list still carry an empty paged
/// list rather than null.
/// </summary>
public class GetStockTakeCycleListResponse
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }

    public DateTime SyncedDate { get; set; }
    public PagedList<StockTakeCycleERP> StockTakeCycleList { get; set; } = new PagedList<StockTakeCycleERP>();
}
#nullable enable
#endregion Response
