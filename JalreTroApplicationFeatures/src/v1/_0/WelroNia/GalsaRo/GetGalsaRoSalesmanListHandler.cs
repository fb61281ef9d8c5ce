/*
 * Serves a request for a connection's salesman list with the same gate as the location handler. It
 * checks setup, requires a connection record, then reads through a stored procedure from the
 * shared database inside a read-committed transaction scope. Each returned row is copied into a
 * new salesman object, and the list is returned with the setup result and a UTC timestamp. Query
 * failures are logged and rethrown, and the outer catch turns exceptions into a ServerError
 * envelope carrying the exception message.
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
    /// Handles GetGalsaRoSalesmanListQuery: checks the integration setup, then reads salesmen
    /// through DYM_GetSalesmanList from the shared database.
    /// </summary>
    public class GetGalsaRoSalesmanListHandler : IRequestHandler<GetGalsaRoSalesmanListQuery, Envelope<GetGalsaRoSalesmanListResponse>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;

        public GetGalsaRoSalesmanListHandler(
            IWelroNiaService welroNiaService,
            ExceptionLogService exceptionLogService,
            Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        public async Task<Envelope<GetGalsaRoSalesmanListResponse>> Handle(GetGalsaRoSalesmanListQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objectHelper = new ObjectHelper();
            try
            {
                // The request's ConnectionID is used only for this check; the procedure below is
                // keyed on the returned connection record.
                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });
                // Without setup the call still succeeds, with an empty list and SyncedDate left at
                // DateTime's default; only CheckWelroNiaSetup shows why.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    var noSetupResponse = new GetGalsaRoSalesmanListResponse()
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        SalesmanList = new List<GalsaRoSalesman>()
                    };
                    return Envelope<GetGalsaRoSalesmanListResponse>.Result.Ok(noSetupResponse);
                }
                // Setup without a current connection record is a client error, returned before the
                // database is opened.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<GetGalsaRoSalesmanListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                List<GalsaRoSalesman> processSList = new List<GalsaRoSalesman>();

                var connectString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {
                    // Async flow is enabled because the body awaits inside the scope; the
                    // connection opened below enlists in this ambient transaction.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(2)
                    }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var dbConn = new SqlConnection(connectString))
                        {
                            // Opens synchronously, unlike the location handler, and blocks the
                            // thread until the connection is ready.
                            dbConn.Open();
                            string sql = "EXEC DYM_GetSalesmanList @ConnectionID";
                            var parameters = new DynamicParameters();
                            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                            //sets the time taken to give response to 500 seconds
                            IEnumerable<GalsaRoSalesman> spResult = await dbConn.QueryAsync<GalsaRoSalesman>(sql, parameters, commandTimeout: 500);
                            // Copies the three mapped columns into new objects; ToList completes
                            // the copy while the connection is still open.
                            processSList = spResult.Select(item => new GalsaRoSalesman
                            {
                                // Copying item from SP result to proxyObj
                                AcSalesmanID = item.AcSalesmanID,
                                AcSalesmanName = item.AcSalesmanName,
                                AcSalesmanGroupID = item.AcSalesmanGroupID,
                            }).ToList();
                            dbConn.Close();
                            // Marks the scope to commit; an exception before this line leaves it
                            // incomplete, so disposal rolls back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs with the serialized request, then rethrows so the outer catch builds
                    // the ServerError envelope.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoSalesmanList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    throw;
                }

                var response = new GetGalsaRoSalesmanListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SalesmanList = processSList,
                    SyncedDate = System.DateTime.UtcNow,
                };
                return Envelope<GetGalsaRoSalesmanListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Exceptions from the setup check reach here without being logged; only query
                // failures were logged above.
                return Envelope<GetGalsaRoSalesmanListResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
}
