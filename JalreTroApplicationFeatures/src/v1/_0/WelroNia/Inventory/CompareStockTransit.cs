/*
 * Compares stock transit documents between the ERP and GalsaRo for one connection and date range.
 * The handler first asks IWelroNiaService whether the connection is set up, then uses Dapper to
 * call the WelroNia_CompareStockTransitList stored procedure on the shared database, which returns
 * one ExecCompareResponseStockTransit per item line. Those rows are folded into one
 * CompareResponseStockTransit per DocumentMID. The first row of each document goes through
 * MapFromEntity, and each later row is appended and added into that document's totals inside the
 * loop. The validator only checks that the connection id and both dates are present, and
 * exceptions are logged through ExceptionLogService and returned as ServerError.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using Dapper;
using JalreTro.AppResources;
using static Dapper.SqlMapper;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

/// <summary>
/// ConnectionID is the caller's id, which CheckWelroNiaSetup resolves to a connection. StartDate
/// and EndDate go to the stored procedure unchanged.
/// </summary>
public class CompareStockTransitListCommand : IRequest<Envelope<CompareStockTransitListResponse>>
{
    public string? ConnectionID { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}

public class CompareStockTransitListResponse
{
    /// <summary>
    /// Returned both on success and when the company is not set up, so a caller can tell an empty
    /// comparison from a missing setup.
    /// </summary>
    public CheckWelroNiaSetupResponse? CheckWelroNiaSetup { get; set; }
    public List<CompareResponseStockTransit>? CompareList { get; set; }
}

public class CompareResponseStockTransit
{
    public string? DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public string? ConnectionID { get; set; }
    /// <summary>
    /// The false default never reaches the caller, because MapFromEntity always sets this from the
    /// first line and the handler loop can only clear it.
    /// </summary>
    public bool IsAllMatch { get; set; } = false;
    /// <summary>
    /// Included the sum of all the total quantity from each DetailsList item.
    /// </summary>
    public decimal TotalQtyERP { get; set; } = 0;
    /// <summary>
    /// Included the sum of all the total quantity from each DetailsList item.
    /// </summary>
    public decimal TotalQtyGalsaRo { get; set; } = 0;
    public List<CompareResponseDetailsStockTransit> DetailsList { get; set; } = [];
    /// <summary>
    /// Every returned line adds one to TotalItemERP. Only lines with IsMissingInGalsaRo "N" add to
    /// TotalItemGalsaRo. For example, four lines with two missing give 4 and 2.
    /// </summary>
    public int TotalItemERP { get; set; } = 0;
    public int TotalItemGalsaRo { get; set; } = 0;

    /// <summary>
    /// Builds a group from a single row. DocumentDate comes only from this first row, so later rows
    /// of the same DocumentMID cannot change it.
    /// </summary>
    public static CompareResponseStockTransit MapFromEntity(ExecCompareResponseStockTransit details, string ConnectionID)
    {
        // With a one-element list, IsAllMatch is true only when this row has neither flag set to
        // "Y".
        var DetailsList = new List<CompareResponseDetailsStockTransit> { CompareResponseDetailsStockTransit.MapFromEntity(details) };

        return new CompareResponseStockTransit
        {
            DocumentMID = details.DocumentMID,
            DocumentDate = details.DocumentDate,
            ConnectionID = ConnectionID,
            IsAllMatch = !DetailsList.Where(x => x.IsQuantityMismatch == "Y" || x.IsMissingInGalsaRo == "Y").Any(),
            DetailsList = DetailsList,
            TotalItemGalsaRo = details.IsMissingInGalsaRo == "Y" ? 0 : 1,
            TotalItemERP = 1,
            TotalQtyGalsaRo = details.GalsaRo_Quantity,
            TotalQtyERP = details.ERP_Quantity
        };
    }
}

/// <summary>
/// StockID and StockUOMID are taken from the ERP side of the row, and the GalsaRo stock and UOM
/// columns are not carried into this shape.
/// </summary>
public class CompareResponseDetailsStockTransit
{
    public string? DocumentDID { get; set; }
    public string? DocumentMID { get; set; }
    public int ItemNo { get; set; }
    public string? StockID { get; set; }
    public string? StockUOMID { get; set; }
    public decimal QuantityERP { get; set; } = 0;
    public decimal QuantityGalsaRo { get; set; } = 0;
    public decimal QuantityDifference { get; set; } = 0;
    /// <summary>
    /// These "Y" defaults only apply to an object built without MapFromEntity, because
    /// MapFromEntity always copies both flags from the row.
    /// </summary>
    public string IsMissingInGalsaRo { get; set; } = "Y";
    public string IsQuantityMismatch { get; set; } = "Y";

    public static CompareResponseDetailsStockTransit MapFromEntity(ExecCompareResponseStockTransit details)
    {
        return new CompareResponseDetailsStockTransit
        {
            DocumentMID = details.DocumentMID,
            DocumentDID = details.DocumentDID,
            ItemNo = details.ItemNo,
            StockID = details.ERP_StockID,
            StockUOMID = details.ERP_UOM,
            QuantityERP = details.ERP_Quantity,
            QuantityGalsaRo = details.GalsaRo_Quantity,
            QuantityDifference = details.QuantityDifference,
            IsMissingInGalsaRo = details.IsMissingInGalsaRo,
            IsQuantityMismatch = details.IsQuantityMismatch
        };
    }
}

/// <summary>
/// Row shape returned by WelroNia_CompareStockTransitList, one row per line. Dapper maps by
/// property name, and absent columns leave the defaults in place.
/// </summary>
public class ExecCompareResponseStockTransit
{
    public string? DocumentDID { get; set; }
    public string? DocumentMID { get; set; }
    public int ItemNo { get; set; } = 0;
    public DateTime DocumentDate { get; set; }
    public string? ERP_StockID { get; set; }
    public string? GalsaRo_StockID { get; set; }
    public string? ERP_UOM { get; set; }
    public string? GalsaRo_UOM { get; set; }
    public decimal ERP_Quantity { get; set; } = 0;
    public decimal GalsaRo_Quantity { get; set; } = 0;
    public decimal QuantityDifference { get; set; } = 0;
    /// <summary>
    /// Because of the "Y" defaults, a result set without these columns makes every line count as
    /// missing and mismatched, so each document gets IsAllMatch false and TotalItemGalsaRo 0.
    /// </summary>
    public string IsMissingInGalsaRo { get; set; } = "Y";
    public string IsQuantityMismatch { get; set; } = "Y";
}

public class CompareStockTransitListCommandValidator : AbstractValidator<CompareStockTransitListCommand>
{
    public CompareStockTransitListCommandValidator()
    {
        // For a string, NotEmpty rejects null, an empty string and whitespace.
        RuleFor(v => v.ConnectionID)
            .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

        // For a DateTime, NotEmpty rejects only default(DateTime), which is DateTime.MinValue, so
        // an unset date fails but any real date passes.
        RuleFor(v => v.StartDate)
            .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_StartDate)));

        RuleFor(v => v.EndDate)
            .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_EndDate)));
    }
}

public class CompareStockTransitListHandler : IRequestHandler<CompareStockTransitListCommand, Envelope<CompareStockTransitListResponse>>
{
    private readonly IHttpContextAccessor _httpContext;
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;

    public CompareStockTransitListHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _httpContext = httpContextAccessor;
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    /// <summary>
    /// The steps run in order: check setup, choose between an empty Ok and BadRequest, open the
    /// shared database, run the procedure, then group its rows by DocumentMID.
    /// </summary>
    public async Task<Envelope<CompareStockTransitListResponse>> Handle(CompareStockTransitListCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var userId = _httpContext.GetUserId();
            // This call sits outside the inner try, so its exceptions are handled by the outer
            // catch.
            var CheckWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });

            // No WelroNia setup returns Ok with an empty list instead of an error.
            if (!CheckWelroNiaSetup.IsWelroNiaSetup)
                return Envelope<CompareStockTransitListResponse>.Result.Ok(new CompareStockTransitListResponse { CheckWelroNiaSetup = CheckWelroNiaSetup, CompareList = new() });

            // The setup exists but no connection was resolved. This returns before any database
            // connection is opened.
            if (CheckWelroNiaSetup.CurrentConnection == null)
                return Envelope<CompareStockTransitListResponse>.Result.BadRequest(String.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));

            var MultiTenantSharedDb = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
            // The using declaration disposes the connection when Handle leaves this scope,
            // including on the returns inside the catch blocks.
            using var connection = new SqlConnection(MultiTenantSharedDb);

            try
            {
                await connection.OpenAsync();

                var parameters = new DynamicParameters();
                // Passes the resolved AcWelroNiaConnectionID, typed as a string, rather than
                // request.ConnectionID.
                parameters.Add("@ConnectionID", CheckWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                parameters.Add("@StartDate", request.StartDate);
                parameters.Add("@EndDate", request.EndDate);

                // commandTimeout is in seconds. ToList buffers every row before grouping starts.
                var details = (await connection.QueryAsync<ExecCompareResponseStockTransit>(
                    "WelroNia_CompareStockTransitList",
                    parameters,
                    commandType: System.Data.CommandType.StoredProcedure,
                    commandTimeout: 1000)).ToList();

                var CompareList = new List<CompareResponseStockTransit>();

                // For example, rows (M1, ERP 5, GalsaRo 5, match), (M2, mismatch) and (M1, ERP 3,
                // missing) give the list [M1, M2]. M1 then has two details, TotalQtyERP 8,
                // TotalQtyGalsaRo 5, TotalItemERP 2, TotalItemGalsaRo 1 and IsAllMatch false.
                foreach (var item in details)
                {
                    // A linear search over the groups built so far, so one document's rows need
                    // not be adjacent. The list keeps documents in the order they first appear.
                    var existingCompareItem = CompareList
                        .Where(x => x.DocumentMID == item.DocumentMID)
                        .FirstOrDefault();

                    if (existingCompareItem != null)
                    {
                        // Add to existing item
                        existingCompareItem.DetailsList.Add(CompareResponseDetailsStockTransit.MapFromEntity(item));

                        // Update quantities
                        existingCompareItem.TotalQtyGalsaRo += item.GalsaRo_Quantity;
                        existingCompareItem.TotalQtyERP += item.ERP_Quantity;

                        // Update total items
                        if (item.IsMissingInGalsaRo == "N")
                            existingCompareItem.TotalItemGalsaRo += 1;

                        // IsAllMatch can only change from true to false here, never back.
                        if (item.IsMissingInGalsaRo == "Y" || item.IsQuantityMismatch == "Y")
                            existingCompareItem.IsAllMatch = false;

                        existingCompareItem.TotalItemERP += 1;

                    }
                    else
                    {
                        // Create new item
                        var newCompareItem = CompareResponseStockTransit.MapFromEntity(item, request.ConnectionID!);
                        CompareList.Add(newCompareItem);
                    }
                }

                var respond = new CompareStockTransitListResponse
                {
                    CheckWelroNiaSetup = CheckWelroNiaSetup,
                    CompareList = CompareList
                };

                return Envelope<CompareStockTransitListResponse>.Result.Ok(respond);
            }
            catch (SqlException ex)
            {
                // Handle database-specific errors
                await _exceptionLogService.LogExceptionError("Compare Stock Transit - Database Error", "ExecuteCompareStockTransitList",
                    JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                // SqlException is caught first because it is more specific. It covers failures
                // while opening the connection and while running the procedure.
                return Envelope<CompareStockTransitListResponse>.Result.ServerError($"Database operation failed: {ex.Message}");
            }
            catch (Exception ex)
            {
                // Handle general errors
                await _exceptionLogService.LogExceptionError("Compare Stock Transit", "Handle",
                    JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                // Catches every other exception from the open, query and grouping steps, such as
                // an InvalidOperationException from OpenAsync when the connection string is
                // missing.
                return Envelope<CompareStockTransitListResponse>.Result.ServerError($"Database operation failed: {ex.Message}");
            }
        }
        catch (Exception ex)
        {
            // Reached by exceptions thrown before the inner try, such as from GetUserId or
            // CheckWelroNiaSetup. The message still says "Database operation failed" whatever the
            // source.
            await _exceptionLogService.LogExceptionError("Compare Stock Transit", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
            return Envelope<CompareStockTransitListResponse>.Result.ServerError($"Database operation failed: {ex.Message}");
        }
    }
}
