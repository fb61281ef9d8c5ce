/*
 * Answers a MediatR query listing a customer's sales order headers. The handler checks sync setup
 * for the request's connection and returns an Ok envelope with an empty list when sync is not set
 * up. It returns a bad request when no connection record exists. Otherwise it runs a stored
 * procedure on the shared tenant database through Dapper. Unlike the line-item query, a database
 * failure here is logged and rethrown, so the outer catch produces the server error.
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
    public class GetGalsaRoCusSalesOrderMListHandler : IRequestHandler<GetGalsaRoCusSalesOrderMListQuery, Envelope<GetGalsaRoCusSalesOrderMListResponse>>
    {
        /// <summary>
        /// Injected dependencies, assigned once in the constructor and shared by every call to
        /// Handle.
        /// </summary>
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public GetGalsaRoCusSalesOrderMListHandler(IWelroNiaService welroNiaService,
            ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;

        }

        /// <summary>
        /// Checks the sync setup, then lists a customer's sales orders through a stored procedure.
        /// A query failure is logged and answered with a server error.
        /// </summary>
        public async Task<Envelope<GetGalsaRoCusSalesOrderMListResponse>> Handle(GetGalsaRoCusSalesOrderMListQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objectHelper = new ObjectHelper();
            try
            {

                var checkWelroNiaSetupCmd = new CheckWelroNiaSetupCommand();
                checkWelroNiaSetupCmd.ConnectionID = request.ConnectionID;

                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(checkWelroNiaSetupCmd);
                // Not being set up is not treated as an error. The envelope is Ok, the list is
                // empty and SyncedDate keeps DateTime's default value.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    var notsetUpResponse = new GetGalsaRoCusSalesOrderMListResponse();
                    notsetUpResponse.CheckWelroNiaSetup = checkWelroNiaSetupResponse;
                    notsetUpResponse.CusSOMList = new List<GalsaRoCusSOM>() { };
                    return Envelope<GetGalsaRoCusSalesOrderMListResponse>.Result.Ok(notsetUpResponse);
                }

                // A missing connection record is reported as a bad request, using the resource's
                // not-found message.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    string errorMsg = string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection);
                    return Envelope<GetGalsaRoCusSalesOrderMListResponse>.Result.BadRequest(errorMsg);
                }

                // Overwritten by the query result. No rows means an empty list inside an Ok
                // envelope.
                List<GalsaRoCusSOM> processCSOMList = new List<GalsaRoCusSOM>();

                // A missing connection-string entry yields null, so Open fails and the failure
                // goes through the log-and-rethrow path.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                try
                {
                    // A fresh ReadCommitted transaction with a two-minute limit. Async flow is
                    // enabled because the query is awaited inside the scope.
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
                            // Opening within the scope enlists the connection in that transaction
                            // by default.
                            sqlConnection.Open();

                            // The placeholders are bound by name to the DynamicParameters below.
                            string strQuery = "EXEC DYM_GetCusSalesOrderMList @ConnectionID, @CustomerID";

                            var parameters = new DynamicParameters();

                            // Uses the connection ID from the stored record returned by the setup
                            // check.
                            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                            // The caller's CustomerID goes to the procedure unchanged; the
                            // validator only ensures it is not empty.
                            parameters.Add("@CustomerID", request.CustomerID, DbType.String);

                            // Here 500 is the command timeout in seconds, and the transaction
                            // comes from the ambient scope. Rows map onto GalsaRoCusSOM by column
                            // name.
                            var spResult = await sqlConnection.QueryAsync<GalsaRoCusSOM>(strQuery, parameters, null, 500, null);

                            processCSOMList = spResult.Select(item => item).ToList();
                            sqlConnection.Close();
                            // Skipped when the query throws, so disposing the scope rolls the
                            // transaction back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Rethrown after logging so the outer handler answers with a server error.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoCusSOMList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    throw;
                }

                var response = new GetGalsaRoCusSalesOrderMListResponse();
                response.CheckWelroNiaSetup = checkWelroNiaSetupResponse;
                // Holds the rows exactly as returned, in the procedure's order.
                response.CusSOMList = processCSOMList;
                // UTC time of this response.
                response.SyncedDate = DateTime.UtcNow;

                return Envelope<GetGalsaRoCusSalesOrderMListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Errors from the setup check or the query reach here. Only the message text is
                // returned.
                return Envelope<GetGalsaRoCusSalesOrderMListResponse>.Result.ServerError(ex.Message);
            }
        }
    }

    /// <summary>
    /// class to Query
    /// </summary>
    public class GetGalsaRoCusSalesOrderMListQuery : IRequest<Envelope<GetGalsaRoCusSalesOrderMListResponse>>
    {
        /// <summary>
        /// Used only for the setup lookup.
        /// </summary>
        public string ConnectionID { get; set; }
        public string CustomerID { get; set; }
    }

    /// <summary>
    /// class to Response
    /// </summary>
    public class GetGalsaRoCusSalesOrderMListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public DateTime SyncedDate { get; set; }
        /// <summary>
        /// Non-null by default; the handler replaces it on both Ok paths.
        /// </summary>
        public List<GalsaRoCusSOM> CusSOMList { get; set; } = new List<GalsaRoCusSOM>();
    }

    /// <summary>
    /// class to GalsaRoCusSOM
    /// </summary>
    public class GalsaRoCusSOM
    {
        /// <summary>
        /// Header ID; it has the same name as the line-item query's input.
        /// </summary>
        public string AcCusSalesOrderMID { get; set; }
        public DateTime DocumentDate { get; set; }
        public string RefDocumentNo { get; set; }
        public string AcCustomerID { get; set; }
        public string AcCustomerName { get; set; }
        public string AcSalesmanID { get; set; }
        public string AcSalesmanName { get; set; }
        public string AcLocationID { get; set; }
        public string DocumentMID { get; set; }
    }

    /// <summary>
    /// class to Validate Request
    /// </summary>
    public class GetGalsaRoCusSalesOrderMListQueryValidator : AbstractValidator<GetGalsaRoCusSalesOrderMListQuery>
    {
        public GetGalsaRoCusSalesOrderMListQueryValidator()
        {
            // NotEmpty fails on null, empty or whitespace. With Stop cascade, the chain ends at
            // the first failure.
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
            // The inner string.Format has no arguments to insert, so the outer template receives
            // General_Customer's text.
            RuleFor(v => v.CustomerID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Customer)));

        }
    }
}
