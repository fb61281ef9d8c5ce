/*
 * Serves a request for a connection's location list. The integration service first checks setup
 * for the request's connection; only when setup exists and a current connection record is present
 * does the handler open the shared database and run a stored procedure keyed by that record. Rows
 * come back through Dapper, are copied into new location objects, and are returned in an Ok
 * envelope together with the setup result and a UTC timestamp. A missing connection record yields
 * BadRequest, and exceptions are logged and reported as ServerError envelopes.
 */
using MediatR;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Transactions;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using System.Threading.Tasks;
namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    /// <summary>
    /// Handles GetGalsaRoLocationListQuery: checks the integration setup for the request's
    /// connection, then reads locations through DYM_GetLocationList from the shared database.
    /// </summary>
    public class GetGalsaRoLocationListHandler : IRequestHandler<GetGalsaRoLocationListQuery, Envelope<GetGalsaRoLocationListResponse>>
    {
        /// <summary>
        /// Supplies CheckWelroNiaSetup, whose result decides whether the database is queried at
        /// all.
        /// </summary>
        private readonly IWelroNiaService _welroNiaService;
        /// <summary>
        /// Receives the serialized exception and request whenever either catch block fires.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;

        public GetGalsaRoLocationListHandler(
            IWelroNiaService welroNiaService,
            ExceptionLogService exceptionLogService,
            Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        /// <summary>
        /// Runs in a fixed order: setup check, connection-record check, query, then response
        /// building. Each earlier step can end the call with its own envelope before the database
        /// is touched.
        /// </summary>
        public async Task<Envelope<GetGalsaRoLocationListResponse>> Handle(GetGalsaRoLocationListQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objectHelper = new ObjectHelper();
            try
            {
                // The request's ConnectionID is used only here; the query below keys on the
                // connection record this check returns.
                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });
                // When the integration is not set up this is still Ok, with an empty list and
                // SyncedDate left at DateTime's default; callers tell the cases apart through
                // CheckWelroNiaSetup.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    var noSetupResponse = new GetGalsaRoLocationListResponse()
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        LocationList = new List<GalsaRoLocation>()
                    };
                    return Envelope<GetGalsaRoLocationListResponse>.Result.Ok(noSetupResponse);
                }
                // Reached only when setup exists. A set-up integration with no current connection
                // record is treated as a client error, with the not-found text formatted around
                // the database-connection label.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<GetGalsaRoLocationListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                List<GalsaRoLocation> processSList = new List<GalsaRoLocation>();

                // The same configured connection string serves every request; only the
                // @ConnectionID value passed below differs between calls.
                var connectString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {
                    // Async flow must be enabled because the body awaits inside the scope. Without
                    // it the ambient transaction would not follow the continuation, and disposing
                    // the scope on another thread throws. ReadCommitted and the two-minute limit
                    // apply to the whole scope.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new System.Transactions.TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(2)
                    }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var dbConn = new SqlConnection(connectString))
                        {
                            // Opening inside the scope lets the connection enlist in the ambient
                            // transaction.
                            await dbConn.OpenAsync();
                            string sql = "EXEC DYM_GetLocationList @ConnectionID";
                            var parameters = new DynamicParameters();
                            // Passes the stored connection's AcWelroNiaConnectionID, not
                            // request.ConnectionID.
                            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                            //sets the time taken to give response to 500 seconds
                            IEnumerable<GalsaRoLocation> spResult = await dbConn.QueryAsync<GalsaRoLocation>(sql, parameters, commandTimeout: 500);
                            // Copies all thirteen mapped properties of each row into a new object;
                            // ToList completes the copy before the connection closes.
                            processSList = spResult.Select(item => new GalsaRoLocation
                            {
                                // Copying item from SP result to proxyObj
                                AcLocationID = item.AcLocationID,
                                AcLocationName = item.AcLocationName,
                                AcCompanyID = item.AcCompanyID,
                                Address1 = item.Address1,
                                Address2 = item.Address2,
                                Address3 = item.Address3,
                                Address4 = item.Address4,
                                Phone1 = item.Phone1,
                                Phone2 = item.Phone2,
                                Fax = item.Fax,
                                Contact1 = item.Contact1,
                                Contact2 = item.Contact2,
                                Attention = item.Attention,
                            }).ToList();
                            await dbConn.CloseAsync();
                            // Marks the scope to commit; if anything above throws first, disposing
                            // the scope rolls the transaction back instead.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Query failures are logged and answered here with ServerError, so they reach
                    // the outer catch only if logging itself throws.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoLocationList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<GetGalsaRoLocationListResponse>.Result.ServerError(ex.Message, false);
                }

                // SyncedDate is stamped in UTC after the query finishes, so it records when the
                // list was read, not when the request arrived.
                var response = new GetGalsaRoLocationListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    LocationList = processSList,
                    SyncedDate = DateTime.UtcNow,
                };
                return Envelope<GetGalsaRoLocationListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Catches failures outside the query block, such as from the setup check, logged
                // under the same names as query failures.
                await _exceptionLogService.LogExceptionError("GetGalsaRoLocationList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<GetGalsaRoLocationListResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
}
