/*
 * Compares supplier goods-return notes between ERP and GalsaRo for a date range by calling one
 * stored procedure and folding its flat rows into per-document summaries. The handler checks
 * WelroNia setup through IWelroNiaService first, returns early when setup is off or has no current
 * connection, and then opens a connection from the MultiTenantSharedDbConnection string. Each
 * returned row becomes a detail line. The first row of a document creates its summary through
 * CompareResponseGReturnN.MapFromEntity, and later rows with the same DocumentMID are appended,
 * adding to the counts and totals and clearing the match flag on any mismatch. Failures are logged
 * through ExceptionLogService and returned as a server error carrying the exception message.
 */
using Dapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System.Data;
using System.Runtime.CompilerServices;
using JalreTro.Application.Common.Extensions;
using Microsoft.Extensions.Configuration;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    /// <summary>
    /// Compares supplier goods-return notes between ERP and GalsaRo for a date range. It returns
    /// one entry per document, each holding its lines, counts, quantity totals and a match flag.
    /// </summary>
    public class CompareSupGoodsReturnNoteListHandler : IRequestHandler<CompareSupGoodsReturnNoteListCommand, Envelope<CompareSupGoodsReturnNoteListResponse>>
    {
        /// <summary>
        /// The configuration supplies the shared connection string, and the WelroNia service
        /// decides whether a comparison runs at all.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IWelroNiaService _IWelroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public CompareSupGoodsReturnNoteListHandler(
           IHttpContextAccessor httpContextAccessor,
           IApplicationDbContext dbContext,
           IWelroNiaService welroNiaService,
           IAuditService auditService, ExceptionLogService exceptionLogService,
           IConfiguration configuration)
        {
            _httpContextAccessor = httpContextAccessor;
            _IWelroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        public async Task<Envelope<CompareSupGoodsReturnNoteListResponse>>Handle(CompareSupGoodsReturnNoteListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var userId = _httpContextAccessor.GetUserId();
                // The setup check uses the request's ConnectionID. Its result decides both early
                // exits and is echoed back in every successful response.
                var checkWelroNiaSetup = await _IWelroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                });

                // When WelroNia is not set up, the result is a success with an empty list, so the
                // caller can still read the setup state.
                if (!checkWelroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<CompareSupGoodsReturnNoteListResponse>.Result.Ok(new CompareSupGoodsReturnNoteListResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        CompareList = new List<CompareResponseGReturnN>()
                    });
                }

                // Setup can succeed while still lacking a current connection. Without it there is
                // no WelroNia connection ID to pass to the stored procedure, so the request is
                // answered as a bad request rather than a server error.
                if (checkWelroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<CompareSupGoodsReturnNoteListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                // The comparison runs on the shared multi-tenant database named by this connection
                // string, not through the application DbContext. The using declaration disposes
                // the connection when Handle returns, on success or error.
                var multiTenantConnection = _configuration.GetConnectionString("MultiTenantSharedDbConnection")!;
                using var galsaRoConn = new SqlConnection(multiTenantConnection);

                // Opening happens before the inner try, so a failure here is logged by the outer
                // catch under the general label rather than as a database error.
                await galsaRoConn.OpenAsync();

                var parameters = new DynamicParameters();
                // The procedure receives the WelroNia connection ID from the setup result, while
                // the response later stamps each document with request.ConnectionID. Dapper infers
                // the types of the date parameters from the request values.
                parameters.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                parameters.Add("@StartDate", request.StartDate);
                parameters.Add("@EndDate", request.EndDate);

                try
                {
                    // Dapper's commandTimeout is in seconds, so the procedure may run for up to
                    // 1000 seconds. ToList buffers every row before grouping starts.
                    var details = (await galsaRoConn.QueryAsync<ExecCompareResponseGReturnN>(
                    "WelroNia_CompareSupGoodsReturnNoteList",
                    parameters,
                    commandType: CommandType.StoredProcedure,
                    commandTimeout: 1000)).ToList();

                    // Documents appear in order of their first row. The rows of one document need
                    // not be adjacent, because each row searches the list built so far.
                    var CompareResponseGReturnNList = new List<CompareResponseGReturnN>();

                    foreach (var item in details)
                    {
                        // The string comparison is ordinal and case-sensitive, so IDs that differ
                        // only in case or trailing spaces form separate documents.
                        var existingCompareResponse = CompareResponseGReturnNList.FirstOrDefault(x => x.DocumentMID == item.DocumentMID);

                        if (existingCompareResponse != null)
                        {
                            // DocumentDate, IsPendingApproval and the supplier and department IDs
                            // stay as set by the document's first row. Later rows only add detail
                            // lines and totals.
                            existingCompareResponse.DetailsList.Add(CompareResponseDetailsGReturnN.MapFromEntity(item));

                            // The sums run over every row of the document. With ERP quantities 5,
                            // 3 and 2 and GalsaRo quantities 5, 3 and 0, TotalQtyERP is 10 and
                            // TotalQtyGalsaRo is 8.
                            existingCompareResponse.TotalQtyGalsaRo += item.GalsaRo_Quantity;
                            existingCompareResponse.TotalQtyERP += item.ERP_Quantity;

                            // Only rows flagged exactly "N" count as present in GalsaRo. For
                            // example, a document with three rows where only the second is "Y"
                            // ends with TotalItemERP 3 and TotalItemGalsaRo 2.
                            if (item.IsMissingInGalsaRo == "N")
                            {
                                existingCompareResponse.TotalItemGalsaRo += 1;
                            }

                            if (item.IsMissingInGalsaRo == "Y" || item.IsQuantityMismatch == "Y" || item.IsMatchDocMismatch == "Y")
                            {
                                // Once false, IsAllMatch is never set back to true, so one flagged
                                // row marks the whole document. Supplier and department IDs are
                                // compared only on the first row.
                                existingCompareResponse.IsAllMatch = false;
                            }

                            // Every row counts toward the ERP side, including rows missing in
                            // GalsaRo.
                            existingCompareResponse.TotalItemERP += 1;
                        }
                        else
                        {
                            // The first row already counts as one ERP item and supplies the
                            // starting totals, which is why later rows add to the counters instead
                            // of setting them.
                            var newCompareResponse = CompareResponseGReturnN.MapFromEntity(item, request.ConnectionID);
                            CompareResponseGReturnNList.Add(newCompareResponse);
                        }
                    }

                    // An empty result from the procedure still yields a successful response, with
                    // an empty CompareList.
                    var response = new CompareSupGoodsReturnNoteListResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        CompareList = CompareResponseGReturnNList
                    };

                    return Envelope<CompareSupGoodsReturnNoteListResponse>.Result.Ok(response);
                }
                catch (SqlException ex)
                {
                    // SqlException has to be caught before the general Exception clause. It covers
                    // errors raised while running the procedure and gets its own log label. Both
                    // the exception and the request are serialized to JSON for the log.
                    await _exceptionLogService.LogExceptionError(
                        "Compare Goods Return Note - Database Error",
                        "ExecuteCompareGoodsReturnNoteList",
                        JsonConvert.SerializeObject(ex),
                        JsonConvert.SerializeObject(request)
                    );
                    return Envelope<CompareSupGoodsReturnNoteListResponse>.Result.ServerError($"Database operation failed: {ex.Message}", false);
                }
                catch (Exception ex)
                {
                    // Any other error raised by the query or the grouping is logged under the
                    // handler's general label.
                    await _exceptionLogService.LogExceptionError(
                        "Compare Goods Return Note",
                        "Handle",
                        JsonConvert.SerializeObject(ex),
                        JsonConvert.SerializeObject(request)
                    );
                    return Envelope<CompareSupGoodsReturnNoteListResponse>.Result.ServerError($"Database operation failed: {ex.Message}", false);
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers the setup check, reading the connection string and
                // opening the connection. All three catch paths return the same ServerError shape
                // with the exception message.
                await _exceptionLogService.LogExceptionError(
                    "Compare Goods Return Note",
                    "Handle",
                    JsonConvert.SerializeObject(ex),
                    JsonConvert.SerializeObject(request)
                );
                return Envelope<CompareSupGoodsReturnNoteListResponse>.Result.ServerError($"Database operation failed: {ex.Message}", false);
            }
        }
    }

    /// <summary>
    /// Both success paths fill CheckWelroNiaSetup, so an empty CompareList can be read together
    /// with the setup result.
    /// </summary>
    public class CompareSupGoodsReturnNoteListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public List<CompareResponseGReturnN> CompareList { get; set; }
    }

    /// <summary>
    /// One goods-return document, holding the header IDs from both systems, its detail lines and
    /// the counts and totals built by the handler.
    /// </summary>
    public class CompareResponseGReturnN
    {
        public bool IsPendingApproval { get; set; }= false;

        /// <summary>
        /// Defaults to false, but MapFromEntity always sets it from the first row, and the handler
        /// can afterwards only clear it.
        /// </summary>
        public bool IsAllMatch { get; set; } = false;

        public string DocumentMID { get; set; }
        public DateTime DocumentDate { get; set; }
        /// <summary>
        /// Set from the request's ConnectionID, not from the connection ID sent to the stored
        /// procedure.
        /// </summary>
        public string ConnectionID { get; set; }

        public List<CompareResponseDetailsGReturnN> DetailsList { get; set; } = new List<CompareResponseDetailsGReturnN>();
        public string StockDepartmentIDERP { get; set; }
        public string StockDepartmentIDGalsaRo { get; set; }
        public string SupplierIDERP { get; set; }
        public string SupplierIDGalsaRo { get; set; }
        /// <summary>
        /// The counts start at zero here, but MapFromEntity sets them from the first row.
        /// TotalItemERP counts every row of the document, and TotalItemGalsaRo counts the rows
        /// whose flags mark them as present.
        /// </summary>
        public int TotalItemERP { get; set; } = 0;
        public int TotalItemGalsaRo { get; set; } = 0;
        public decimal TotalQtyERP { get; set; } = 0;
        public decimal TotalQtyGalsaRo { get; set; } = 0;

        /// <summary>
        /// Builds a document summary from its first row. That row counts as present in GalsaRo
        /// unless its flag is exactly "Y", whereas the handler counts later rows only when the flag
        /// is exactly "N". For example, a first row with ERP quantity 4, GalsaRo quantity 0 and
        /// IsMissingInGalsaRo "Y" gives TotalItemERP 1, TotalItemGalsaRo 0, TotalQtyERP 4 and
        /// TotalQtyGalsaRo 0.
        /// </summary>
        public static CompareResponseGReturnN MapFromEntity(ExecCompareResponseGReturnN details, string ConnectionID)
        {
            // The list holds one element, so the Where below checks only this row's three flags.
            var documentDetails = new List<CompareResponseDetailsGReturnN>
            {
                CompareResponseDetailsGReturnN.MapFromEntity(details)
            };

            // IsAllMatch is true only when none of the row's three flags is "Y" and both the
            // supplier and the stock department IDs agree between ERP and GalsaRo. These string
            // comparisons are ordinal, and two null IDs count as equal.
            return new CompareResponseGReturnN
            {
                DocumentMID = details.DocumentMID,
                DocumentDate = details.DocumentDate,
                IsPendingApproval = details.IsPendingApproval,
                ConnectionID = ConnectionID,
                IsAllMatch = documentDetails.Where(x => x.IsQuantityMismatch == "Y" ||
                                                          x.IsMissingInGalsaRo == "Y" || x.IsMatchDocMismatch == "Y").Count() == 0 &&
                                                          details.ERP_SupplierID == details.GalsaRo_SupplierID &&
                                                          details.ERP_StockDepartmentID == details.GalsaRo_StockDepartmentID,
                StockDepartmentIDGalsaRo = details.GalsaRo_StockDepartmentID,
                StockDepartmentIDERP = details.ERP_StockDepartmentID,
                SupplierIDGalsaRo = details.GalsaRo_SupplierID,
                SupplierIDERP = details.ERP_SupplierID,
                DetailsList = documentDetails,
                TotalItemGalsaRo = details.IsMissingInGalsaRo == "Y" ? 0 : 1,
                TotalItemERP = 1,
                TotalQtyGalsaRo = details.GalsaRo_Quantity,
                TotalQtyERP = details.ERP_Quantity
            };
        }
    }

    /// <summary>
    /// One compared line of a document, copied field by field from a procedure row.
    /// </summary>
    public class CompareResponseDetailsGReturnN
    {
        public string DocumentDID { get; set; }
        public string DocumentMID { get; set; }
        public int ItemNo { get; set; }
        public string StockID { get; set; }
        public string StockUOMID { get; set; }
        /// <summary>
        /// QuantityDifference is copied from the procedure, not computed here from the two
        /// quantities.
        /// </summary>
        public decimal QuantityERP { get; set; } = 0;
        public decimal QuantityGalsaRo { get; set; } = 0;
        public decimal QuantityDifference { get; set; } = 0;
        /// <summary>
        /// The "Y" and "-" defaults apply only to instances built without MapFromEntity. The mapper
        /// overwrites each of them with the row's value, null included.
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
        /// The stock ID and unit of measure come from the ERP side of the row only.
        /// </summary>
        public static CompareResponseDetailsGReturnN MapFromEntity(ExecCompareResponseGReturnN details)
        {
            return new CompareResponseDetailsGReturnN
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
                MatchDocNoERP = details.ERP_MatchDocNo,
                MatchDocNoGalsaRo = details.GalsaRo_MatchDocNo,
                MatchTypeERP = details.ERP_MatchType,
                MatchTypeGalsaRo = details.GalsaRo_MatchType,
                MatchItemNoGalsaRo = details.GalsaRo_MatchItemNo,
                MatchItemNoERP = details.ERP_MatchItemNo,
                IsMatchDocMismatch = details.IsMatchDocMismatch,

            };


        }
    }

    /// <summary>
    /// Row shape returned by WelroNia_CompareSupGoodsReturnNoteList. Dapper maps columns to
    /// properties by name, so a renamed property keeps its default value.
    /// </summary>
    public class ExecCompareResponseGReturnN
    {
        /// <summary>
        /// IsPendingApproval is read only from a document's first row.
        /// </summary>
        public bool IsPendingApproval { get; set; } = false;
        public string DocumentDID { get; set; }
        public string DocumentMID { get; set; }
        public DateTime DocumentDate { get; set; }
        public string ERP_StockDepartmentID { get; set; }
        public string GalsaRo_StockDepartmentID { get; set; }
        public string ERP_SupplierID { get; set; }
        public string GalsaRo_SupplierID { get; set; }
        public int ItemNo { get; set; } = 0;
        public string ERP_StockID { get; set; }
        public string GalsaRo_StockID { get; set; }
        public string ERP_UOM { get; set; }
        public string GalsaRo_UOM { get; set; }
        public decimal ERP_Quantity { get; set; } = 0;
        public decimal GalsaRo_Quantity { get; set; } = 0;
        public decimal QuantityDifference { get; set; } = 0;
        /// <summary>
        /// If a flag column is absent from the result, its "Y" default stays. The handler then
        /// treats every such row as missing or mismatched, so no document reads as fully matched.
        /// </summary>
        public string IsMissingInGalsaRo { get; set; } = "Y";
        public string IsQuantityMismatch { get; set; } = "Y";
        public string ERP_MatchDocNo { get; set; } = "-";
        public string GalsaRo_MatchDocNo { get; set; } = "-";
        public string ERP_MatchType { get; set; } = "-";
        public string GalsaRo_MatchType { get; set; } = "-";
        public int ERP_MatchItemNo { get; set; } = 0;
        public int GalsaRo_MatchItemNo { get; set; } = 0;
        public string IsMatchDocMismatch { get; set; } = "Y";
    }
}
