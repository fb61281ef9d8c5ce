/*
 * Reads each supplier of one connection, with its term, currency, rate and group fields, through a
 * stored procedure on the shared multi-tenant database. The setup result from IWelroNiaService
 * decides whether the read happens at all and supplies the connection ID passed to the procedure.
 * The read runs in a read-committed TransactionScope that the SQL connection joins. The two try
 * blocks nest, so the inner catch logs only errors from the database step. The validator requires
 * ConnectionID only.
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
    /// Returns the suppliers of one WelroNia connection from the shared multi-tenant database,
    /// together with the setup result and a UTC sync time.
    /// </summary>
    public class GetGalsaRoSupplierListHandler : IRequestHandler<GetGalsaRoSupplierListQuery, Envelope<GetGalsaRoSupplierListResponse>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Supplies the MultiTenantSharedDbConnection connection string for the read.
        /// </summary>
        private readonly IConfiguration _configuration;
        public GetGalsaRoSupplierListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }
        public async Task<Envelope<GetGalsaRoSupplierListResponse>> Handle(GetGalsaRoSupplierListQuery request, CancellationToken cancellationToken)
        {
            var objectHelper = new ObjectHelper();
            try
            {
                // An exception here bypasses the inner catch, so it reaches the outer catch
                // without being logged.
                CheckWelroNiaSetupResponse xwelroNiaResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID
                });
                if (xwelroNiaResponse.IsWelroNiaSetup == false)
                {
                    // SyncedDate is not set on this path, so it stays DateTime.MinValue, the
                    // default.
                    return Envelope<GetGalsaRoSupplierListResponse>.Result.Ok(new GetGalsaRoSupplierListResponse
                    {
                        CheckWelroNiaSetup = xwelroNiaResponse,
                        SupplierList = new List<GalsaRoSupplier>()
                    });
                }
                // Checked only after the setup check, so a connection that is not set up returns
                // Ok rather than BadRequest even when CurrentConnection is null.
                if (xwelroNiaResponse.CurrentConnection == null)
                {
                    return Envelope<GetGalsaRoSupplierListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                var processSList = new List<GalsaRoSupplier>();
                // The connection string comes from configuration, and the @ConnectionID parameter
                // below narrows the read to one tenant.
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
                            // transaction, so the read runs at ReadCommitted.
                            sqlConnection.Open();
                            string query = "EXEC DYM_GetSupplierList @ConnectionID";
                            var parameters = new DynamicParameters();
                            // The procedure receives the stored AcWelroNiaConnectionID from the
                            // setup result, not the request's ConnectionID.
                            parameters.Add("@ConnectionID", xwelroNiaResponse.CurrentConnection.AcWelroNiaConnectionID, dbType: System.Data.DbType.String);
                            
                            // Dapper buffers all rows by default and maps columns to
                            // GalsaRoSupplier properties by name.
                            var spResult = await sqlConnection.QueryAsync<GalsaRoSupplier>(query, parameters, commandTimeout: 500);
                            processSList = spResult.Select(item => item).ToList();
                            sqlConnection.Close();
                            // Complete lets the scope commit on dispose. An exception before this
                            // point leaves the scope uncompleted, so it rolls back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception xex)
                {
                    // Read errors are logged and rethrown, so the caller gets a server error
                    // rather than an empty supplier list.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoSupplierList", "Handle", JsonConvert.SerializeObject(xex), JsonConvert.SerializeObject(request));
                    // If the log call above throws, this line is not reached, and the outer catch
                    // reports the logging error instead.
                    throw;
                }

                // SyncedDate is taken after the read has finished, in UTC.
                var response = new GetGalsaRoSupplierListResponse()
                {
                    CheckWelroNiaSetup = xwelroNiaResponse,
                    SupplierList = processSList,
                    SyncedDate = DateTime.UtcNow,
                };
                return Envelope<GetGalsaRoSupplierListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Failures, such as in the setup check or the read, become a server error
                // whose message is not shown.
                return Envelope<GetGalsaRoSupplierListResponse>.Result.ServerError(ex.Message, IsShowContactSupport: false);
            }
        }
    }
    public class GetGalsaRoSupplierListQuery : IRequest<Envelope<GetGalsaRoSupplierListResponse>>
    {
        /// <summary>
        /// The only input. It goes to CheckWelroNiaSetup, not to the procedure.
        /// </summary>
        public string ConnectionID { get; set; }
    }
    public class GetGalsaRoSupplierListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        /// <summary>
        /// Initialised so a newly constructed response starts with an empty list rather than null.
        /// </summary>
        public List<GalsaRoSupplier> SupplierList { get; set; } = new List<GalsaRoSupplier>();
        public DateTime SyncedDate { get; set; }
    }
    /// <summary>
    /// Row shape for the procedure's result. Dapper fills the properties whose names match result
    /// columns.
    /// </summary>
    public class GalsaRoSupplier
    {
        public string AcSupplierID { get; set; }
        public string AcSupplierName { get; set; }
        public string AcTermID { get; set; }
        public string AcCurrencyID { get; set; }
        /// <summary>
        /// Keeps 0 when the result has no CurrencyRate column.
        /// </summary>
        public decimal CurrencyRate { get; set; } = 0m;
        public string AcSupGroupID { get; set; }
        public string AcSupUDGroupID { get; set; }
    }

    public class GetGalsaRoSupplierListQueryValidator : AbstractValidator<GetGalsaRoSupplierListQuery>
    {
        public GetGalsaRoSupplierListQueryValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only strings. The message places
            // WelroNia_ConnectionID, formatted with " ID", into Item_IsRequired.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
                    .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
        }
    }
}
