/*
 * Compares stock inquiry documents between the ERP and GalsaRo for one connection and date range.
 * After IWelroNiaService confirms the setup and resolves the connection, the handler calls the
 * WelroNia_CompareStockInquiryList stored procedure through Dapper and gets one row per item line.
 * It then groups those rows by DocumentMID into CompareResponseStockInquiry entries, summing
 * quantities and line counts and clearing IsAllMatch whenever a line is missing in GalsaRo or
 * mismatched. The validator requires a connection id and both dates. Exceptions are logged through
 * ExceptionLogService and turned into a ServerError envelope.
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

namespace JalreTro.Application.Features.v1_0.WelroNia.Inventory;

/// <summary>
/// The dates are passed to the stored procedure as given. The handler does not compare them with
/// each other.
/// </summary>
public class CompareStockInquiryListCommand : IRequest<Envelope<CompareStockInquiryListResponse>>
{
    public string? ConnectionID { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}

public class CompareStockInquiryListResponse
{
    public CheckWelroNiaSetupResponse? CheckWelroNiaSetup { get; set; }
    /// <summary>
    /// One entry per distinct DocumentMID, in the order each document first appears in the
    /// procedure's rows.
    /// </summary>
    public List<CompareResponseStockInquiry>? CompareList { get; set; }
}

public class CompareResponseStockInquiry
{
    public string? DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public string? ConnectionID { get; set; }
    /// <summary>
    /// Starts from the first line's flags in MapFromEntity. After that, the handler only ever sets
    /// it to false.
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
    public List<CompareResponseDetailsStockInquiry> DetailsList { get; set; } = [];
    /// <summary>
    /// TotalItemERP counts every line returned for the document. TotalItemGalsaRo counts only lines
    /// with IsMissingInGalsaRo "N". For example, three lines with one missing give 3 and 2.
    /// </summary>
    public int TotalItemERP { get; set; } = 0;
    public int TotalItemGalsaRo { get; set; } = 0;

    /// <summary>
    /// Opens a document group from its first row. The handler appends later rows that share the
    /// same DocumentMID. ConnectionID is the caller's value, not the resolved
    /// AcWelroNiaConnectionID.
    /// </summary>
    public static CompareResponseStockInquiry MapFromEntity(ExecCompareResponseStockInquiry details, string ConnectionID)
    {
        // A single-element list, so IsAllMatch is true only when the first row's
        // IsQuantityMismatch and IsMissingInGalsaRo are both something other than "Y".
        var DetailsList = new List<CompareResponseDetailsStockInquiry> { CompareResponseDetailsStockInquiry.MapFromEntity(details) };

        return new CompareResponseStockInquiry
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
/// Holds one line per procedure row. StockID and StockUOMID come from the ERP columns, and the
/// GalsaRo stock and UOM values are dropped.
/// </summary>
public class CompareResponseDetailsStockInquiry
{
    public string? DocumentDID { get; set; }
    public string? DocumentMID { get; set; }
    public int ItemNo { get; set; }
    public string? StockID { get; set; }
    public string? StockUOMID { get; set; }
    public decimal QuantityERP { get; set; } = 0;
    public decimal QuantityGalsaRo { get; set; } = 0;
    /// <summary>
    /// Copied from the procedure's QuantityDifference column, not calculated here.
    /// </summary>
    public decimal QuantityDifference { get; set; } = 0;
    public string IsMissingInGalsaRo { get; set; } = "Y";
    public string IsQuantityMismatch { get; set; } = "Y";

    public static CompareResponseDetailsStockInquiry MapFromEntity(ExecCompareResponseStockInquiry details)
    {
        return new CompareResponseDetailsStockInquiry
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
/// One row per item line from WelroNia_CompareStockInquiryList. Dapper matches columns by these
/// property names, and a property with no matching column keeps its default.
/// </summary>
public class ExecCompareResponseStockInquiry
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
    /// A row whose result set lacks these columns keeps "Y", so it counts as missing and
    /// mismatched, which clears IsAllMatch and adds nothing to TotalItemGalsaRo.
    /// </summary>
    public string IsMissingInGalsaRo { get; set; } = "Y";
    public string IsQuantityMismatch { get; set; } = "Y";
}

public class CompareStockInquiryListCommandValidator : AbstractValidator<CompareStockInquiryListCommand>
{
    public CompareStockInquiryListCommandValidator()
    {
        // NotEmpty on a string rejects null, an empty string and whitespace. CascadeMode.Stop ends
        // this rule chain at the first failure.
        RuleFor(v => v.ConnectionID)
            .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

        // NotEmpty on a DateTime fails only for DateTime.MinValue, the default that an omitted
        // date leaves behind.
        RuleFor(v => v.StartDate)
            .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_StartDate)));

        RuleFor(v => v.EndDate)
            .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_EndDate)));
    }
}

public class CompareStockInquiryListHandler : IRequestHandler<CompareStockInquiryListCommand, Envelope<CompareStockInquiryListResponse>>
{
    private readonly IHttpContextAccessor _httpContext;
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;

    public CompareStockInquiryListHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _httpContext = httpContextAccessor;
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    /// <summary>
    /// Returns Ok with an empty list when the company is not set up, BadRequest when the connection
    /// cannot be resolved, and otherwise Ok with the grouped comparison.
    /// </summary>
    public async Task<Envelope<CompareStockInquiryListResponse>> Handle(CompareStockInquiryListCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var userId = _httpContext.GetUserId();
            // This runs before the inner try, so a failure here is caught by the outer handler.
            var CheckWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });

            // A company without WelroNia setup gets Ok with an empty list. Callers must read
            // CheckWelroNiaSetup to tell "not set up" apart from "nothing found".
            if (!CheckWelroNiaSetup.IsWelroNiaSetup)
                return Envelope<CompareStockInquiryListResponse>.Result.Ok(new CompareStockInquiryListResponse { CheckWelroNiaSetup = CheckWelroNiaSetup, CompareList = new() });

            // Setup is present but no current connection was found. This returns BadRequest before
            // any SQL connection is created.
            if (CheckWelroNiaSetup.CurrentConnection == null)
                return Envelope<CompareStockInquiryListResponse>.Result.BadRequest(String.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));

            var MultiTenantSharedDb = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
            // The shared database is the same for every tenant. The procedure is scoped through
            // the @ConnectionID parameter.
            using var connection = new SqlConnection(MultiTenantSharedDb);

            try
            {
                await connection.OpenAsync();

                var parameters = new DynamicParameters();
                // Sends the resolved AcWelroNiaConnectionID, not request.ConnectionID. Dapper
                // infers the parameter type from the value.
                parameters.Add("@ConnectionID", CheckWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID);
                parameters.Add("@StartDate", request.StartDate);
                parameters.Add("@EndDate", request.EndDate);

                // commandTimeout is 1000 seconds. ToList reads all rows into memory before the
                // connection is disposed inside the loop below.
                var details = (await connection.QueryAsync<ExecCompareResponseStockInquiry>(
                    "WelroNia_CompareStockInquiryList",
                    parameters,
                    commandType: System.Data.CommandType.StoredProcedure,
                    commandTimeout: 1000)).ToList();

                var CompareList = new List<CompareResponseStockInquiry>();

                // For example, rows (D1, ERP 4, GalsaRo 4, match), (D1, ERP 2, GalsaRo 0, missing)
                // and (D2, match) give D1 with TotalQtyERP 6, TotalQtyGalsaRo 4, TotalItemERP 2,
                // TotalItemGalsaRo 1 and IsAllMatch false, plus D2 with IsAllMatch true.
                foreach (var item in details)
                {
                    // Searches every group built so far for each row, so the rows need not be
                    // sorted by DocumentMID.
                    var existingCompareItem = CompareList
                        .Where(x => x.DocumentMID == item.DocumentMID)
                        .FirstOrDefault();

                    if (existingCompareItem != null)
                    {
                        // Add to existing item
                        existingCompareItem.DetailsList.Add(CompareResponseDetailsStockInquiry.MapFromEntity(item));

                        // Update quantities
                        existingCompareItem.TotalQtyGalsaRo += item.GalsaRo_Quantity;
                        existingCompareItem.TotalQtyERP += item.ERP_Quantity;

                        // Update total items
                        if (item.IsMissingInGalsaRo == "N")
                            existingCompareItem.TotalItemGalsaRo += 1;

                        // Either flag set to "Y" on any later line makes the whole document not
                        // match.
                        if (item.IsMissingInGalsaRo == "Y" || item.IsQuantityMismatch == "Y")
                            existingCompareItem.IsAllMatch = false;

                        existingCompareItem.TotalItemERP += 1;

                    }
                    else
                    {
                        // Create new item
                        var newCompareItem = CompareResponseStockInquiry.MapFromEntity(item, request.ConnectionID!);
                        CompareList.Add(newCompareItem);
                    }
                    // The rows are already in memory, so the loop keeps running after this first
                    // disposal. The using declaration disposes the connection again at the end of
                    // the scope.
                    connection.Dispose();
                }

                var respond = new CompareStockInquiryListResponse
                {
                    CheckWelroNiaSetup = CheckWelroNiaSetup,
                    CompareList = CompareList
                };

                return Envelope<CompareStockInquiryListResponse>.Result.Ok(respond);
            }
            catch (SqlException ex)
            {
                // Handle database-specific errors
                await _exceptionLogService.LogExceptionError("Compare Stock Inquiry - Database Error", "ExecuteCompareStockInquiryList",
                    JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                // SqlException comes before the general catch because it is more specific. It
                // covers failures while opening the connection and while running the procedure.
                return Envelope<CompareStockInquiryListResponse>.Result.ServerError($"Database operation failed: {ex.Message}");
            }
            catch (Exception ex)
            {
                // Handle general errors
                await _exceptionLogService.LogExceptionError("Compare Stock Inquiry - Database Error", "ExecuteCompareStockInquiryList",
                    JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                // Handles other exceptions from the open, query and grouping steps, for example
                // OpenAsync throwing when the connection string is missing. It logs under the same
                // labels as the SQL case.
                return Envelope<CompareStockInquiryListResponse>.Result.ServerError($"Database operation failed: {ex.Message}");
            }
        }
        catch (Exception ex)
        {
            // Catches exceptions thrown before the inner try, such as from GetUserId or the setup
            // check. It uses the general "Handle" label, although the returned message still
            // mentions a database operation.
            await _exceptionLogService.LogExceptionError("Compare Stock Inquiry", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
            return Envelope<CompareStockInquiryListResponse>.Result.ServerError($"Database operation failed: {ex.Message}");
        }
    }
}
