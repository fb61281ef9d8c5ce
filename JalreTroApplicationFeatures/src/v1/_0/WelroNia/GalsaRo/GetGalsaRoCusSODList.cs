/*
 * Answers a MediatR query for the line items of one customer sales order. The handler first asks
 * IWelroNiaService whether sync is set up for the request's connection. It returns early when sync
 * is not set up or when no connection record comes back. Otherwise it runs a stored procedure on
 * the shared tenant database through Dapper and maps each row into GalsaRoCusSOD. The rows and the
 * setup result go back in an Envelope with a UTC SyncedDate, and the validator at the end requires
 * both request IDs to be non-empty.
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
    public class GetGalsaRoCusSalesOrderDListHandler : IRequestHandler<GetGalsaRoCusSalesOrderDListQuery, Envelope<GetGalsaRoCusSalesOrderDListResponse>>
    {
        /// <summary>
        /// Set once by the constructor from injected services; the handler keeps no other
        /// per-request state in fields.
        /// </summary>
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Supplies the shared database's connection string, which is read again on every request.
        /// </summary>
        private readonly IConfiguration _configuration;

        public GetGalsaRoCusSalesOrderDListHandler(IWelroNiaService welroNiaService,
            ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;

        }

        /// <summary>
        /// Checks the sync setup for the connection, then reads the lines of one sales order
        /// through a stored procedure. A database failure is logged and returned as a server
        /// error.
        /// </summary>
        public async Task<Envelope<GetGalsaRoCusSalesOrderDListResponse>> Handle(GetGalsaRoCusSalesOrderDListQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objectHelper = new ObjectHelper();
            try
            {

                // The setup check is keyed by the caller's ConnectionID. Its response carries both
                // the setup flag and the stored connection record used by the query below.
                var checkWelroNiaSetupCmd = new CheckWelroNiaSetupCommand();
                checkWelroNiaSetupCmd.ConnectionID = request.ConnectionID;

                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(checkWelroNiaSetupCmd);
                // When sync is not set up the result is still Ok, with an empty list and
                // SyncedDate left at its default. Callers must read CheckWelroNiaSetup, not the
                // status, to tell this case apart.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    var notsetUpResponse = new GetGalsaRoCusSalesOrderDListResponse();
                    notsetUpResponse.CheckWelroNiaSetup = checkWelroNiaSetupResponse;
                    notsetUpResponse.CusSODList = new List<GalsaRoCusSOD>() { };
                    return Envelope<GetGalsaRoCusSalesOrderDListResponse>.Result.Ok(notsetUpResponse);
                }

                // Setup can pass yet return no connection record. This is answered as a client
                // error, with the Item_NotFound template filled with the connection label.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    string errorMsg = string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection);
                    return Envelope<GetGalsaRoCusSalesOrderDListResponse>.Result.BadRequest(errorMsg);
                }

                // Replaced by the query result. An empty result set gives an empty list, which is
                // still returned as Ok.
                List<GalsaRoCusSOD> processSPODList = new List<GalsaRoCusSOD>();

                // Looked up by name under ConnectionStrings. If the name is absent the value is
                // null, and Open below then throws inside the inner try, which logs it.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                try
                {
                    // RequiresNew keeps this read out of any caller's ambient transaction,
                    // ReadCommitted reads only committed rows, and the scope aborts after two
                    // minutes. Async flow must be enabled because an await runs inside the scope;
                    // without it, disposing the scope after the await fails.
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
                            // Opening inside the scope enlists the connection in the new
                            // transaction, which is SqlClient's default behaviour.
                            sqlConnection.Open();

                            // Sent as command text rather than as a stored-procedure command type;
                            // Dapper binds the named parameters to these placeholders.
                            string strQuery = "EXEC DYM_GetCusSalesOrderDList @ConnectionID, @AcCusSalesOrderMID";

                            var parameters = new DynamicParameters();

                            // The procedure receives the stored record's connection ID, not the
                            // raw request value.
                            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                            parameters.Add("@AcCusSalesOrderMID", request.AcCusSalesOrderMID, DbType.String);

                            // Positional arguments mean no explicit transaction (the ambient scope
                            // applies), a 500-second command timeout and the default text command
                            // type. Columns map onto GalsaRoCusSOD properties by name.
                            var spResult = await sqlConnection.QueryAsync<GalsaRoCusSOD>(strQuery, parameters, null, 500, null);

                            processSPODList = spResult.Select(item => item).ToList();
                            sqlConnection.Close();
                            // Reached only after the query succeeds. If anything above throws, the
                            // scope is disposed without Complete and the transaction rolls back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the exception and the request as JSON, then returns a server error.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoCusSODList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<GetGalsaRoCusSalesOrderDListResponse>.Result.ServerError(ex.Message);
                }

                var response = new GetGalsaRoCusSalesOrderDListResponse();
                response.CheckWelroNiaSetup = checkWelroNiaSetupResponse;
                response.CusSODList = processSPODList;
                // Taken in UTC after the query.
                response.SyncedDate = DateTime.UtcNow;

                return Envelope<GetGalsaRoCusSalesOrderDListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Reached by failures outside the inner try, such as the setup check. These return
                // only the message and are not logged.
                return Envelope<GetGalsaRoCusSalesOrderDListResponse>.Result.ServerError(ex.Message);
            }
        }
    }

    /// <summary>
    /// class to Query
    /// </summary>
    public class GetGalsaRoCusSalesOrderDListQuery : IRequest<Envelope<GetGalsaRoCusSalesOrderDListResponse>>
    {
        /// <summary>
        /// Selects the sync setup; the procedure gets the stored connection ID instead.
        /// </summary>
        public string ConnectionID { get; set; }
        public string AcCusSalesOrderMID { get; set; }
    }

    /// <summary>
    /// class to Response
    /// </summary>
    public class GetGalsaRoCusSalesOrderDListResponse
    {
        /// <summary>
        /// Set on both Ok paths, so callers can read IsWelroNiaSetup from it.
        /// </summary>
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public DateTime SyncedDate { get; set; }
        /// <summary>
        /// Initialised here so the list is non-null even before the handler assigns it.
        /// </summary>
        public List<GalsaRoCusSOD> CusSODList { get; set; } = new List<GalsaRoCusSOD>();
    }

    /// <summary>
    /// class to GalsaRoCusSOD
    /// </summary>
    public class GalsaRoCusSOD
    {
        public string AcCusSalesOrderMID { get; set; }
        public string AcCusSalesOrderDID { get; set; }
        public string AcLocationID { get; set; }
        public DateTime DocumentDate { get; set; }
        public DateTime DeliveryDate { get; set; }
        public string AcStockID { get; set; }
        public string AcStockUOMID { get; set; }
        public string StockBarcode { get; set; }
        /// <summary>
        /// Quantities start at 0, so a column absent from the procedure's result leaves 0 in place.
        /// </summary>
        private decimal _ItemQuantity = 0;
        public decimal ItemQuantity { get { return _ItemQuantity; } set { _ItemQuantity = value; } }
        private decimal _BalanceQuantity = 0;
        public decimal BalanceQuantity { get { return _BalanceQuantity; } set { _BalanceQuantity = value; } }
        private decimal _TotalMatchQuantity = 0;
        public decimal TotalMatchQuantity { get { return _TotalMatchQuantity; } set { _TotalMatchQuantity = value; } }
        /// <summary>
        /// Also starts at 0 when the result has no matching column.
        /// </summary>
        public int ItemNo { get; set; } = 0;
        public string StockDescription1 { get; set; }
    }

    /// <summary>
    /// class to Validate Request
    /// </summary>
    public class GetGalsaRoCusSalesOrderDListQueryValidator : AbstractValidator<GetGalsaRoCusSalesOrderDListQuery>
    {
        public GetGalsaRoCusSalesOrderDListQueryValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only strings. The message lambda is
            // formatted only when the rule fails.
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
            // Same rule for the header ID, with its own resource-built message.
            RuleFor(v => v.AcCusSalesOrderMID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_SupPOrder, " MID")));

        }
    }
}
