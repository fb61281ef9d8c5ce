/*
 * Builds a per-document comparison of goods receive note lines between ERP and GalsaRo values for
 * one connection and one date range. The handler first asks the setup service whether the
 * connection is ready. It then reads the stock department control flag from that connection's
 * settings and runs a stored procedure that returns one flat row per line. The rows are folded
 * into documents keyed by DocumentMID: the first row of each document builds it through
 * CompareResponseGReceiveN.MapFromEntity, and later rows add details, totals and mismatch flags to
 * it. Failures are logged and returned as ServerError envelopes instead of being thrown.
 */
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using MediatR;
using Microsoft.AspNetCore.Http;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using System.Data;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Identity;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.AppResources;
using JalreTro.Application.Features.v1._0.WelroNia.Supplier;

namespace JalreTro.Application.Features.v1_0.WelroNia.Supplier;

/// <summary>
/// StartDate and EndDate go to the stored procedure as they are, with no check on their order here.
/// ConnectionID goes to the setup check and is copied onto each returned document.
/// </summary>
public class CompareSupGoodsReceiveNoteListCommand : IRequest<Envelope<CompareSupGoodsReceiveNoteListResponse>>
{
    public string ConnectionID { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}

public class CompareSupGoodsReceiveNoteListHandler : IRequestHandler<CompareSupGoodsReceiveNoteListCommand, Envelope<CompareSupGoodsReceiveNoteListResponse>>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IApplicationDbContext _dbContext;
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;
    public CompareSupGoodsReceiveNoteListHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _httpContextAccessor = httpContextAccessor;
        _dbContext = dbContext;
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    /// <summary>
    /// Returns Ok with an empty list when setup is unfinished, BadRequest when there is no current
    /// connection, and otherwise Ok with the grouped documents. Errors before the query, including
    /// a failure to open the connection, reach the outer catch rather than the inner one.
    /// </summary>
    public async Task<Envelope<CompareSupGoodsReceiveNoteListResponse>> Handle(CompareSupGoodsReceiveNoteListCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var currentUserId = _httpContextAccessor.GetUserId();

            #region WelroNia
            var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
            {
                ConnectionID = request.ConnectionID,
            });

