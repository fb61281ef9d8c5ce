/*
 * Builds, for one connection and date range, a per-document comparison of purchase requisition
 * lines between the ERP side and the GalsaRo shared database. Handle first checks the connection's
 * setup through IWelroNiaService and reads the stock-department control flag from the system
 * settings. It then runs a stored procedure with Dapper on the shared connection string. The flat
 * rows it returns are grouped by DocumentMID: the first row of each document builds the header
 * through CompareResponsePurchaseReq.MapFromEntity, and later rows are added as details while the
 * totals and match flag are updated. Failures are logged through ExceptionLogService and returned
 * as a server-error envelope.
 */
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Dapper;
using Microsoft.Extensions.Configuration;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

public class CompareSupPurchaseReqListHandler: IRequestHandler<CompareSupPurchaseReqListCommand, Envelope<CompareSupPurchaseReqListResponse>>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IApplicationDbContext _dbContext;
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;

    public CompareSupPurchaseReqListHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext,
        IWelroNiaService welroNiaService, IAuditService auditService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _httpContextAccessor = httpContextAccessor;
        _dbContext = dbContext;
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    /// <summary>
    /// Returns Ok with an empty list when setup is incomplete, and BadRequest when setup passes but
    /// no current connection is resolved. Otherwise it returns Ok with one entry per document, in
    /// the order each DocumentMID first appears in the procedure output.
    /// </summary>
    public async Task<Envelope<CompareSupPurchaseReqListResponse>> Handle(CompareSupPurchaseReqListCommand request,
        CancellationToken cancellationToken)
    {
        try
        {
            var userId = _httpContextAccessor.GetUserId();
            
            var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand()
            {
                ConnectionID = request.ConnectionID
            });
            
            // An incomplete setup is not treated as an error: the setup response is still returned
            // so the caller can see its state, and no query is run.
            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope<CompareSupPurchaseReqListResponse>.Result.Ok(new CompareSupPurchaseReqListResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    CompareList = new List<CompareResponsePurchaseReq>()
                });
            }
        
            if (checkWelroNiaSetupResponse.CurrentConnection == null)
            {
                return Envelope<CompareSupPurchaseReqListResponse>.Result.BadRequest(
                    string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
            }
            
            // A connection without a settings row is treated as having stock-department control
            // off; only the first matching row is read.
            var sysSettingInDb = await _dbContext.AcWelroNiaSysSettings.Where(x => x.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID).FirstOrDefaultAsync();
            bool isEnableStockControlByStockDepartment = false;
            if (sysSettingInDb != null)
            {
                isEnableStockControlByStockDepartment = sysSettingInDb.IsEnableStockControlByStockDepartment;
            }

            // Retrieve GalsaRo connection string
            string? galsaRoConnectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
            // await using disposes the connection on every return and catch path below.
            await using var galsaRoDbConnection = new SqlConnection(galsaRoConnectionString);
            try
            {
                // Opening happens inside the inner try, so connection failures reach the
                // SqlException handler with its own log label; the query itself allows up to 1000
                // seconds, since Dapper's timeout is in seconds.
                await galsaRoDbConnection.OpenAsync();
                var parameters = new DynamicParameters();
                // The query uses the connection ID resolved by the setup check, while each mapped
                // header later receives request.ConnectionID as given.
                parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID,
                    dbType: System.Data.DbType.String);
                parameters.Add("@StartDate", request.StartDate);
                parameters.Add("@EndDate", request.EndDate);
                
                // Execute stored procedure and map results
                var result = await galsaRoDbConnection.QueryAsync<ExecCompareResponsePurchaseReq>(
                    sql: "WelroNia_CompareSupPurchaseReqList",
                    param: parameters,
                    commandType: System.Data.CommandType.StoredProcedure,
                    commandTimeout: 1000);
                var resultDataList = result.ToList();
                var mappedResult = new List<CompareResponsePurchaseReq>();
                foreach (var item in resultDataList)
                {
                    var details = item;
                    // Grouping is a linear search over the documents built so far, so rows of one
                    // document need not be adjacent. Header fields such as dates, stock department
                    // and requestor come only from a document's first row.
                    var singleMappedResult = mappedResult.Where(x => x.DocumentMID == details.DocumentMID).FirstOrDefault();
                    if (singleMappedResult != null)
                    {
                        singleMappedResult.DetailsList.Add(CompareResponseDetailsPurchaseReq.MapFromEntity(details));
                        singleMappedResult.TotalQtyGalsaRo += (decimal)details.GalsaRo_Quantity;
                        singleMappedResult.TotalQtyERP += (decimal)details.ERP_Quantity;
                        // The flags are matched as exact "Y"/"N" strings. TotalItemGalsaRo counts
                        // only "N" rows, while TotalItemERP counts every row. Example: three ERP
                        // lines of 5, 2 and 3, one missing in GalsaRo, give TotalQtyERP 10,
                        // TotalItemERP 3 and TotalItemGalsaRo 2.
                        if (details.IsMissingInGalsaRo == "N")
                        {
                            singleMappedResult.TotalItemGalsaRo += 1;
                        }
                        // For rows after the first, only the line flags can clear IsAllMatch,
                        // because requestor and stock department are compared on the first row
                        // alone. Once it is false, it never returns to true.
                        if (details.IsMissingInGalsaRo == "Y" || details.IsQuantityMismatch == "Y")
                        {
                            singleMappedResult.IsAllMatch = false;
                        }
                        singleMappedResult.TotalItemERP += 1;
                    }
                    else
                    {
                        // The first row seeds the totals with its own quantities and counts, so
                        // the increments above add to that row rather than to zero. Example: rows
                        // of 5 and 2 for one document give TotalQtyERP 5 from mapping, plus 2
                        // here, for 7.
                        singleMappedResult = CompareResponsePurchaseReq.MapFromEntity(details, request.ConnectionID, isEnableStockControlByStockDepartment);
                        mappedResult.Add(singleMappedResult);
                    }
                }

                var response = new CompareSupPurchaseReqListResponse
                { 
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse, CompareList = mappedResult
                };
            
                return Envelope<CompareSupPurchaseReqListResponse>.Result.Ok(response);
            }
            catch (SqlException sqlEx)
            {
                // Errors from opening or querying are logged under a database label, with both the
                // exception and the request serialized to JSON.
                await _exceptionLogService.LogExceptionError("Compare Purchase Req - Database Error", "ExecuteComparePurchaseReqList",
                    JsonConvert.SerializeObject(sqlEx), 
                    JsonConvert.SerializeObject(request)
                );
                return Envelope<CompareSupPurchaseReqListResponse>.Result.ServerError($"Database operation failed: {sqlEx.Message}");
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("Compare Purchase Req", "Handle",
                    JsonConvert.SerializeObject(ex), 
                    JsonConvert.SerializeObject(request)
                );
                return Envelope<CompareSupPurchaseReqListResponse>.Result.ServerError($"Database operation failed: {ex.Message}");
            }
        }
        catch (Exception ex)
        {
            // Covers failures before the shared connection is used, such as in the setup check or
            // the settings lookup.
            await _exceptionLogService.LogExceptionError("Compare Purchase Req", "Handle",
                JsonConvert.SerializeObject(ex), 
                JsonConvert.SerializeObject(request)
            );
            return Envelope<CompareSupPurchaseReqListResponse>.Result.ServerError($"Database operation failed: {ex.Message}");
        }
    }
}
