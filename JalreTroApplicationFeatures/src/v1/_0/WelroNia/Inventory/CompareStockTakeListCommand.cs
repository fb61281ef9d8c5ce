/*
 * Handles a request to compare stock-take documents between the ERP and GalsaRo for one connection
 * and date range. It first asks welroNiaService whether setup is done. If setup is not done, it
 * returns Ok with an empty list. If setup is done but there is no current connection, it returns
 * BadRequest. Otherwise it runs the WelroNia_CompareStockTakeList stored procedure on the shared
 * multi-tenant database and folds the detail rows into one summary per document. Failures are
 * logged through exceptionLogService and returned as server errors.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using Dapper;
using System.Data;
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class CompareStockTakeListCommand : IRequest<Envelope<CompareStockTakeListResponse>>
{
    /// <summary>
    /// Used for the setup check and copied into each summary. The stored procedure instead receives
    /// the ID taken from the setup check's current connection.
    /// </summary>
    public string ConnectionID { get; set; }
    /// <summary>
    /// Both dates are passed to the procedure as given, and Dapper infers their parameter types.
    /// </summary>
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}

public class CompareStockTakeListHandler : IRequestHandler<CompareStockTakeListCommand, Envelope<CompareStockTakeListResponse>>
{
    private readonly IHttpContextAccessor httpContextAccessor;

    private readonly IWelroNiaService welroNiaService;
    private readonly ExceptionLogService exceptionLogService;
    private readonly IConfiguration configuration;

    public CompareStockTakeListHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService,
        IAuditService auditService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        this.httpContextAccessor = httpContextAccessor;
        this.welroNiaService = welroNiaService;
        this.exceptionLogService = exceptionLogService;
        this.configuration = configuration;
    }

    public async Task<Envelope<CompareStockTakeListResponse>> Handle(CompareStockTakeListCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var UserID = httpContextAccessor.GetUserId();

            CheckWelroNiaSetupResponse checkWelroNiaSetup = await welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand()
            {
                ConnectionID = request.ConnectionID,
            });

            // A missing setup is reported as Ok rather than as an error, so callers must read
            // CheckWelroNiaSetup to tell this case apart from a real empty result.
            if (!checkWelroNiaSetup.IsWelroNiaSetup)
            {
                var response = new CompareStockTakeListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetup,
                    CompareList = new List<CompareResponseStockTake>()
                };

                return Envelope<CompareStockTakeListResponse>.Result.Ok(response);
            }


            // Setup can be reported as done while no current connection is returned. The parameter
            // below dereferences CurrentConnection, so this guard must come first.
            if (checkWelroNiaSetup.CurrentConnection == null)
            {
                return Envelope<CompareStockTakeListResponse>.Result.BadRequest(
                    string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection));
            }

            var multiTenantSharedDbString = configuration.GetConnectionString("MultiTenantSharedDbConnection");
            // The using declaration disposes the connection when Handle exits, including exits
            // through the catch blocks.
            using var galsaroConnection = new SqlConnection(multiTenantSharedDbString);

            await galsaroConnection.OpenAsync();

            var parasGalsaro = new DynamicParameters();
            parasGalsaro.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
            parasGalsaro.Add("@StartDate", request.StartDate);
            parasGalsaro.Add("@EndDate", request.EndDate);

            try
            {
                // Dapper's commandTimeout is in seconds, so this procedure may run for up to 1000
                // seconds before it times out.
                var unpivotedResultsGalsaRo = await galsaroConnection.QueryAsync<ExecCompareResponseStockTake>(
                    "WelroNia_CompareStockTakeList",
                    parasGalsaro,
                    commandType: CommandType.StoredProcedure,
                    commandTimeout: 1000
                );

                var detailsList = unpivotedResultsGalsaRo.ToList();

                var compareList = new List<CompareResponseStockTake>();

                // Rows are grouped by DocumentMID, and documents keep the order in which they
                // first appear. The first row of a document seeds its totals through
                // MapFromEntity, and later rows add to them. For example, three rows with one
                // missing in the warehouse give TotalItemERP 3, TotalItemGalsaRo 2 and IsAllMatch
                // false.
                foreach (var details in detailsList)
                {
                    // Each row scans every summary built so far, so the cost grows with the number
                    // of rows times the number of documents.
                    var tempCompare = compareList.Where(x => x.DocumentMID == details.DocumentMID).FirstOrDefault();

                    if (tempCompare != null)
                    {
                        tempCompare.DetailsList.Add(CompareResponseDetailsStockTake.MapFromEntity(details));
                        tempCompare.TotalQtyGalsaRo += details.GalsaRo_Quantity;
                        tempCompare.TotalQtyERP += details.ERP_Quantity;

                        // Only an exact "N" counts as present. A null value or any other value
                        // leaves TotalItemGalsaRo unchanged.
                        if (details.IsMissingInGalsaRo == "N")
                        {
                            tempCompare.TotalItemGalsaRo += 1;
                        }

                        // IsAllMatch only ever moves from true to false here. Once one row
                        // mismatches, the document stays unmatched.
                        if (details.IsMissingInGalsaRo == "Y" || details.IsQuantityMismatch == "Y")
                        {
                            tempCompare.IsAllMatch = false;
                        }

                        // Every row counts toward the ERP total, whatever its flags.
                        tempCompare.TotalItemERP += 1;
                    }
                    else
                    {
                        var temp = CompareResponseStockTake.MapFromEntity(details, request.ConnectionID);
                        compareList.Add(temp);
                    }
                }

                var result = new CompareStockTakeListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetup,
                    CompareList = compareList
                };

                return Envelope<CompareStockTakeListResponse>.Result.Ok(result);
            }
            catch (SqlException sqlEx)
            {
                await exceptionLogService.LogExceptionError(
                          "Compare Stock Take - Database Error",
                          "ExecuteCompareStockTakeList",
                          JsonConvert.SerializeObject(sqlEx),
                          JsonConvert.SerializeObject(request)
                      );
                return Envelope<CompareStockTakeListResponse>.Result.ServerError($"Database operation failed: {sqlEx.Message}");


            }
            catch (Exception ex)
            {
                await exceptionLogService.LogExceptionError(
                    "Compare Stock Take",
                    nameof(Handle),
                    JsonConvert.SerializeObject(ex),
                    JsonConvert.SerializeObject(request)
                );
                return Envelope<CompareStockTakeListResponse>.Result.ServerError($"Database operation failed: {ex.Message}");

            }
        }
        catch (Exception ex)
        {
            await exceptionLogService.LogExceptionError(
               "Compare Stock Take",
               nameof(Handle),
               JsonConvert.SerializeObject(ex),
               JsonConvert.SerializeObject(request)
            );
            return Envelope<CompareStockTakeListResponse>.Result.ServerError($"Database operation failed: {ex.Message}");

        }
    }
}
