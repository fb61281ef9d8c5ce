/*
 * Returns one page of supplier purchase order headers. The page comes from the stored procedure
 * WelroNia_GetPurchaseOrderList, run through Dapper on the configured shared connection string
 * rather than through the EF context. The setup and connection checks come first, and a missing
 * setup returns Ok with only the setup status. Each returned row is mapped without details and
 * wrapped in a PagedList, with the totals read from the rows themselves and SyncedDate stamped in
 * UTC. A failure of the stored-procedure call is logged through ExceptionLogService before a
 * ServerError is returned; a failure outside that block is returned as a ServerError without being
 * logged.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Data.SqlClient;
using Dapper;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Common.Helpers;
using JalreTro.Domain.Entities.Identity;
using JalreTro.AppResources;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;
public class GetSupPurchaseOrderListHandler : IRequestHandler<GetSupPurchaseOrderListQuery, Envelope<GetSupPurchaseOrderListResponse>>
{
    IWelroNiaService _welroNiaService;
    IApplicationDbContext _dbContext;
    ExceptionLogService _exceptionLogService;
    IConfiguration _configuration;

    public GetSupPurchaseOrderListHandler(
        IWelroNiaService welroNiaService, 
        IApplicationDbContext dbContext, 
        ExceptionLogService exceptionLogService,
        IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _dbContext = dbContext;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    public async Task<Envelope<GetSupPurchaseOrderListResponse>> Handle(GetSupPurchaseOrderListQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper objectHelper = new ObjectHelper();

        try
        {
            // Setup | Get Connection
            var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new() { ConnectionID = request.ConnectionID });
            if (!checkWelroNiaSetup.IsWelroNiaSetup)
            {
                return Envelope<GetSupPurchaseOrderListResponse>.Result.Ok(
                    new GetSupPurchaseOrderListResponse { CheckWelroNiaSetup = checkWelroNiaSetup }
                );
            }

            // The connection must resolve only when the request names one. With no ConnectionID
            // the handler goes on without a current connection, and @ConnectionID is sent as an
            // empty string.
            if (!String.IsNullOrEmpty(request.ConnectionID))
            {
                if (checkWelroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<GetSupPurchaseOrderListResponse>.Result.BadRequest(String.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }
            }

            // GET: SQL Direct DB Query | Spec: https://www.learndapper.com/query/returning-identity
            var dbUserList = await _dbContext.Users.ToListAsync();
            // These defaults are used only when the procedure returns no rows: totals of 0 and an
            // empty list.
            int totalItems = 0;
            int totalPages = 0;
            var processSupPurchaseOrderList = new List<SupPurchaseOrderERP>();

            // The procedure runs against the database named by this connection string, which is
            // separate from the _dbContext used for the users.
            string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

            try
            {
                TransactionOptions transOptions = new TransactionOptions
                {
                    IsolationLevel = IsolationLevel.ReadCommitted,
                    Timeout = TimeSpan.FromMinutes(2)
                };

                // The scope uses ReadCommitted isolation and a 2-minute timeout. Async flow is
                // enabled so the ambient transaction follows the continuation after the await on
                // QueryAsync; without it the scope would not carry across that await.
                using (var tranScope = new TransactionScope(TransactionScopeOption.Required, transOptions, TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (var sqlConnection = new SqlConnection(connectionString))
                    {
                        // The connection is opened inside the scope so it enlists in the ambient
                        // transaction.
                        sqlConnection.Open();

                        // The EXEC passes its parameters by position, so their order here must
                        // match the procedure's declared parameter order.
                        string sql = "EXEC WelroNia_GetPurchaseOrderList @PageNumber, @PagePerRow, @SearchText, @ConnectionID, @LocationID, @SortBy, @IsSyncedToGalsaRo, @StartDate, @EndDate";

                        var parameters = new DynamicParameters();
                        parameters.Add("@PageNumber", request.PageNumber);
                        parameters.Add("@PagePerRow", request.RowsPerPage);
                        // A null SearchText or SortBy is sent as an empty string, while LocationID
                        // is passed as given and may be null.
                        parameters.Add("@SearchText", request.SearchText ?? "");
                        parameters.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection?.AcWelroNiaConnectionID ?? "", System.Data.DbType.String);
                        parameters.Add("@LocationID", request.LocationID, System.Data.DbType.String);
                        parameters.Add("@SortBy", request.SortBy ?? "", System.Data.DbType.String);
                        parameters.Add("@IsSyncedToGalsaRo", request.IsSyncedToGalsaRo);
                        parameters.Add("@StartDate", request.StartDate);
                        parameters.Add("@EndDate", request.EndDate);

                        // commandTimeout is in seconds, so the command may wait up to 500 seconds,
                        // but the enclosing scope times out after 2 minutes.
                        var spResult = await sqlConnection.QueryAsync<AcWelroNiaSupPurchaseOrderM>(sql, parameters, commandTimeout: 500);

                        // Every row carries the same totals, so both are read from the first row;
                        // an empty result gives TotalItems 0 and TotalPages 0.
                        totalItems = spResult.FirstOrDefault()?.TotalItems ?? 0; // total rows in DB
                        totalPages = spResult.FirstOrDefault()?.TotalPages ?? 0; // total pages can offer
                        // Each header is mapped with an empty detail list and stock-department
                        // control off, so list items hold header data only.
                        processSupPurchaseOrderList = spResult.Select(item => SupPurchaseOrderERP.MapFromEntity(item, new List<AcWelroNiaSupPurchaseOrderD>(), dbUserList!, false)).ToList();
                        
                        sqlConnection.Close();

                        // Complete marks the scope to commit when it is disposed; if an exception
                        // skips this call, disposal rolls the transaction back.
                        tranScope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                // A query failure is logged and returned as a server error.
                await _exceptionLogService.LogExceptionError("GetSupPurchaseOrderList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                // The log call records the serialized exception and the serialized request before
                // the error is returned.
                return Envelope<GetSupPurchaseOrderListResponse>.Result.ServerError(ex.Message, false);
            }

            #region Response
            // Response
            var response = new GetSupPurchaseOrderListResponse
            {
                CheckWelroNiaSetup = checkWelroNiaSetup,
                SupPurchaseOrderList = new PagedList<SupPurchaseOrderERP>
                {
                    CurrentPage = request.PageNumber,
                    TotalRowsPerPage = request.RowsPerPage,

                    TotalPages = totalPages,
                    TotalRows = totalItems,
                    Items = processSupPurchaseOrderList
                },
                SyncedDate = DateTime.UtcNow
            };

            return Envelope<GetSupPurchaseOrderListResponse>.Result.Ok(response);
            #endregion
            
        }
        catch (Exception ex)
        {
            // Failures before the query block, such as the setup call or loading the users, reach
            // this handler-wide catch and are not logged.
            return Envelope<GetSupPurchaseOrderListResponse>.Result.ServerError(ex.Message, false);
        }

    }
}
