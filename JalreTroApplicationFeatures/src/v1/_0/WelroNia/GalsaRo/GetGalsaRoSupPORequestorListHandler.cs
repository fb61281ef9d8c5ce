/*
 * Reads the purchase-order requestors for one connection through a single-parameter stored
 * procedure on the shared multi-tenant database. IWelroNiaService supplies both the setup state
 * and the stored connection ID that the procedure is called with. The read runs inside a
 * read-committed TransactionScope, and the SQL connection joins its ambient transaction. A failed
 * read is logged and answered from the inner catch itself, while the outer catch covers failures
 * outside it, such as the setup check.
 */
using Dapper;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{    
    /// <summary>
    /// Returns the purchase-order requestors of one WelroNia connection. The steps are a setup
    /// check, a connection check, a read from the shared database, then an Ok stamped in UTC.
    /// </summary>
    public class GetGalsaRoSupPORequestorListHandler : IRequestHandler<GetGalsaRoSupPORequestorListQuery, Envelope<GetGalsaRoSupPORequestorListResponse>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Supplies the MultiTenantSharedDbConnection connection string for the read.
        /// </summary>
        private readonly IConfiguration _configuration;
        public GetGalsaRoSupPORequestorListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }
        public async Task<Envelope<GetGalsaRoSupPORequestorListResponse>> Handle(GetGalsaRoSupPORequestorListQuery request, CancellationToken cancellationToken)
        {
            var objectHelper = new ObjectHelper();
            try
            {
                // An exception here skips the inner catch, so it is not logged and goes to the
                // outer catch.
                CheckWelroNiaSetupResponse xwelroNiaResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID
                });
                // If the connection is not set up, the caller gets Ok with an empty list, so an
                // empty list alone does not mean there are no requestors. Check CheckWelroNiaSetup
                // first.
                if (xwelroNiaResponse.IsWelroNiaSetup == false)
                {
                    // SyncedDate is not set here, so it keeps default(DateTime), which is
                    // DateTime.MinValue.
                    return Envelope<GetGalsaRoSupPORequestorListResponse>.Result.Ok(new GetGalsaRoSupPORequestorListResponse
                    {
                        CheckWelroNiaSetup = xwelroNiaResponse,
                        SupPORequestorList = new List<GalsaRoSupPORequestor>()
                    });
                }
                // Runs only for a set-up connection, so a connection that is not set up never
                // reaches this BadRequest, even with a null CurrentConnection.
                if (xwelroNiaResponse.CurrentConnection == null)
                {
                    return Envelope<GetGalsaRoSupPORequestorListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                var processSPORList = new List<GalsaRoSupPORequestor>();
                // The connection string comes from configuration, and the @ConnectionID parameter
                // below selects the tenant's rows.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {
                    // Async flow is enabled so the ambient transaction follows the await below;
                    // without it, disposing the scope after the await would throw. The scope
                    // allows 2 minutes, while the command may run up to 500 seconds.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = System.TimeSpan.FromMinutes(2),
                    }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var sqlConnection = new SqlConnection(connectionString))
                        {
                            // Opening the connection inside the scope enlists it in the ambient
                            // transaction.
                            sqlConnection.Open();
                            string query = "EXEC DYM_GetSupPORequestorList @ConnectionID";
                            var parameters = new DynamicParameters();
                            // The procedure gets the stored AcWelroNiaConnectionID from the setup
                            // result, not the request's ConnectionID.
                            parameters.Add("@ConnectionID", xwelroNiaResponse.CurrentConnection.AcWelroNiaConnectionID, dbType: System.Data.DbType.String);

                            // Dapper buffers all rows by default and maps columns to
                            // GalsaRoSupPORequestor properties by name.
                            var spResult = await sqlConnection.QueryAsync<GalsaRoSupPORequestor>(query, parameters, commandTimeout: 500);
                            processSPORList = spResult.Select(item => item).ToList();
                            sqlConnection.Close();
                            // Complete lets the scope commit on dispose. An exception before it
                            // leaves the scope uncompleted, so it rolls back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception xex)
                {
                    // A failed read is logged with the serialized exception and request. The
                    // handler then returns a server error without the contact-support prompt.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoSupPORequestorList", "Handle", JsonConvert.SerializeObject(xex), JsonConvert.SerializeObject(request));
                    // The early return skips building the normal response, so no SyncedDate or
                    // requestor list is sent with the error.
                    return Envelope<GetGalsaRoSupPORequestorListResponse>.Result.ServerError(xex.Message, IsShowContactSupport: false);
                }

                // SyncedDate is stamped in UTC after the read has finished.
                var response = new GetGalsaRoSupPORequestorListResponse()
                {
                    CheckWelroNiaSetup = xwelroNiaResponse,
                    SupPORequestorList = processSPORList,
                    SyncedDate = DateTime.UtcNow,
                };
                return Envelope<GetGalsaRoSupPORequestorListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Reached for failures outside the inner try, such as an exception from
                // CheckWelroNiaSetup, and also when the logging call inside the inner catch
                // throws.
                return Envelope<GetGalsaRoSupPORequestorListResponse>.Result.ServerError(ex.Message, IsShowContactSupport: false);
            }
        }
    }
    public class GetGalsaRoSupPORequestorListQuery : IRequest<Envelope<GetGalsaRoSupPORequestorListResponse>>
    {
        /// <summary>
        /// The only input. It goes to CheckWelroNiaSetup, not to the procedure.
        /// </summary>
        public string ConnectionID { get; set; }
    }
    public class GetGalsaRoSupPORequestorListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        /// <summary>
        /// Initialised so a newly constructed response starts with an empty list rather than null.
        /// </summary>
        public List<GalsaRoSupPORequestor> SupPORequestorList { get; set; } = new List<GalsaRoSupPORequestor>();
        public DateTime SyncedDate { get; set; }
    }
    /// <summary>
    /// Row shape for the procedure's result. Dapper fills the properties whose names match result
    /// columns.
    /// </summary>
    public class GalsaRoSupPORequestor
    {
        public string AcSupPORequestorID { get; set; }
        public string AcSupPORequestorDesc { get; set; }
        public string AcSupPORequestorGroupID { get; set; }
    }
}
