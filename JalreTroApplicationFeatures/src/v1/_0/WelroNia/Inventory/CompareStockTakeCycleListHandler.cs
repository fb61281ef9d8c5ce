/*
 * Builds a per-document comparison of ERP and GalsaRo stock-take quantities for a date range. It
 * first asks IWelroNiaService whether WelroNia is set up for the requested connection. It then
 * opens the shared multi-tenant database named in configuration and runs the
 * WelroNia_CompareStockTakeCycleList stored procedure through Dapper. The flat detail rows are
 * folded into one header per DocumentMID using the two MapFromEntity methods of the response
 * types. Any exception is logged through ExceptionLogService with the serialized request and
 * returned as a ServerError envelope instead of being thrown.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.AppResources;
using Dapper;
using System.Data;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

/// <summary>
/// Answers Ok with an empty list when WelroNia is not set up, BadRequest when it is set up without
/// a current connection, and otherwise one entry per document.
/// </summary>
public class CompareStockTakeCycleListHandler : IRequestHandler<CompareStockTakeCycleListCommand, Envelope<CompareStockTakeCycleListResponse>>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;

    public CompareStockTakeCycleListHandler(
        IHttpContextAccessor httpContextAccessor,
        IApplicationDbContext dbContext,
        IWelroNiaService welroNiaService,
        IAuditService auditService,
        ExceptionLogService exceptionLogService,
        IConfiguration configuration)
    {
        _httpContextAccessor = httpContextAccessor;
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    public async Task<Envelope<CompareStockTakeCycleListResponse>> Handle(CompareStockTakeCycleListCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var userId = _httpContextAccessor.GetUserId()!;

            // The setup check gets the caller's ConnectionID as given. Its result is returned in
            // every Ok response, so a client can tell a WelroNia that is not set up from a date
            // range with no documents.
            var checkResult = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
            {
                ConnectionID = request.ConnectionID,
            });

            if (!checkResult.IsWelroNiaSetup)
            {
                var emptyResponse = new CompareStockTakeCycleListResponse
                {
                    CheckWelroNiaSetup = checkResult,
                    CompareList = new List<CompareResponseStockTakeCycle>()
                };
                return Envelope<CompareStockTakeCycleListResponse>.Result.Ok(emptyResponse);
            }

            // This is checked only after IsWelroNiaSetup, and CurrentConnection is dereferenced
            // below only once this guard has passed.
            if (checkResult.CurrentConnection == null)
            {
                return Envelope<CompareStockTakeCycleListResponse>.Result.BadRequest(
                    string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection),
                    false
                );
            }

            // These steps run outside the inner try. Any failure while opening the connection is
            // therefore handled by the outer catch, not by the SqlException handler.
            var sqlConnectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection")!;
            // The using declaration disposes the connection when Handle returns, on the success
            // path and on every error path.
            using var sqlConnection = new SqlConnection(sqlConnectionString);
            await sqlConnection.OpenAsync();

            var dbParameters = new DynamicParameters();
            dbParameters.Add("@ConnectionID", checkResult.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
            // The dates are passed unchanged, with their type inferred from DateTime. No range
            // check is made here, so an EndDate before StartDate goes straight to the procedure.
            dbParameters.Add("@StartDate", request.StartDate);
            dbParameters.Add("@EndDate", request.EndDate);

            try
            {
                // Dapper reads commandTimeout in seconds, so 1000 allows about 16.7 minutes.
                // ToList loads every row into memory before grouping starts.
                var execCompareResult = (await sqlConnection.QueryAsync<ExecCompareResponseStockTakeCycle>(
                    "WelroNia_CompareStockTakeCycleList",
                    dbParameters,
                    commandType: CommandType.StoredProcedure,
                    commandTimeout: 1000
                )).ToList();

                var groupedResult = new List<CompareResponseStockTakeCycle>();

                // Rows are folded per DocumentMID in first-seen order. Example: two rows for one
                // document, ERP 5 and 3, GalsaRo 5 and 0 with the second flagged missing, give ERP
                // items 2, GalsaRo items 1, quantity totals 8 and 5, and IsAllMatch false.
                foreach (var details in execCompareResult)
                {
                    // This searches all groups built so far, so rows for one document are grouped
                    // even if they do not arrive next to each other.
                    var existingDocument = groupedResult.FirstOrDefault(x => x.DocumentMID == details.DocumentMID);

                    if (existingDocument != null)
                    {
                        existingDocument.DetailsList.Add(CompareResponseDetailsStockTakeCycle.MapFromEntity(details));
                        existingDocument.TotalQtyGalsaRo += details.GalsaRo_Quantity;
                        existingDocument.TotalQtyERP += details.ERP_Quantity;
                        if (details.IsMissingInGalsaRo == "N")
                        {
                            existingDocument.TotalItemGalsaRo += 1;
                        }
                        // IsAllMatch only ever goes from true to false, so a single flagged row
                        // marks the whole document as not matching.
                        if (details.IsMissingInGalsaRo == "Y" || details.IsQuantityMismatch == "Y")
                        {
                            existingDocument.IsAllMatch = false;
                        }
                        // Every row counts as an ERP item, even one missing in GalsaRo.
                        existingDocument.TotalItemERP += 1;
                    }
                    else
                    {
                        // A document's first row creates the header and already counts as one item
                        // there, so the branch above handles only the later rows.
                        var header = CompareResponseStockTakeCycle.MapFromEntity(details, request.ConnectionID);
                        groupedResult.Add(header);
                    }
                }
                // Create the final response
                var response = new CompareStockTakeCycleListResponse
                {
                    CheckWelroNiaSetup = checkResult,
                    CompareList = groupedResult
                };

                return Envelope<CompareStockTakeCycleListResponse>.Result.Ok(response);
            }
            catch (SqlException sqlEx)
            {
                // Log SQL-specific errors with all WelroNia parameters
                await _exceptionLogService.LogExceptionError(
                    "Compare Stock Take Cycle - Database Error",
                    "ExecuteCompareStockTakeCycleList",
                    JsonConvert.SerializeObject(sqlEx),
                    JsonConvert.SerializeObject(request)
                );

                // The database's own error text is passed back to the caller inside the envelope.
                return Envelope<CompareStockTakeCycleListResponse>.Result.ServerError($"Database operation failed: {sqlEx.Message}", false);
            }
            catch (Exception ex)
            {
                // Non-SQL failures during the query or the grouping are logged under "Handle", the
                // same as in the outer catch, so the log entry alone does not show which catch
                // handled them.
                await _exceptionLogService.LogExceptionError(
                    "Compare Stock Take Cycle",
                    "Handle",
                    JsonConvert.SerializeObject(ex),
                    JsonConvert.SerializeObject(request)
                );

                return Envelope<CompareStockTakeCycleListResponse>.Result.ServerError($"Database operation failed: {ex.Message}", false);
            }
        }
        catch (Exception ex)
        {
            // Reached for failures before the query runs, such as the setup check or opening the
            // connection.
            await _exceptionLogService.LogExceptionError(
                "Compare Stock Take Cycle",
                "Handle",
                JsonConvert.SerializeObject(ex),
                JsonConvert.SerializeObject(request)
            );

            return Envelope<CompareStockTakeCycleListResponse>.Result.ServerError($"Database operation failed: {ex.Message}", false);
        }
    }
}
