/*
 * Reads the supplier goods-received records for one connection through a stored procedure on the
 * shared multi-tenant database. The handler first asks IWelroNiaService whether the connection is
 * set up and which stored connection it maps to, and only then opens a SQL connection inside a
 * read-committed TransactionScope. Dapper maps the procedure's rows onto GalsaRoSupGReceiveRM, and
 * they are returned with the setup result and a UTC sync time. The validator requires ConnectionID
 * and LocationID to be non-empty.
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
    /// Returns the supplier goods-received records of one WelroNia connection, read from the shared
    /// multi-tenant database and filtered by location, supplier and, optionally, stock department.
    /// </summary>
    public class GetGalsaRoSupGoodReceiveRecordMListHandler : IRequestHandler<GetGalsaRoSupGoodReceiveRecordMListQuery, Envelope<GetGalsaRoSupGoodReceiveRecordMListResponse>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Supplies the MultiTenantSharedDbConnection connection string used for the read.
        /// </summary>
        private readonly IConfiguration _configuration;
        public GetGalsaRoSupGoodReceiveRecordMListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }
        public async Task<Envelope<GetGalsaRoSupGoodReceiveRecordMListResponse>> Handle(GetGalsaRoSupGoodReceiveRecordMListQuery request, CancellationToken cancellationToken)
        {
            var objectHelper = new ObjectHelper();
            try
            {
                // An exception thrown here skips the inner catch, so it is not logged and goes
                // straight to the outer catch.
                CheckWelroNiaSetupResponse xwelroNiaResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID
                });
                if (xwelroNiaResponse.IsWelroNiaSetup == false)
                {
                    // SyncedDate is not set on this path, so it keeps default(DateTime), which is
                    // DateTime.MinValue.
                    return Envelope<GetGalsaRoSupGoodReceiveRecordMListResponse>.Result.Ok(new GetGalsaRoSupGoodReceiveRecordMListResponse
                    {
                        CheckWelroNiaSetup = xwelroNiaResponse,
                        SupGReceiveRMList = new List<GalsaRoSupGReceiveRM>()
                    });
                }
                // This check comes after the setup check, so a connection that is not set up
                // returns Ok even when CurrentConnection is null. Only a set-up connection with no
                // current connection gets BadRequest.
                if (xwelroNiaResponse.CurrentConnection == null)
                {
                    return Envelope<GetGalsaRoSupGoodReceiveRecordMListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                var processGReceiveRMList = new List<GalsaRoSupGReceiveRM>();
                // The connection string comes from configuration, not from the WelroNia
                // connection. The tenant is picked by the @ConnectionID parameter below.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {
                    // Async flow is enabled so the ambient transaction follows the await below.
                    // Without it, disposing the scope on another thread after the await would
                    // throw. The scope allows 5 minutes, while the command may run up to 500
                    // seconds (8 min 20 s).
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = System.TimeSpan.FromMinutes(5),
                    }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var sqlConnection = new SqlConnection(connectionString))
                        {
                            // Opening the connection inside the scope enlists it in the ambient
                            // transaction, so the read runs at ReadCommitted.
                            sqlConnection.Open();
                            // The arguments are positional, so their order must match the
                            // procedure's parameter list.
                            string query = "EXEC DYM_GetSupGoodReceiveRecordMList @ConnectionID, @LocationID, @SupplierID, @IsFilterStockDepartment, @FilterStockDepartmentID";
                            var parameters = new DynamicParameters();
                            // The procedure receives the stored AcWelroNiaConnectionID from the
                            // setup result, not the request's ConnectionID.
                            parameters.Add("@ConnectionID", xwelroNiaResponse.CurrentConnection.AcWelroNiaConnectionID, dbType: System.Data.DbType.String);
                            parameters.Add("@LocationID", request.LocationID, dbType: System.Data.DbType.String);
                            parameters.Add("@SupplierID", request.SupplierID, dbType: System.Data.DbType.String);
                            // The bool is sent as one character typed as a string: true gives 'Y'
                            // and false gives 'N'.
                            parameters.Add("@IsFilterStockDepartment", request.IsFilterStockDepartment == true ? 'Y' : 'N', dbType: System.Data.DbType.String);
                            // When the caller leaves it unset, the query default sends an empty
                            // string rather than null.
                            parameters.Add("@FilterStockDepartmentID", request.FilterStockDepartmentID, dbType: System.Data.DbType.String);
                            // Dapper buffers all rows by default and maps columns to properties by
                            // name, so the rows are fully read before the connection closes.
                            var spResult = await sqlConnection.QueryAsync<GalsaRoSupGReceiveRM>(query, parameters, commandTimeout: 500);
                            processGReceiveRMList = spResult.Select(item => item).ToList();
                            sqlConnection.Close();
                            // Complete lets the scope commit on dispose. If any step above throws
                            // first, the scope is disposed uncompleted and the transaction rolls
                            // back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception xex)
                {
                    // A failed read is logged with the serialized exception and request and is then
                    // rethrown, so the handler answers with a server error.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoSupGReceiveRMList", "Handle", JsonConvert.SerializeObject(xex), JsonConvert.SerializeObject(request));
                    // If the log call above throws, this line is not reached, and the outer catch
                    // reports the logging error instead of the original one.
                    throw;
                }

                // SyncedDate is taken after the read has finished.
                var response = new GetGalsaRoSupGoodReceiveRecordMListResponse()
                {
                    CheckWelroNiaSetup = xwelroNiaResponse,
                    SupGReceiveRMList = processGReceiveRMList,
                    SyncedDate = DateTime.UtcNow,
                };
                return Envelope<GetGalsaRoSupGoodReceiveRecordMListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Failures, such as a failing setup check or a failed read, become a server error
                // whose message is flagged not to be shown.
                return Envelope<GetGalsaRoSupGoodReceiveRecordMListResponse>.Result.ServerError(ex.Message, IsShowContactSupport: false);
            }
        }
    }
    /// <summary>
    /// ConnectionID selects the WelroNia connection. LocationID, SupplierID and the filter fields
    /// go to the procedure unchanged.
    /// </summary>
    public class GetGalsaRoSupGoodReceiveRecordMListQuery : IRequest<Envelope<GetGalsaRoSupGoodReceiveRecordMListResponse>>
    {
        public string ConnectionID { get; set; }
        public string LocationID { get; set; }
        public string SupplierID { get; set; }
        /// <summary>
        /// Defaults to false, which the handler sends as 'N'.
        /// </summary>
        public bool IsFilterStockDepartment { get; set; } = false;
        public string FilterStockDepartmentID { get; set; } = "";
    }
    public class GetGalsaRoSupGoodReceiveRecordMListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        /// <summary>
        /// Initialised so a newly constructed response starts with an empty list rather than null.
        /// </summary>
        public List<GalsaRoSupGReceiveRM> SupGReceiveRMList { get; set; } = new List<GalsaRoSupGReceiveRM>();
        public DateTime SyncedDate { get; set; }
    }
    /// <summary>
    /// Row shape for the procedure's result. Dapper fills the properties whose names match result
    /// columns.
    /// </summary>
    public class GalsaRoSupGReceiveRM
    {
        public string AcSupGoodsReceiveRecordMID { get; set; }
        public DateTime DocumentDate { get; set; }
        public string AcSupplierID { get; set; }
        public string AcSupplierName { get; set; }
        public string RefDocumentNo { get; set; }
        public string AcLocationID { get; set; }
        public string AcStockDepartmentID { get; set; }
        public string GRRSupplierDONumber { get; set; }
        public string GRRAcSupPurchaseOrderMID { get; set; }
        public string GRRSupplierInvoiceNumber { get; set; }
        /// <summary>
        /// Nullable, so a NULL invoice date in the result maps to null.
        /// </summary>
        public DateTime? GRRSupplierInvoiceDate { get; set; }
        /// <summary>
        /// Keeps 0 when the result has no DocumentFinalAmount column.
        /// </summary>
        public decimal DocumentFinalAmount { get; set; } = 0m;
        public string DocumentMID { get; set; }
    }

    /// <summary>
    /// Only ConnectionID and LocationID have rules. SupplierID and the stock-department fields are
    /// not checked here.
    /// </summary>
    public class GetGalsaRoSupGoodReceiveRecordMListQueryValidator : AbstractValidator<GetGalsaRoSupGoodReceiveRecordMListQuery>
    {
        public GetGalsaRoSupGoodReceiveRecordMListQueryValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only strings. The message places
            // WelroNia_ConnectionID, formatted with " ID", into Item_IsRequired.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
                    .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
            RuleFor(v => v.LocationID).Cascade(CascadeMode.Stop)
                    .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Location)));
        }
    }
}
