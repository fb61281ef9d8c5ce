/*
 * Answers a MediatR query listing the customers for a sync connection. The handler checks sync
 * setup for the request's ConnectionID and returns Ok with an empty list when sync is not set up.
 * It returns a bad request when no connection record exists. Otherwise, inside a new transaction
 * scope, it runs a stored procedure through Dapper on the shared tenant database and maps rows
 * into GalsaRoCustomer. The result carries the setup response and a UTC SyncedDate.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using Dapper;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using JalreTro.AppResources;
using System.Data;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    /// <summary>
    /// class to Handle
    /// </summary>
    public class GetGalsaRoCustomerListHandler : IRequestHandler<GetGalsaRoCustomerListQuery, Envelope<GetGalsaRoCustomerListResponse>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Provides the connection string named MultiTenantSharedDbConnection on each request.
        /// </summary>
        private readonly IConfiguration _configuration;

        public GetGalsaRoCustomerListHandler(IWelroNiaService welroNiaService,
            ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;

        }

        /// <summary>
        /// Checks the sync setup, then lists the customers for the connection's stored connection
        /// record. A database failure is logged and gives a server error.
        /// </summary>
        public async Task<Envelope<GetGalsaRoCustomerListResponse>> Handle(GetGalsaRoCustomerListQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objectHelper = new ObjectHelper();
            try
            {

                var checkWelroNiaSetupCmd = new CheckWelroNiaSetupCommand();
                checkWelroNiaSetupCmd.ConnectionID = request.ConnectionID;

                // Failures in this call skip the inner try and are caught by the outer catch
                // without logging.
                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(checkWelroNiaSetupCmd);
                // When sync is not set up the result is still Ok, with an empty list and
                // SyncedDate left at DateTime's default.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    var notsetUpResponse = new GetGalsaRoCustomerListResponse();
                    notsetUpResponse.CheckWelroNiaSetup = checkWelroNiaSetupResponse;
                    notsetUpResponse.CustomerList = new List<GalsaRoCustomer>() { };
                    return Envelope<GetGalsaRoCustomerListResponse>.Result.Ok(notsetUpResponse);
                }

                // A setup without a connection record gives a bad request built from the not-found
                // resource.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    string errorMsg = string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection);
                    return Envelope<GetGalsaRoCustomerListResponse>.Result.BadRequest(errorMsg);
                }

                // Replaced by the query rows. An empty result yields an empty list returned as Ok.
                List<GalsaRoCustomer> processSList = new List<GalsaRoCustomer>();

                // If this entry is missing the value is null, Open throws, and the inner catch
                // logs and returns a server error.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                try
                {
                    // A separate ReadCommitted transaction with a two-minute timeout. Async flow
                    // lets the scope survive the await inside it.
                    using (TransactionScope tranScope = new TransactionScope(
                        TransactionScopeOption.RequiresNew,
                        new TransactionOptions()
                        {
                            IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                            Timeout = TimeSpan.FromMinutes(2)
                        },
                        TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var sqlConnection = new SqlConnection(connectionString))
                        {
                            // Opening inside the scope enlists the connection in it by default.
                            sqlConnection.Open();

                            // The procedure takes only the connection; no customer filter comes
                            // from the request.
                            string strQuery = "EXEC DYM_GetCustomerList @ConnectionID";

                            var parameters = new DynamicParameters();

                            // The request's ConnectionID only selects the setup. The procedure
                            // receives the stored record's AcWelroNiaConnectionID.
                            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, DbType.String);

                            // This call uses no explicit transaction and a 500-second command
                            // timeout, and runs as plain text. Columns map onto GalsaRoCustomer
                            // properties by name.
                            var spResult = await sqlConnection.QueryAsync<GalsaRoCustomer>(strQuery, parameters, null, 500, null);

                            processSList = spResult.Select(item => item).ToList();
                            sqlConnection.Close();
                            // Runs only after a successful query. Otherwise the scope is disposed
                            // uncompleted and rolls back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs and returns a server error with the exception message.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoCustomerList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<GetGalsaRoCustomerListResponse>.Result.ServerError(ex.Message);
                }

                var response = new GetGalsaRoCustomerListResponse();
                response.CheckWelroNiaSetup = checkWelroNiaSetupResponse;
                response.CustomerList = processSList;
                // UTC, taken after the query.
                response.SyncedDate = DateTime.UtcNow;

                return Envelope<GetGalsaRoCustomerListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Catches setup-check failures and returns only the exception message, without
                // logging.
                return Envelope<GetGalsaRoCustomerListResponse>.Result.ServerError(ex.Message);
            }
        }
    }

    /// <summary>
    /// class to Query
    /// </summary>
    public class GetGalsaRoCustomerListQuery : IRequest<Envelope<GetGalsaRoCustomerListResponse>>
    {
        /// <summary>
        /// The only input, used to look up the sync setup.
        /// </summary>
        public string ConnectionID { get; set; }
    }

    /// <summary>
    /// class to Response
    /// </summary>
    public class GetGalsaRoCustomerListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public DateTime SyncedDate { get; set; }
        /// <summary>
        /// Initialised so it is never null, even before assignment.
        /// </summary>
        public List<GalsaRoCustomer> CustomerList { get; set; } = new List<GalsaRoCustomer>();
    }

    /// <summary>
    /// class to GalsaRoCustomer
    /// </summary>
    public class GalsaRoCustomer
    {
        public string AcCustomerID { get; set; }
        public string AcCustomerName { get; set; }
        public string AcSalesmanID { get; set; }
        public string AcTermID { get; set; }
        public string AcCusGroupID { get; set; }
        public string AcCusUDGroupID { get; set; }
        public string AcCurrencyID { get; set; }
        /// <summary>
        /// Starts at 0, so a result without this column leaves the rate at 0.
        /// </summary>
        private decimal _CurrencyRate = 0;
        public decimal CurrencyRate { get { return _CurrencyRate; } set { _CurrencyRate = value; } }
        public string BillingAddress1 { get; set; }
        public string BillingAddress2 { get; set; }
        public string BillingAddress3 { get; set; }
        public string BillingAddress4 { get; set; }
        public string BillingTel1 { get; set; }
        public string BillingTel2 { get; set; }
        public string BillingFax1 { get; set; }
        public string BillingContact1 { get; set; }
        public string BillingContact2 { get; set; }
    }
}
