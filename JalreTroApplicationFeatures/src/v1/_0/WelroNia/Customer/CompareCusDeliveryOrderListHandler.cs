/*
 * Compares delivery order lines held in an ERP with those in GalsaRo over a date range, and
 * returns them grouped per document. Handle first asks IWelroNiaService whether the connection is
 * set up. It returns an empty list when it is not, and a bad request when there is no current
 * connection. Otherwise it runs a stored procedure through Dapper against the database named in
 * configuration, and folds the flat rows into one CompareResponseDeliveryOrder per DocumentMID,
 * each holding its detail rows and running totals. Any exception is logged through
 * ExceptionLogService and returned as a server error carrying its message.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Dapper;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using System.Data;

namespace JalreTro.Application.Features.v1._0.WelroNia.Customer
{
    /// <summary>
    /// MediatR handler that keeps only the HTTP context accessor, the setup service, the exception
    /// logger and the configuration in fields.
    /// </summary>
    public class CompareCusDeliveryOrderListHandler : IRequestHandler<CompareCusDeliveryOrderListCommand, Envelope<CompareCusDeliveryOrderListResponse>>
    {
        private readonly IHttpContextAccessor _http;
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public CompareCusDeliveryOrderListHandler(
            IHttpContextAccessor httpContextAccessor,
            IApplicationDbContext dbContext,
            IWelroNiaService welroNiaService,
            IAuditService auditService,
            ExceptionLogService exceptionLogService,
            IConfiguration configuration)
        {
            _http = httpContextAccessor;
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        /// <summary>
        /// Returns Ok, BadRequest or ServerError inside the envelope rather than throwing, and
        /// passes the request's StartDate and EndDate to the procedure unchanged.
        /// </summary>
        public async Task<Envelope<CompareCusDeliveryOrderListResponse>> Handle(CompareCusDeliveryOrderListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var UserId = _http.GetUserId();

                // The setup check uses the caller's ConnectionID, and its result goes into every
                // successful response so the client can see the setup state.
                var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });

                // A missing setup is not an error: the caller gets Ok with an empty CompareList
                // and can tell this case apart through CheckWelroNiaSetup.
                if (!checkWelroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<CompareCusDeliveryOrderListResponse>.Result.Ok(new CompareCusDeliveryOrderListResponse()
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        CompareList = new List<CompareResponseDeliveryOrder>(),
                    });
                }

                if (checkWelroNiaSetup.CurrentConnection == null)
                {
                    // A setup without a current connection yields BadRequest, because the
                    // procedure below needs that connection's ID.
                    return Envelope<CompareCusDeliveryOrderListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                // The connection string comes from configuration under a fixed name, and the
                // tenant is chosen only by the @ConnectionID parameter.
                var galsaRoConnectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                // The using declaration disposes of the connection when Handle leaves this scope,
                // including through the returns in the catch blocks.
                using var galsaRoConnection = new SqlConnection(galsaRoConnectionString);

                // The connection is opened outside the inner try, so a failure here reaches the
                // outer catch and is logged under "Handle".
                await galsaRoConnection.OpenAsync();

                // Execute Stored Procedure with DAPPER
                var parameters = new DynamicParameters();
                // The procedure is keyed by the setup's AcWelroNiaConnectionID. Each document is
                // still stamped with request.ConnectionID when it is mapped.
                var connectionID = checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID;

                parameters.Add("@ConnectionID", connectionID, DbType.String);
                parameters.Add("@StartDate", request.StartDate);
                parameters.Add("@EndDate", request.EndDate);

                try
                {
                    // Dapper's commandTimeout is in seconds, so the procedure may run for up to
                    // 1000 seconds, and rows bind to ExecCompareResponseDeliveryOrder by column
                    // name.
                    var result = await galsaRoConnection.QueryAsync<ExecCompareResponseDeliveryOrder>(
                        sql: "WelroNia_CompareCusDeliveryOrderList",
                        param: parameters,
                        commandType: CommandType.StoredProcedure,
                        commandTimeout: 1000
                    );

                    // Convert to List if needed, or use IEnumerable<T>
                    var resultList = result.ToList();

                    // Documents keep the order of their first row in the result, and rows of one
                    // document need not be adjacent because each row is looked up by DocumentMID.
                    var groupedList = new List<CompareResponseDeliveryOrder>();
                    foreach (var details in resultList)
                    {
                        // Check for existing MID
                        var existingMid = groupedList.Where(x => x.DocumentMID == details.DocumentMID).FirstOrDefault();

                        if (existingMid != null)
                        {
                            // If MID exists, just add the DID to the existing DIDList
                            existingMid.DetailsList.Add(CompareResponseDetailsDeliveryOrder.MapFromEntity(details));

                            // Both quantities are summed for every row, including rows flagged as
                            // missing in GalsaRo.
                            existingMid.TotalQtyGalsaRo += details.GalsaRo_Quantity;
                            existingMid.TotalQtyERP += details.ERP_Quantity;

                            // Only an exact "N" counts as present in GalsaRo. For example, three
                            // rows with one "Y" give TotalItemERP 3 and TotalItemGalsaRo 2.
                            if (details.IsMissingInGalsaRo == "N") 
                            {
                                existingMid.TotalItemGalsaRo += 1;
                            }

                            // Once false, IsAllMatch stays false, because later rows can only
                            // clear it. Later rows test the missing, quantity and match-doc flags.
                            // The header IDs are judged on the document's first row alone.
                            if (details.IsMissingInGalsaRo == "Y" || details.IsQuantityMismatch == "Y" || details.IsMatchDocMismatch == "Y")
                            {
                                existingMid.IsAllMatch = false;
                            }
 
                            // TotalItemERP counts every row of the document, whatever its flags.
                            existingMid.TotalItemERP += 1;
                        }
                        else
                        {
                            // Create new MID entry
                            var cusDeliveryOrderMID = CompareResponseDeliveryOrder.MapFromEntity(details, request.ConnectionID);

                            // The first row seeds the header, the first detail and all four
                            // totals, so later rows only add to them.
                            groupedList.Add(cusDeliveryOrderMID);
                        }
                    }

                    var responseData = new CompareCusDeliveryOrderListResponse()
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        CompareList = groupedList,
                    };

                    // When the procedure returns no rows, groupedList stays empty and the result
                    // is still Ok.
                    return Envelope<CompareCusDeliveryOrderListResponse>.Result.Ok(responseData);
                }
                catch (SqlException sqlEx)
                {
                    // Database specific errors
                    await _exceptionLogService.LogExceptionError("Compare Delivery Order - Database Error", "ExecuteCompareDeliveryOrderList",
                        Newtonsoft.Json.JsonConvert.SerializeObject(sqlEx), Newtonsoft.Json.JsonConvert.SerializeObject(request));

                    // A SqlException from the query or from reading its rows is logged under the
                    // operation name "ExecuteCompareDeliveryOrderList", with the exception and the
                    // request both serialized to JSON.
                    return Envelope<CompareCusDeliveryOrderListResponse>.Result
                        .ServerError($"Database operation failed: {sqlEx.Message}", false);
                }
                catch (Exception ex)
                {
                    // General execution errors
                    await _exceptionLogService.LogExceptionError("Compare Delivery Order", "Handle",
                        Newtonsoft.Json.JsonConvert.SerializeObject(ex), Newtonsoft.Json.JsonConvert.SerializeObject(request));

                    // Any other failure in querying or grouping is logged as "Handle" and returned
                    // with the same message prefix.
                    return Envelope<CompareCusDeliveryOrderListResponse>.Result
                        .ServerError($"Database operation failed: {ex.Message}", false);
                }
            }
            catch (Exception ex)
            {
                // Catches failures before the query runs, such as in the setup check, reading the
                // connection string or opening the connection.
                await _exceptionLogService.LogExceptionError("Compare Delivery Order", "Handle",
                    Newtonsoft.Json.JsonConvert.SerializeObject(ex), Newtonsoft.Json.JsonConvert.SerializeObject(request));

                return Envelope<CompareCusDeliveryOrderListResponse>.Result.ServerError($"Database operation failed: {ex.Message}", false);
            }
        }
    }
}