            // An unfinished setup is not an error: it returns Ok with an empty list, so the caller
            // can still read CheckWelroNiaSetup to see what is missing.
            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                var emptyResult = new CompareSupGoodsReceiveNoteListResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    CompareList = new List<CompareResponseGReceiveN>()

                };

                return Envelope<CompareSupGoodsReceiveNoteListResponse>.Result.Ok(emptyResult);
            }
            // The setup check can pass without a current connection. The stored procedure needs
            // that connection's ID, so this case stops here with BadRequest.
            if (checkWelroNiaSetupResponse.CurrentConnection == null)
            {
                return Envelope<CompareSupGoodsReceiveNoteListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
            }

            // Settings are optional: when no row exists for the connection, stock department
            // control stays false.
            var getWelroNiaSysSettings = await _dbContext.AcWelroNiaSysSettings.Where(x => x.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID).FirstOrDefaultAsync();
            var isEnableStockDepartmentControl = false;
            if (getWelroNiaSysSettings != null)
            {
                isEnableStockDepartmentControl = getWelroNiaSysSettings.IsEnableStockControlByStockDepartment;
            }

            #endregion
            var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

            await using var connection = new Microsoft.Data.SqlClient.SqlConnection(connectionString);
            await connection.OpenAsync();

            // Create parameters object for Dapper
            var parameters = new DynamicParameters();
            // The procedure receives the connection ID resolved by the setup check, while the
            // documents built below carry request.ConnectionID as it was sent.
            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
            parameters.Add("@StartDate", request.StartDate);
            parameters.Add("@EndDate", request.EndDate);

            try
            {
                // commandTimeout is in seconds, so the procedure may run for about 16 minutes
                // before the call fails.
                var getCompareDataResults = await connection.QueryAsync<ExecCompareResponseGReceiveN>(
                     sql: "WelroNia_CompareSupGoodsReceiveNoteList",
                     param: parameters,
                     transaction: null,
                     commandTimeout: 1000,
                     commandType: CommandType.StoredProcedure
                 );

                var results = getCompareDataResults.ToList();

                // Group by DocumentMID in memory
                var compareResponseList = new List<CompareResponseGReceiveN>();
                foreach (var details in results)
                {

                    // Documents are found by a linear search of the list, so rows of one document
                    // need not arrive next to each other. The cost grows with the number of rows
                    // times the number of documents.
                    var compareResponse = compareResponseList.Where(x=> x.DocumentMID == details.DocumentMID).FirstOrDefault();
                    if (compareResponse != null)
                    {
                        // Each later row adds its line and both quantities to the document that
                        // its first row created.
                        compareResponse.DetailsList.Add(CompareResponseDetailsGReceiveN.MapFromEntity(details));
                        compareResponse.TotalQtyGalsaRo += details.GalsaRo_Quantity;
                        compareResponse.TotalQtyERP += details.ERP_Quantity;

                        // Only rows found in GalsaRo ("N") add to the GalsaRo item count, while
                        // every row adds to the ERP count. For example, three rows with one "Y"
                        // give TotalItemERP 3 and TotalItemGalsaRo 2. A value other than "Y" or
                        // "N", such as null, adds nothing here.
                        if(details.IsMissingInGalsaRo == "N")
                        {
                            compareResponse.TotalItemGalsaRo += 1;
                        }

                        // DetailsList.Last() is the detail added just above, so this reads the
                        // current row's document flag. Once false, IsAllMatch is never set back to
                        // true. Supplier and stock department IDs are compared only on a
                        // document's first row, inside MapFromEntity.
                        if (details.IsMissingInGalsaRo == "Y" || details.IsQuantityMismatch == "Y" || compareResponse.DetailsList.Last().IsMatchDocMismatch == "Y")
                        {
                            compareResponse.IsAllMatch = false;
                        }
                        // Every later row counts as one ERP item, whatever its flags.
                        compareResponse.TotalItemERP += 1;

                    }
                    else
                    {                      
                        // The first row seen for a DocumentMID creates the document, with one
                        // detail and totals seeded from that row.
                        var compareDocument = CompareResponseGReceiveN.MapFromEntity(details, request.ConnectionID, isEnableStockDepartmentControl);
                        compareResponseList.Add(compareDocument);
                    }
                }

                var response = new CompareSupGoodsReceiveNoteListResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    CompareList = compareResponseList
                };

                return Envelope<CompareSupGoodsReceiveNoteListResponse>.Result.Ok(response);

            }
            catch (SqlException sqlEx)
            {
                // Log the error
                await _exceptionLogService.LogExceptionError("Compare Goods Receive Note - Database Error", "ExecuteCompareGoodsReceiveNoteList", JsonConvert.SerializeObject(sqlEx), JsonConvert.SerializeObject(request));
                // Only a SqlException raised by the query itself lands here. Its message is
                // returned in the envelope.
                return Envelope<CompareSupGoodsReceiveNoteListResponse>.Result.ServerError($"Database operation failed: {sqlEx.Message}");
            }
            catch (Exception ex)
            {
                // Log the error
                await _exceptionLogService.LogExceptionError("Compare Goods Receive Note" , "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                // Any other failure during the query or the grouping, such as a mapping error, is
                // logged and returned the same way.
                return Envelope<CompareSupGoodsReceiveNoteListResponse>.Result.ServerError($"Database operation failed: {ex.Message}");
            }

        }
        catch (Exception e)
        {
            // Failures before the query land here: the setup check, the settings lookup or opening
            // the connection. The inner try does not cover those steps.
            await _exceptionLogService.LogExceptionError("Compare Goods Receive Note", "Handle", JsonConvert.SerializeObject(e), JsonConvert.SerializeObject(request));

            return Envelope<CompareSupGoodsReceiveNoteListResponse>.Result.ServerError($"Database operation failed: {e.Message}");
        }

    }

}

