/*
 * Compares stock transfer documents between the ERP and GalsaRo sides for one WelroNia connection
 * and date range. The handler checks the WelroNia setup and then runs a stored procedure on the
 * shared tenant database, which returns one row per document line. Rows are grouped by DocumentMID
 * into CompareResponseStockTransfer headers, each holding its lines as
 * CompareResponseDetailsStockTransfer. The first row of a document builds the header through
 * MapFromEntity, and the loop in Handle folds each later row into that header's totals and
 * IsAllMatch flag. Errors are logged with the serialized request and returned as ServerError.
 */
using Dapper;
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
using static Dapper.SqlMapper;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// MediatR handler for CompareStockTransferListCommand. Exceptions raised inside Handle are
    /// caught, logged and turned into a ServerError envelope.
    /// </summary>
    public class CompareStockTransferListHandler : IRequestHandler<CompareStockTransferListCommand, Envelope<CompareStockTransferListResponse>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public CompareStockTransferListHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService
            , ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _httpContextAccessor = httpContextAccessor;
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        /// <summary>
        /// The steps run in a fixed order: setup check, connection lookup, query, then grouping.
        /// Only the grouping depends on the order of rows that the procedure returns.
        /// </summary>
        public async Task<Envelope<CompareStockTransferListResponse>> Handle(CompareStockTransferListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                #region Check WelroNia Connection Setup

                var UserId = _httpContextAccessor.GetUserId();

                var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(
                   new Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupCommand
                   {
                       ConnectionID = request.ConnectionID
                   });

                // When WelroNia is not set up, this returns Ok with an empty list. The caller then
                // reads CheckWelroNiaSetup to see why nothing was compared.
                if (!checkWelroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<CompareStockTransferListResponse>.Result.Ok(
                         new CompareStockTransferListResponse
                         {
                             CheckWelroNiaSetup = checkWelroNiaSetup,
                             CompareList = new List<CompareResponseStockTransfer>()
                         }); ;
                }
                // The setup passed but no connection record was found, so the later read of
                // AcWelroNiaConnectionID would fail. This returns BadRequest instead.
                if (checkWelroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<CompareStockTransferListResponse>
                    .Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound,
                    AppResources.Resource.WelroNia_DBConnection), false);

                }

                // The shared multi-tenant database is always used here. The WelroNia connection is
                // chosen inside the procedure through the @ConnectionID parameter, not through a
                // separate connection string.
                var SourceConnectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                #endregion

                // The using declaration disposes the connection when Handle returns, on the Ok
                // path and on every catch path. A failure in OpenAsync is outside the inner try,
                // so it reaches the outer catch.
                using var connection = new SqlConnection(SourceConnectionString);
                await connection.OpenAsync();

                #region Pass Parameter Into stored Procedure
                var parameters = new DynamicParameters();

                // The procedure gets AcWelroNiaConnectionID from the connection record, not
                // request.ConnectionID. request.ConnectionID is only copied onto each header.
                parameters.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                // No DbType is given for the dates, so Dapper infers the parameter types from
                // their runtime values.
                parameters.Add("@StartDate", request.StartDate);
                parameters.Add("@EndDate", request.EndDate);

                #endregion

                try
                {
                    #region Execute Stored Procedure

                    // commandTimeout is in seconds, so the procedure may run for up to 1000
                    // seconds. ToList reads every row before mapping starts. Lines of one document
                    // need not be adjacent, because the lookup below scans the whole list each
                    // time.
                    var listCompareResponse =
                       (await connection.QueryAsync<ExecCompareResponseStockTransfer>(
                       "WelroNia_CompareStockTransferList",
                       parameters,
                       commandType: System.Data.CommandType.StoredProcedure,
                       commandTimeout: 1000)
                       ).ToList();
                    #endregion

                    #region Mapping

                    var compareList = new List<CompareResponseStockTransfer>();

                    foreach (var details in listCompareResponse)
                    {
                        // DocumentMID is matched exactly and case-sensitively, and all rows with a
                        // null DocumentMID fall into one header. Headers keep the order in which
                        // their first row appeared.
                        var existingEntry = compareList.Where(x => x.DocumentMID == details.DocumentMID).FirstOrDefault();

                        if (existingEntry != null)
                        {
                            existingEntry.DetailsList.Add(CompareResponseDetailsStockTransfer.MapFromEntity(details));
                            // Quantities sum per document. For example, two lines with ERP 5 and 3
                            // and GalsaRo 5 and 0 give TotalQtyERP 8 and TotalQtyGalsaRo 5.
                            existingEntry.TotalQtyGalsaRo += details.GalsaRo_Quantity;
                            existingEntry.TotalQtyERP += details.ERP_Quantity;

                            // Only an exact "N" adds to the GalsaRo item count. The first row of a
                            // document is counted by a different test in MapFromEntity.
                            if (details.IsMissingInGalsaRo == "N")
                            {
                                existingEntry.TotalItemGalsaRo += 1;
                            }

                            // IsAllMatch is only ever cleared here and never set back to true, so
                            // one flagged line marks the whole document. Flags must be an exact
                            // uppercase "Y" to count. Supplier IDs are compared only when the
                            // first row builds the header.
                            if (details.IsMissingInGalsaRo == "Y" || details.IsQuantityMismatch == "Y" || details.IsMatchDocMismatch == "Y")
                            {
                                existingEntry.IsAllMatch = false;
                            }

                            // Every row counts as one ERP item. For example, 3 rows with one
                            // missing in GalsaRo give TotalItemERP 3 and TotalItemGalsaRo 2.
                            existingEntry.TotalItemERP += 1; //Total Item

                        }
                        else
                        {
                            // The first row seen for a DocumentMID creates the header with one
                            // detail line and its own counts, which later rows then add to.
                            var mapped = CompareResponseStockTransfer.MapFromEntity(details, request.ConnectionID);
                            compareList.Add(mapped);
                        }

                    }
                    #endregion

                    var response = new CompareStockTransferListResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        CompareList = compareList
                    };


                    return Envelope<CompareStockTransferListResponse>.Result.Ok(response);
                }
                catch (SqlException sqlEx)
                {
                    // Only failures from the query and the mapping reach these two catches. A
                    // SqlException is logged under its own label, and anything else is logged by
                    // the next catch.
                    await _exceptionLogService.LogExceptionError(
                         "Compare Stock Adjustment - Database Error",
                         "ExecuteCompareStockAdjustmentList",
                          JsonConvert.SerializeObject(sqlEx),
                          JsonConvert.SerializeObject(request)
                     );
                    return Envelope<CompareStockTransferListResponse>.Result
                      .ServerError("Database operation failed: " + sqlEx.Message, false);
                }
                catch (Exception ex)
                {
                    await _exceptionLogService.LogExceptionError(
                       "Compare Stock Adjustment",
                       "Handle",
                        JsonConvert.SerializeObject(ex),
                        JsonConvert.SerializeObject(request)
                    );
                    return Envelope<CompareStockTransferListResponse>.Result
                     .ServerError("Database operation failed: " + ex.Message, false);
                }

            }
            catch (Exception ex)
            {
                // Catches failures before the query starts, such as the setup check, reading the
                // configuration or opening the connection.
                await _exceptionLogService.LogExceptionError(
                   "Compare Stock Adjustment",
                   "Handle",
                    JsonConvert.SerializeObject(ex),
                    JsonConvert.SerializeObject(request)
                );
                return Envelope<CompareStockTransferListResponse>.Result
                 .ServerError("Database operation failed: " + ex.Message, false);
            }
        }
    }

    /// <summary>
    /// When WelroNia is not set up, CompareList is an empty list rather than null.
    /// </summary>
    public class CompareStockTransferListResponse
    {
        /// <summary>
        /// This is filled on every Ok path, so the caller can see the setup state even when
        /// CompareList is empty.
        /// </summary>
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public List<CompareResponseStockTransfer> CompareList { get; set; }

    }
    /// <summary>
    /// One compared document, with its lines and summed totals. Handle builds and updates it only
    /// through MapFromEntity and the grouping loop.
    /// </summary>
    public class CompareResponseStockTransfer
    {
        public string DocumentMID { get; set; }
        public DateTime DocumentDate { get; set; }
        public string ConnectionID { get; set; }
        public string SupplierIDERP { get; set; }
        public string SupplierIDGalsaRo { get; set; }
        public decimal TotalQtyERP { get; set; } = 0;
        public decimal TotalQtyGalsaRo { get; set; } = 0;
        public int TotalItemERP { get; set; } = 0;
        public int TotalItemGalsaRo { get; set; } = 0;
        /// <summary>
        /// The false default only applies to an object built without MapFromEntity, which always
        /// computes the flag.
        /// </summary>
        public bool IsAllMatch { get; set; } = false;
        public List<CompareResponseDetailsStockTransfer> DetailsList { get; set; } = new();

        /// <summary>
        /// Builds a header from a document's first row. For example, a row with IsMissingInGalsaRo
        /// "Y" gives TotalItemGalsaRo 0, TotalItemERP 1 and IsAllMatch false. A row with all three
        /// flags "N" and equal supplier IDs gives IsAllMatch true. Two null supplier IDs also
        /// compare equal here.
        /// </summary>
        public static CompareResponseStockTransfer MapFromEntity(ExecCompareResponseStockTransfer details, string ConnectionID)
        {
            // The list has only this one line, so the Where check below is just a test of this
            // row's three flags.
            List<CompareResponseDetailsStockTransfer> list = [CompareResponseDetailsStockTransfer.MapFromEntity(details)];

            return new CompareResponseStockTransfer
            {
                DocumentMID = details.DocumentMID,
                DocumentDate = details.DocumentDate,
                ConnectionID = ConnectionID,
                IsAllMatch = !(list.Where(x => x.IsQuantityMismatch == "Y" || x.IsMissingInGalsaRo == "Y" || x.IsMatchDocMismatch == "Y").Any()) && details.ERPSupplierID == details.GalsaRoSupplierID,
                SupplierIDGalsaRo = details.GalsaRoSupplierID,
                SupplierIDERP = details.ERPSupplierID,
                DetailsList = list,
                TotalItemGalsaRo = details.IsMissingInGalsaRo == "Y" ? 0 : 1, //if Item is qty only Missing from galsaro Item count = 0
                TotalItemERP = 1,
                TotalQtyGalsaRo = details.GalsaRo_Quantity,
                TotalQtyERP = details.ERP_Quantity
            };
        }
    }
    /// <summary>
    /// One document line as returned to the caller. StockID and StockUOMID come only from the ERP
    /// columns of the row, and the GalsaRo stock and UOM columns are not copied.
    /// </summary>
    public class CompareResponseDetailsStockTransfer
    {
        public string DocumentDID { get; set; }
        public string DocumentMID { get; set; }
        public int ItemNo { get; set; }
        public string StockID { get; set; }
        public string StockUOMID { get; set; }
        public decimal QuantityERP { get; set; } = 0;
        public decimal QuantityGalsaRo { get; set; } = 0;
        public decimal QuantityDifference { get; set; } = 0;
        /// <summary>
        /// These "Y" and "-" defaults last only without MapFromEntity. MapFromEntity copies every
        /// flag and match field from the row, nulls included.
        /// </summary>
        public string IsMissingInGalsaRo { get; set; } = "Y";
        public string IsQuantityMismatch { get; set; } = "Y";
        public string MatchDocNoERP { get; set; } = "-";
        public string MatchDocNoGalsaRo { get; set; } = "-";
        public string MatchTypeERP { get; set; } = "-";
        public string MatchTypeGalsaRo { get; set; } = "-";
        public int MatchItemNoERP { get; set; } = 0;
        public int MatchItemNoGalsaRo { get; set; } = 0;
        public string IsMatchDocMismatch { get; set; } = "Y";

        /// <summary>
        /// Copies one raw procedure row field by field. QuantityDifference comes straight from the
        /// procedure and is not recomputed from the two quantities.
        /// </summary>
        public static CompareResponseDetailsStockTransfer MapFromEntity(ExecCompareResponseStockTransfer details)
        {
            return new CompareResponseDetailsStockTransfer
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
                IsQuantityMismatch = details.IsQuantityMismatch,
                MatchDocNoERP = details.MatchDocNoERP,
                MatchDocNoGalsaRo = details.MatchDocNoGalsaRo,
                MatchTypeERP = details.MatchTypeERP,
                MatchTypeGalsaRo = details.MatchTypeGalsaRo,
                MatchItemNoGalsaRo = details.MatchItemNoGalsaRo,
                MatchItemNoERP = details.MatchItemNoERP,
                IsMatchDocMismatch = details.IsMatchDocMismatch
            };
        }
    }
    /// <summary>
    /// Raw row shape of WelroNia_CompareStockTransferList. Dapper maps the result columns onto
    /// these properties by name. The initializers remain for any column the procedure does not
    /// return, so a missing flag column reads as "Y".
    /// </summary>
    public class ExecCompareResponseStockTransfer
    {
        public string DocumentDID { get; set; }
        public string DocumentMID { get; set; }
        public int ItemNo { get; set; } = 0;
        public DateTime DocumentDate { get; set; }
        public string ERPSupplierID { get; set; }
        public string GalsaRoSupplierID { get; set; }
        public string ERP_StockID { get; set; }
        public string GalsaRo_StockID { get; set; }
        public string ERP_UOM { get; set; }
        public string GalsaRo_UOM { get; set; }
        public decimal ERP_Quantity { get; set; } = 0;
        public decimal GalsaRo_Quantity { get; set; } = 0;
        public decimal QuantityDifference { get; set; } = 0;
        public string IsMissingInGalsaRo { get; set; } = "Y";
        public string IsQuantityMismatch { get; set; } = "Y";
        public string MatchDocNoERP { get; set; } = "-";
        public string MatchDocNoGalsaRo { get; set; } = "-";
        public string MatchTypeERP { get; set; } = "-";
        public string MatchTypeGalsaRo { get; set; } = "-";
        public int MatchItemNoERP { get; set; } = 0;
        public int MatchItemNoGalsaRo { get; set; } = 0;
        public string IsMatchDocMismatch { get; set; } = "Y";
    }
}
