/*
 * Serves a request for a connection's stock adjustment types with the same gate as the other list
 * handlers. Setup must exist and a current connection record must be present before a stored
 * procedure is run against the shared database inside a read-committed transaction scope. Each
 * row's type identifier, description, sign text and factor are copied into new objects and
 * returned with the setup result and a UTC timestamp. Query failures are logged and rethrown, and
 * the outer catch converts every exception into a ServerError envelope.
 */
using MediatR;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Transactions;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using JalreTro.AppResources;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    /// <summary>
    /// Handles GetGalsaRoStockAdjustmentTypeListQuery: checks the integration setup, then reads
    /// adjustment types through DYM_GetStockAdjustmentTypeList from the shared database.
    /// </summary>
    public class GetGalsaRoStockAdjustmentTypeListHandler : IRequestHandler<GetGalsaRoStockAdjustmentTypeListQuery, Envelope<GetGalsaRoStockAdjustmentTypeListResponse>>
    {
        /// <summary>
        /// Its setup check decides whether the stored procedure runs at all.
        /// </summary>
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;

        public GetGalsaRoStockAdjustmentTypeListHandler(
            IWelroNiaService welroNiaService,
            ExceptionLogService exceptionLogService,
            Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        public async Task<Envelope<GetGalsaRoStockAdjustmentTypeListResponse>> Handle(GetGalsaRoStockAdjustmentTypeListQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objectHelper = new ObjectHelper();
            try
            {
                // Only the setup check uses the request's ConnectionID; the procedure is keyed by
                // the connection record this call returns.
                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });
                // Without setup the result is still Ok, carrying an empty list and SyncedDate at
                // DateTime's default; CheckWelroNiaSetup tells callers why.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    var noSetupResponse = new GetGalsaRoStockAdjustmentTypeListResponse()
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        StockAdjustmentTypeList = new List<GalsaRoStockAdjustmentType>()
                    };
                    return Envelope<GetGalsaRoStockAdjustmentTypeListResponse>.Result.Ok(noSetupResponse);
                }
                // A set-up integration without a current connection record is answered with
                // BadRequest before any database work.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<GetGalsaRoStockAdjustmentTypeListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                List<GalsaRoStockAdjustmentType> processSATypeList = new List<GalsaRoStockAdjustmentType>();

                // One configured connection string serves every request; only the @ConnectionID
                // value below changes per call.
                var connectString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {
                    // Async flow is enabled because the body awaits inside the scope; without it,
                    // disposing the scope after an await fails. ReadCommitted and the two-minute
                    // limit cover the whole read.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(2)
                    }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var dbConn = new SqlConnection(connectString))
                        {
                            // Opened synchronously inside the scope so the connection enlists in
                            // the ambient transaction.
                            dbConn.Open();
                            string sql = "EXEC DYM_GetStockAdjustmentTypeList @ConnectionID";
                            var parameters = new DynamicParameters();
                            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                            //sets the time taken to give response to 500 seconds
                            IEnumerable<GalsaRoStockAdjustmentType> spResult = await dbConn.QueryAsync<GalsaRoStockAdjustmentType>(sql, parameters, commandTimeout: 500);
                            // Copies each row's four columns into a new object; PlusMinus stays a
                            // string and AdjustmentFactor an int, exactly as Dapper mapped them.
                            processSATypeList = spResult.Select(item => new GalsaRoStockAdjustmentType
                            {
                                // Copying item from SP result to proxyObj
                                AcStockAdjustmentTypeID = item.AcStockAdjustmentTypeID,
                                AcStockAdjustmentTypeDesc = item.AcStockAdjustmentTypeDesc,
                                PlusMinus = item.PlusMinus,
                                AdjustmentFactor = item.AdjustmentFactor
                            }).ToList();
                            dbConn.Close();
                            // Marks the scope to commit; any earlier exception leaves it
                            // incomplete, and disposal rolls back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the serialized exception and request, then rethrows for the outer catch
                    // to turn into ServerError.
                    await _exceptionLogService.LogExceptionError("GetGalsaroStockAdjustmentTypeList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    throw;
                }

                // SyncedDate is stamped in UTC only after a successful read, so it shows when the
                // list was fetched.
                var response = new GetGalsaRoStockAdjustmentTypeListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    StockAdjustmentTypeList = processSATypeList,
                    SyncedDate = System.DateTime.UtcNow,
                };
                return Envelope<GetGalsaRoStockAdjustmentTypeListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Exceptions from the setup check arrive here unlogged; the message of any
                // exception becomes the ServerError text.
                return Envelope<GetGalsaRoStockAdjustmentTypeListResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
}
