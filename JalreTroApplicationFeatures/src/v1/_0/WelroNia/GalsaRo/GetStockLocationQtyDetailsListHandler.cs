/*
 * Lists the per-location quantity rows for one stock item and unit of measure through a MediatR
 * request handler. Handle asks the WelroNia service for the setup state of the request's
 * connection. It answers Ok with an empty list when setup is missing, and BadRequest when there is
 * no current connection. Otherwise it runs DYM_GetStockLocationQtyDetailsList through Dapper on
 * the "MultiTenantSharedDbConnection" database inside a read-committed TransactionScope, and
 * returns every row with a UTC sync time. Database failures are logged before a ServerError is
 * returned; other exceptions become a ServerError without logging.
 */
using MediatR;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Extensions;    
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;   
using Dapper;    
using Microsoft.Data.SqlClient;
using System.Transactions;
     

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetStockLocationQtyDetailsListHandler : IRequestHandler<GetStockLocationQtyDetailsListQuery, Envelope<GetStockLocationQtyDetailsListResponse>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public GetStockLocationQtyDetailsListHandler( IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        /// <summary>
        /// Returns one of four results: Ok when not set up, BadRequest when there is no current
        /// connection, ServerError on any exception, or Ok with the list. Each Ok result carries
        /// the setup check result.
        /// </summary>
        public async Task<Envelope<GetStockLocationQtyDetailsListResponse>> Handle(GetStockLocationQtyDetailsListQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objectHelper = new ObjectHelper(); 
            try
            {
                var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID
                });

                // Not being set up is answered as success, with the response's default empty list
                // and IsStockFound false. SyncedDate is left at its default value.
                if (!checkWelroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<GetStockLocationQtyDetailsListResponse>.Result.Ok(new GetStockLocationQtyDetailsListResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        IsStockFound = false
                    });
                }

                // Without a current connection there is no AcWelroNiaConnectionID to pass to the
                // procedure, so this is a bad request.
                if(checkWelroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<GetStockLocationQtyDetailsListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                } 

                // Starts empty so that a stock item with no location rows returns an empty list
                // rather than null.
                List<GalsaRoStockLocationQtyD> processDList = new List<GalsaRoStockLocationQtyD>();
                bool isStockFound = false;

                //Start - get stock 
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                // Database errors are caught here, logged, and answered as a server error with
                // their message.
                try
                {
                    // AsyncFlowOption.Enabled is needed for the ambient transaction to flow across
                    // the await in QueryAsync. Two limits apply: the scope allows 2 minutes, and
                    // the command timeout below is 500 seconds.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(2) }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var sqlConnection = new SqlConnection(connectionString))
                        {
                            sqlConnection.Open();

                            // The arguments are passed by position, so their order here must match
                            // the procedure's parameter order.
                            var sql = $"EXEC DYM_GetStockLocationQtyDetailsList @ConnectionID, @AcStockID, @AcStockUOMID";
                            var parameters = new DynamicParameters();
                            // Passes the resolved AcWelroNiaConnectionID from the setup check, not
                            // the request's ConnectionID.
                            parameters.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                            parameters.Add("@AcStockID", request.AcStockID, System.Data.DbType.String);
                            parameters.Add("@AcStockUOMID", request.AcStockUOMID, System.Data.DbType.String); 

                            // Dapper maps each result column to the GalsaRoStockLocationQtyD
                            // property of the same name. The transaction argument is null because
                            // the ambient scope applies, and 500 is the command timeout in
                            // seconds.
                            var spResult = await sqlConnection.QueryAsync<GalsaRoStockLocationQtyD>(sql, parameters, null, 500);
                            // Turns the query result into a List so it can be counted and returned
                            // after the connection is closed.
                            processDList = spResult.Select(item => item).ToList();

                            // Set to true if at least one row came back. For example, three
                            // location rows give true, while zero rows leave it false and return
                            // an empty list.
                            if (processDList.Count > 0)
                            {
                                isStockFound = true;
                            }

                            sqlConnection.Close();
                            // Reached only after the query succeeds. An exception before this
                            // point disposes the scope without completing it.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception exSql)
                {
                    // This log entry is labelled "GetGalsaRoStockLocationQtyDetailsList" and
                    // "Handle", and stores the exception and request as JSON.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoStockLocationQtyDetailsList", "Handle", Newtonsoft.Json.JsonConvert.SerializeObject(exSql), Newtonsoft.Json.JsonConvert.SerializeObject(request)); 
                    return Envelope<GetStockLocationQtyDetailsListResponse>.Result.ServerError(exSql.Message, false);
                }

         
 
                // SyncedDate is stamped in UTC when the response is built.
                var response = new GetStockLocationQtyDetailsListResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetup,
                    StockLocationQtyList = processDList,
                    IsStockFound = isStockFound,
                    SyncedDate = DateTime.UtcNow
                };
                return Envelope<GetStockLocationQtyDetailsListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Covers failures in the setup check and any exception thrown while logging in the
                // inner catch. These are returned by message only and are not logged.
                return Envelope<GetStockLocationQtyDetailsListResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
}