/// <summary>
/// CheckWelroNiaSetup is filled on both Ok paths. When setup is unfinished, CompareList is an empty
/// list, not null.
/// </summary>
public class CompareSupGoodsReceiveNoteListResponse
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
    public List<CompareResponseGReceiveN> CompareList { get; set; }
}

/// <summary>
/// One compared document: header values come from its first row, totals are summed over all its
/// rows, and its lines are in DetailsList.
/// </summary>
public class CompareResponseGReceiveN
{
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public bool IsPendingApproval { get; set; } = false;
    public bool IsEnableStockDepartmentControl { get; set; } = false;

    public bool IsAllMatch { get; set; } = false;

    public string ConnectionID { get; set; }
    public string StockDepartmentIDERP { get; set; }
    public string StockDepartmentIDGalsaRo { get; set; }
    public string SupplierIDERP { get; set; }
    public string SupplierIDGalsaRo { get; set; }
    /// <summary>
    /// MapFromEntity seeds these totals from the first row, so every mapped document counts at
    /// least one ERP item.
    /// </summary>
    public int TotalItemERP { get; set; } = 0;
    public decimal TotalQtyERP { get; set; } = 0;
    public int TotalItemGalsaRo { get; set; } = 0;
    public decimal TotalQtyGalsaRo { get; set; } = 0;
    public List<CompareResponseDetailsGReceiveN> DetailsList { get; set; } = new List<CompareResponseDetailsGReceiveN>();



    /// <summary>
    /// Maps the first row of a document. The handler builds later rows into the result itself.
    /// </summary>
    public static CompareResponseGReceiveN MapFromEntity(ExecCompareResponseGReceiveN details, string ConnectionID, bool isEnableStockDepartmentControl = false)
    {
        var documentDetailsList = new List<CompareResponseDetailsGReceiveN>
        {
            CompareResponseDetailsGReceiveN.MapFromEntity(details)
        };
        // IsAllMatch is true only when the single detail has no "Y" flag and both the supplier IDs
        // and the stock department IDs are equal as strings. For example, supplier "A" on both
        // sides with department "D1" against "D2" gives false. On this first row, TotalItemGalsaRo
        // counts 1 for any flag value other than "Y".
        return new CompareResponseGReceiveN
        {
            DocumentMID = details.DocumentMID,
            DocumentDate = details.DocumentDate,
            IsPendingApproval = details.IsPendingApproval,
            IsEnableStockDepartmentControl = isEnableStockDepartmentControl,
            ConnectionID = ConnectionID,
            IsAllMatch = !documentDetailsList.Where(x=> x.IsQuantityMismatch == "Y" || x.IsMissingInGalsaRo == "Y" || x.IsMatchDocMismatch == "Y").Any()
                        &&
                        details.ERP_SupplierID == details.GalsaRo_SupplierID
                        &&
                        details.ERP_StockDepartmentID == details.GalsaRo_StockDepartmentID
            , 

            StockDepartmentIDGalsaRo = details.GalsaRo_StockDepartmentID,
            StockDepartmentIDERP = details.ERP_StockDepartmentID,
            SupplierIDGalsaRo = details.GalsaRo_SupplierID,
            SupplierIDERP = details.ERP_SupplierID,
            
            DetailsList = documentDetailsList,

            TotalItemGalsaRo = details.IsMissingInGalsaRo == "Y" ? 0 : 1,
            TotalItemERP = 1,
            TotalQtyGalsaRo = details.GalsaRo_Quantity,
            TotalQtyERP =  details.ERP_Quantity
        };
    }
}
