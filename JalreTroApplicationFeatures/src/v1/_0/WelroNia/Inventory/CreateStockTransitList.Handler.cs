/*
 * Syncs a batch of stock transit documents into the database behind a connection that a setup
 * check returns. Before the loop, one stored procedure call produces responses keyed by
 * DocumentMID. A request document that matches a response is reported with that response's message
 * and totals, and its detail lines are kept aside. Every other document has its detail lines
 * resolved from codes to IDs, and is then written as a master row plus detail rows in its own
 * transaction on the shared connection, which is opened and closed once per document. The result
 * pairs each request document with its outcome and then adds one entry per distinct kept-aside
 * detail ID.
 */
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;
using Dapper;
using JalreTro.Application.Common.Utilities;
using Microsoft.Data.SqlClient;
using System.Data;
using JalreTro.Application.Common.Models;
using System.Transactions;
using JalreTro.Application.Common.Contracts.Application;
using System.Text.Json;
using JalreTro.Application.Common.Services;
using JalreTro.Domain.Entities.WelroNia;


namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// One validated detail line of a stock transit document, built inside Handle from a request
    /// line once its stock and unit codes resolve to database IDs.
    /// </summary>
    public class CreateStockTransitD
    {

        /// <summary>
        /// Renumbered 1, 2, 3… over the lines that passed validation, so it need not equal the
        /// request line's own ItemNo.
        /// </summary>
        public int ItemNo { get; set; } = 0;

        public string DocumentDID { get; set; }

        /// <summary>
        /// StockID and UnitID hold the IDs looked up from StockCode and UOMCode; validation fills
        /// only the IDs, so StockCode and UOMCode stay unset on the items it builds.
        /// </summary>
        public string StockID { get; set; }

        public string StockCode { get; set; }

        public string UnitID { get; set; }

        public string UOMCode { get; set; }

        public string StockBarcode { get; set; }

        public decimal Quantity { get; set; }

        public string? Remark { get; set; }

        /// <summary>
        /// The match fields keep these defaults here, and the detail insert writes the same fixed
        /// values.
        /// </summary>
        public bool IsMatch { get; set; } = false;

        public string MatchDocumentNo { get; set; } = "";

        public string MatchType { get; set; } = "";

        public int MatchItemNo { get; set; } = 0;

        public DateTime CreatedOn { get; set; }

    }
    public partial class CreateStockTransitListHandler : IRequestHandler<CreateStockTransitListCommand, Envelope<SyncResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IConfiguration _configuration;
        private readonly ExceptionLogService _exceptionLogService;

        /// <summary>
        /// Only the HTTP accessor, the WelroNia service, configuration and the exception log
        /// service are kept; the other injected services are not stored.
        /// </summary>
        public CreateStockTransitListHandler(
            IHttpContextAccessor httpContextAccessor,
            IApplicationDbContext dbContext,
            IWelroNiaService welroNiaService,
            IAuditService auditService,
            IConfiguration configuration,
            ExceptionLogService exceptionLogService)
        {
            _httpContextAccessor = httpContextAccessor;
            _welroNiaService = welroNiaService;
            _configuration = configuration;
            _exceptionLogService = exceptionLogService;
        }

        /// <summary>
        /// Runs the setup check, then handles each request document on its own. The response for
        /// one document does not stop the others, because every database failure inside the loop is
        /// caught and written into that document's response.
        /// </summary>
        public async Task<Envelope<SyncResponseWelroNia>> Handle(CreateStockTransitListCommand request, CancellationToken cancellationToken)
        {
            // The setup check supplies the company ID, the connection ID and the open or closed
            // SqlConnection that every later query uses.
            CheckWelroNiaSetupResponse checkResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID, TerminalID = request.TerminalID });

            // On a setup error the batch is not touched and the envelope carries a single failure
            // response with no item list.
            if (checkResponse.hasError)
            {
                SyncResponseWelroNia errdoc = new SyncResponseWelroNia
                {
                    IsSuccess = false,
                    DocumentMID = "N/A",
                    Message = checkResponse.Message,

                };
                return Envelope.Instance(errdoc, "N/A");
            }

            // Each document gets its own response object, kept in request order for the result
            // list. After the loop doc holds the outcome of the last document processed.
            SyncResponseWelroNia doc = new SyncResponseWelroNia();
            List<SyncResponseWelroNia> docResults = new();
            // When StockTransitList is empty, the loop never runs and this initial success with
            // "N/A" is what the envelope returns.
            doc.IsSuccess = true;
            doc.DocumentMID = "N/A";
            // Gathers detail lines of documents that were not inserted. After the loop they become
            // extra result entries, one per DocumentDID.
            List<CreateStockTransitD> TempDItemS = new();

            string xCompanyID = checkResponse.CompanyID!;
            string xConnectionID = checkResponse.ConnectionID!;

            // Runs before any insert, so its responses reflect the database as it stood before
            // this batch. Dapper opens a closed connection for the call and closes it again, which
            // leaves the connection closed for the OpenAsync inside the loop.
            List<ExecResponseWelroNia> spResponse = await SyncStockTransitToGalsaRo(checkResponse.dynaConnection!, xConnectionID);

            foreach (CreateStockTransit d in request.StockTransitList)
            {
                // The new response is added to docResults before it is filled in, so docResults
                // stays index-aligned with StockTransitList for the Zip below.
                docResults.Add(doc = new SyncResponseWelroNia());
                // The match is an exact, case-sensitive comparison on DocumentMID as sent, while
                // the insert path trims it. A proc failure entry carries "Connection ID : …" as
                // its DocumentMID, so it matches no ordinary document, and every document then
                // takes the insert path.
                ExecResponseWelroNia eSync = spResponse.FirstOrDefault(o => o.DocumentMID == d.DocumentMID)!;

                if (eSync is null)
                {
                    // Built outside the try, so a null in DocumentMID, CreatedBy, any location ID
                    // or TerminalID throws on Trim and escapes Handle for the whole batch.
                    // TotalItem comes from the request, not from the count of lines that pass
                    // validation.
                    var newMItem = new AcWelroNiaStockTransitM()
                    {
                        AcWelroNiaStockTransitMID = d.DocumentMID.Trim(),
                        DocumentDate = d.DocumentDate,
                        Status = Constants.CONST_NEW,
                        AcWelroNiaConnectionID = xConnectionID,
                        Remark = d.Remark,
                        CreatedOn = d.CreatedOn,
                        CreatedBy = d.CreatedBy.Trim(),
                        AcWelroNiaTerminalID = request.TerminalID.Trim(),
                        AcDYMLocationID = d.LocationFromID.Trim(),
                        AcDYMLocationToID = d.LocationToID.Trim(),
                        AcDYMLocationTransitID = d.LocationTransitID.Trim(),
                        AcDYMCompanyID = xCompanyID.Trim(),
                        TotalItem = d.TotalItem,
                    };

                    // Define local validation function
                    async Task<(bool success, decimal totalItem, decimal totalQuantity, List<CreateStockTransitD> validItems)> validateAndPrepare(SqlTransaction transaction)
                    {
                        // Returns the only failing result, with an empty item list. Every lookup
                        // failure below just skips its line.
                        if (checkResponse.dynaConnection == null)
                            return (false, 0, 0, new List<CreateStockTransitD>());

                        // The caller opens the connection before calling, so normally this does
                        // nothing.
                        if (checkResponse.dynaConnection.State != ConnectionState.Open)
                            await checkResponse.dynaConnection.OpenAsync();

                        // A mismatch between the declared TotalItem and the number of detail lines
                        // is only logged. The document still proceeds with whatever lines
                        // validate.
                        if (d.TotalItem != d.StockTransitDList.Count)
                        {
                            var logPayload = new
                            {
                                DocumentMID = d.DocumentMID,
                                DocumentNo = d.DocumentNo,
                                Reason = "Total item line MisMatch",
                                TotalItemLine = d.TotalItem,
                                DetailListCount = d.StockTransitDList.Count
                            };

                            _exceptionLogService.QueueId1Info(
                                xCompanyID,
                                "WelroNia.Sync.Inventory",
                                "",
                                "Stock Transit , Data Validation -> Detail List Not Match",
                                checkResponse.ConnectionID,
                                logPayload
                            );
                        }

                        var validItems = new List<CreateStockTransitD>();
                        decimal calculatedTotalItem = 0;
                        decimal calculatedTotalQuantity = 0;
                        // Example: three lines with quantities 5, 2 and 3, where the middle stock
                        // code is unknown, yield ItemNo 1 and 2, totalItem 2 and totalQuantity 8.
                        int detailItemNo = 1;

                        foreach (var dItem in d.StockTransitDList)
                        {
                            // The lookup must carry the transaction, because SqlClient refuses a
                            // command on a connection with a pending local transaction unless the
                            // command is enlisted in it. The nolock hint reads without waiting on
                            // other sessions' locks.
                            string stockID = await checkResponse.dynaConnection.QueryFirstOrDefaultAsync<string>(@"SELECT AcDYMStockID FROM AcDYMStock WITH (nolock) WHERE AcDYMStockCode = @StockCode", new { StockCode = dItem.StockCode }, transaction: transaction);

                            if (stockID == null)
                            {
                                var logPayload = new
                                {
                                    DocumentMID = d.DocumentMID,
                                    DocumentNo = d.DocumentNo,
                                    Reason = "StockCode not found in database",
                                    DetailID = dItem.DocumentDID,
                                    ItemNo = dItem.ItemNo,
                                    StockCode = dItem.StockCode
                                };

                                _exceptionLogService.QueueId1Info(
                                    xCompanyID,
                                    "WelroNia.Sync.Inventory",
                                    "",
                                    "Stock Transit , Data Validation -> Stock Not Found",
                                    checkResponse.ConnectionID,
                                    logPayload
                                );
                                // The line is dropped from the insert and from the totals, and
                                // detailItemNo is not advanced, so numbering stays gapless.
                                continue;
                            }

                            // Runs only for lines whose stock code resolved; an unknown unit code
                            // drops the line the same way.
                            string unitID = await checkResponse.dynaConnection.QueryFirstOrDefaultAsync<string>("SELECT AcDYMUOMID FROM AcDYMUOM WITH (nolock) WHERE AcDYMUOMCode = @UOMCode", new { UOMCode = dItem.UOMCode }, transaction: transaction);
                            if (unitID == null)
                            {
                                var logPayload = new
                                {
                                    DocumentMID = d.DocumentMID,
                                    DocumentNo = d.DocumentNo,
                                    Reason = "UOMCode not found in database",
                                    DetailID = dItem.DocumentDID,
                                    ItemNo = dItem.ItemNo,
                                    UOMCode = dItem.UOMCode
                                };

                                _exceptionLogService.QueueId1Info(
                                    xCompanyID,
                                    "WelroNia.Sync.Inventory",
                                    "",
                                    "Stock Transit , Data Validation -> UOM Not Found",
                                    checkResponse.ConnectionID,
                                    logPayload
                                );
                                continue;
                            }

                            // Only resolved IDs and the request's barcode, quantity, remark and
                            // timestamp are carried forward; detailItemNo supplies the new
                            // sequence number.
                            validItems.Add(new CreateStockTransitD
                            {
                                DocumentDID = dItem.DocumentDID,
                                ItemNo = detailItemNo,
                                StockID = stockID,
                                UnitID = unitID,
                                StockBarcode = dItem.StockBarcode,
                                Quantity = dItem.Quantity,
                                Remark = dItem.Remark,
                                CreatedOn = dItem.CreatedOn
                            });

                            calculatedTotalItem += 1;
                            calculatedTotalQuantity += dItem.Quantity;
                            detailItemNo++;
                        }

                        return (true, calculatedTotalItem, calculatedTotalQuantity, validItems);
                    }

                    string InvokePostSPStockAdj = "";
                    int AvgGenType = 1;
                    // Starts as null so the catch blocks can tell whether a transaction was ever
                    // begun.
                    SqlTransaction sqlTrans = null!;

                    (bool success, decimal totalItem, decimal totalQuantity, List<CreateStockTransitD> validItems) results;

                    try
                    {

                        // Opened without a state check, so the connection must be closed here. The
                        // finally of the previous document, and Dapper's own close after the
                        // pre-loop call, ensure that.
                        await checkResponse.dynaConnection.OpenAsync();
                        sqlTrans = (SqlTransaction)await checkResponse.dynaConnection.BeginTransactionAsync();


                        // Lookups run inside the same transaction as the inserts that follow.
                        results = await validateAndPrepare(sqlTrans);
                        // The continue still passes through finally, which closes the connection.
                        // SQL Server rolls back a transaction left pending when its connection
                        // closes.
                        if (!results.success)
                        {

                            TempDItemS.AddRange(results.validItems);

                            doc.IsSuccess = false;
                            doc.DocumentMID = d.DocumentMID;
                            doc.Message = "GalsaRo Connection not found or not open !";
                            continue;

                        }

                        // Master and detail rows share sqlTrans, so a failing detail insert
                        // reaches a catch and rolls back the master row as well.
                        await InsertStockTransitMaster(checkResponse.dynaConnection!, sqlTrans, newMItem);


                        // Only lines that passed validation are inserted, with IDs trimmed and
                        // CreatedBy taken from the master so every row of the document shares it.
                        foreach (var dItem in results.validItems)
                        {
                            var newDItem = new AcWelroNiaStockTransitD()
                            {
                                AcWelroNiaStockTransitDID = dItem.DocumentDID.Trim(),
                                AcWelroNiaStockTransitMID = d.DocumentMID.Trim(),
                                AcDYMStockID = dItem.StockID.Trim(),
                                AcDYMUOMID = dItem.UnitID.Trim(),
                                StockBarcode = dItem.StockBarcode,
                                Quantity = dItem.Quantity,
                                ItemNo = dItem.ItemNo,
                                Remark = dItem.Remark,
                                IsMatch = false,
                                MatchDocumentNo = "",
                                MatchType = "",
                                MatchItemNo = 0,
                                CreatedOn = dItem.CreatedOn,
                                CreatedBy = newMItem.CreatedBy.Trim()
                            };
                            await InsertStockTransitDetail(checkResponse.dynaConnection!, sqlTrans, newDItem);

                        }

                        // The commit comes before the sequence step. After it, sqlTrans.Connection
                        // is null, so an exception thrown later reaches a catch with no rollback:
                        // the rows stay saved while the document is reported as failed.
                        await sqlTrans!.CommitAsync();

                        // The sequence step runs only when the connection's database name,
                        // lowercased and trimmed, appears in
                        // AppGlobal.DefaultApplyGenSequenceSettingIDs.
                        if(AppGlobal.DefaultApplyGenSequenceSettingIDs.Contains(checkResponse.dynaConnection.Database.ToLower().Trim()))
                        {
                            // A missing config key makes ToUpper throw, which the general catch
                            // turns into a failure response after the commit.
                            var xSaveInTransaction = _configuration["WelroNia:StockTransit:SaveInTransaction"]!;
                            var genSeqResult = await ApplyGenSequenceSetting(checkResponse.dynaConnection!, xSaveInTransaction.ToUpper(), xCompanyID, "SvcSyncStockTransits", newMItem.AcDYMLocationID, "AcWelroNiaStockTransitM", d.DocumentMID, InvokePostSPStockAdj, AvgGenType, _exceptionLogService);
                        }

                        doc.IsSuccess = true;
                        doc.DocumentMID = d.DocumentMID;
                        doc.Message = "Success";
                        doc.MatchFound = false;
                        doc.CurrentTotalItems = results.totalItem;
                        doc.CurrentTotalQuantity = results.totalQuantity;
                        doc.ExistingTotalItems = results.totalItem;
                        doc.ExistingTotalQuantity = results.totalQuantity;
                        doc.PostDocumentMID = InvokePostSPStockAdj;

                    }
                    catch (SqlException sqlEx)
                    {
                        // A null Connection means either no transaction was begun or it has
                        // already completed; only a pending transaction is rolled back.
                        if (sqlTrans?.Connection != null) await sqlTrans.RollbackAsync();
                        doc.IsSuccess = false;
                        doc.DocumentMID = d.DocumentMID;
                        doc.Message = $"Sync Stock Transit : Database error => {sqlEx.Message}";
                    }
                    catch (Exception ex)
                    {
                        // Covers all non-SQL failures in the same way, including errors raised
                        // after the commit.
                        if (sqlTrans?.Connection != null) await sqlTrans.RollbackAsync();
                        doc.IsSuccess = false;
                        doc.DocumentMID = d.DocumentMID;
                        doc.Message = $"Sync Stock Transit : Unexpected error => {ex.Message}";
                    }
                    finally
                    {
                        // Closing here on every path lets the next document's OpenAsync succeed
                        // and leaves the connection closed for the call after the loop.
                        if (checkResponse.dynaConnection!.State != ConnectionState.Closed)
                            await checkResponse.dynaConnection.CloseAsync();
                    }

                }
                else
                {
                    // A document the stored procedure already answered is not inserted. All of its
                    // detail lines are kept aside, and its response copies the procedure's message
                    // and existing totals with IsSuccess false.
                    TempDItemS.AddRange(d.StockTransitDList);
                    doc.ExistingTotalItems = eSync.ExistingTotalItems;
                    doc.ExistingTotalQuantity = eSync.ExistingTotalQuantity;
                    doc.IsSuccess = false;
                    doc.DocumentMID = d.DocumentMID;
                    doc.Message = eSync.Message;
                }
            }

            // Runs once after all documents, using the same connection and connection ID as the
            // call before the loop.
            List<ExecResponseWelroNia> spResponseDeleteStockTransits = await DeleteStockTransitFromGalsaRo(checkResponse.dynaConnection!, xConnectionID);

            // One entry per request document. The status, totals and sequence fields are copied
            // from that document's response object.
            List<SyncResponseWelroNia> ItemResult = request.StockTransitList
                .Zip(docResults, (s, doc) => new SyncResponseWelroNia
                {
                    DocumentMID = s.DocumentMID,
                    DocumentNo = s.DocumentNo,
                    AcceptedAt = null,
                    IsSuccess = doc.IsSuccess,
                    Message = doc.Message,
                    PostDocumentMID = doc.PostDocumentMID,
                    PostDocumentNo = doc.PostDocumentNo,
                    MatchFound = doc.MatchFound,
                    IsMatching = doc.IsMatching,
                    ExistingTotalItems = doc.ExistingTotalItems,
                    ExistingTotalQuantity = doc.ExistingTotalQuantity,
                    CurrentTotalItems = doc.CurrentTotalItems,
                    CurrentTotalQuantity = doc.CurrentTotalQuantity,
                    GenSequenceResult = new GenSequenceResult
                    {
                        IsSettingFound = doc.GenSequenceResult.IsSettingFound,
                        DocNo = doc.GenSequenceResult.DocNo,
                        DocSeriesNo = doc.GenSequenceResult.DocSeriesNo,
                        LuhnCheckDigit = doc.GenSequenceResult.LuhnCheckDigit,
                        Message = doc.GenSequenceResult.Message,
                        ResultInt = doc.GenSequenceResult.ResultInt
                    }
                })
                .ToList();

            // One entry per distinct DocumentDID among the kept-aside lines, using the first line
            // of each group, with the DID in both DocumentMID and DocumentNo. Example: lines with
            // DIDs A, B, A give two entries, A and B, each with IsSuccess false and ResultInt -1.
            ItemResult.AddRange(
                TempDItemS
                    .GroupBy(d => d.DocumentDID)
                    .Select(g => g.First())
                    .Select(d => new SyncResponseWelroNia
                    {
                        DocumentMID = d.DocumentDID,
                        DocumentNo = d.DocumentDID,
                        AcceptedAt = null,
                        IsSuccess = false,
                        Message = "Success",
                        PostDocumentMID = "",
                        PostDocumentNo = "",
                        MatchFound = false,
                        IsMatching = false,
                        ExistingTotalItems = 0,
                        ExistingTotalQuantity = 0,
                        CurrentTotalItems = 0,   
                        CurrentTotalQuantity = 0,
                        GenSequenceResult = new GenSequenceResult
                        {
                            IsSettingFound = false,
                            DocNo = "",
                            DocSeriesNo = "",
                            LuhnCheckDigit = "",
                            Message = "",
                            ResultInt = -1
                        }
                    })
            );

            // The single response is whichever document was processed last, or the initial success
            // when the batch was empty. The list carries the per-document and per-detail entries.
            return Envelope.Instance(doc, ItemResult, "Success");
        }


        /// <summary>
        /// Looks up a stored master row by ID and compares its TotalItem and summed detail quantity
        /// with the expected values. Example: stored 3 items and quantity 10 against expected 3 and
        /// 10 gives (true, true, 3, 10, postMID); expected 3 and 9 gives isMatching false.
        /// </summary>
        async Task<(bool MatchFound,bool isMatching,decimal existingTotalItems, decimal existingTotalQuantity, string postMID)> CheckExistingDocumentWithTotals(
            SqlConnection connection,
            string documentMID,
            decimal expectedTotalItems,
            decimal expectedTotalQuantity
        )
        {
            try
            {
                // The LEFT JOIN keeps a master row that has no details, and ISNULL turns its
                // missing sum into 0. Grouping by the master columns yields at most one row.
                string query = @"
                SELECT M.TotalItem, ISNULL(SUM(d.Quantity), 0) as TotalQuantity, M.PostMID
                FROM AcWelroNiaStockTransitM M
                LEFT JOIN AcWelroNiaStockTransitD D ON M.AcWelroNiaStockTransitMID = D.AcWelroNiaStockTransitMID
                WHERE M.AcWelroNiaStockTransitMID = @DocumentMID
                GROUP BY M.TotalItem, M.PostMID";

                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.AddWithValue("@DocumentMID", documentMID);
                    using (SqlDataReader reader = await command.ExecuteReaderAsync())
                    {
                        // No row means the ID is not stored, and the method returns the all-false
                        // tuple.
                        if (await reader.ReadAsync())
                        {
                            decimal existingTotalItems = reader.IsDBNull("TotalItem") ? 0 : Convert.ToDecimal(reader["TotalItem"]);
                            decimal existingTotalQuantity = reader.IsDBNull("TotalQuantity") ? 0 : Convert.ToDecimal(reader["TotalQuantity"]);
                            string postMID = reader.IsDBNull("PostMID") ? "" : reader.GetString("PostMID");

                            // Check if totals match
                            bool isMatching = (existingTotalItems == expectedTotalItems &&
                                             existingTotalQuantity == expectedTotalQuantity);

                            return (true, isMatching, existingTotalItems, existingTotalQuantity, postMID);
                        }
                    }
                }

                return (false,false,0, 0, "");
            }
            catch
            {
                // Any error, including running on a closed connection (SqlCommand does not open
                // it), is reported exactly like a missing document.
                return (false,false,0, 0, "");
            }
        }


        /// <summary>
        /// Calls the WelroNia_SyncStockTransitList procedure for one connection ID and returns its
        /// rows as responses matched by DocumentMID. Errors are never thrown to the caller; they
        /// become a single failure entry keyed by the connection ID.
        /// </summary>
        private async Task<List<ExecResponseWelroNia>> SyncStockTransitToGalsaRo(SqlConnection connection, string connectionID)
        {
            DynamicParameters parameters = new();
            parameters.Add("@ConnectionID", connectionID, DbType.String);
            // An empty SelectedDocumentMID is passed, so the call is not limited to one document.
            parameters.Add("@SelectedDocumentMID", "", DbType.String);

            List<ExecResponseWelroNia> spResponse = new List<ExecResponseWelroNia>();

            try
            {
                // The cast relies on Dapper's default buffered query returning a List, and the
                // timeout is 500 seconds.
                spResponse = (List<ExecResponseWelroNia>)await connection.QueryAsync<ExecResponseWelroNia>(
                    "WelroNia_SyncStockTransitList",
                    parameters,
                    commandTimeout: 500,
                    commandType: CommandType.StoredProcedure
                    ) ?? new List<ExecResponseWelroNia>()
                    {
                    new ExecResponseWelroNia
                    {
                        DocumentMID = $"Connection ID : {connectionID}",
                        IsSuccess = false,
                        Message = "No any Stock Transit synced to GalsaRo"
                    }
                    };

                return spResponse; // SqlMapper.QueryAsync always return collection!
            }
            catch (SqlException sqlEx)
            {
                // Database and other errors produce the same one-entry shape and differ only in
                // the message prefix source.
                return new List<ExecResponseWelroNia>
                {
                    new ExecResponseWelroNia
                    {
                        DocumentMID = $"Connection ID : {connectionID}",
                        IsSuccess = false,
                        Message = $"Database operation failed: {sqlEx.Message}"
                    }
                };
            }
            catch (Exception ex)
            {
                return new List<ExecResponseWelroNia>
                {
                    new ExecResponseWelroNia
                    {
                        DocumentMID = $"Connection ID : {connectionID}",
                        IsSuccess = false,
                        Message = $"Database operation failed: {ex.Message}"
                    }
                };
            }
        }

        /// <summary>
        /// Writes one master row using the caller's connection and transaction. The caller must
        /// have opened the connection and begun the transaction, since SqlCommand does not open it.
        /// </summary>
        private async Task InsertStockTransitMaster(SqlConnection connection, SqlTransaction transaction, AcWelroNiaStockTransitM newMItem)
        {

            

            using (var command = new SqlCommand(@"INSERT INTO AcWelroNiaStockTransitM (
                AcWelroNiaStockTransitMID, DocumentDate, Status, AcDYMCompanyID, 
                AcWelroNiaConnectionID, AcWelroNiaTerminalID, AcDYMLocationID, AcDYMLocationToID, AcDYMLocationTransitID,Remark, TotalItem, PostMID, CreatedOn, CreatedBy 
            ) 
            VALUES (
                @DocumentMID, @DocumentDate, @Status, @CompanyID, @ConnectionID, @TerminalID, @LocationID, @LocationToID, @LocationTransitID, @Remark, @TotalItem, @PostDocumentNo, @CreatedOn, @CreatedBy 
            )", connection, transaction))
            {
                command.Parameters.AddWithValue("@DocumentMID", newMItem.AcWelroNiaStockTransitMID);
                command.Parameters.AddWithValue("@DocumentDate", newMItem.DocumentDate);
                command.Parameters.AddWithValue("@Status", newMItem.Status);
                command.Parameters.AddWithValue("@CompanyID", newMItem.AcDYMCompanyID);
                command.Parameters.AddWithValue("@ConnectionID", newMItem.AcWelroNiaConnectionID);
                command.Parameters.AddWithValue("@TerminalID", newMItem.AcWelroNiaTerminalID);
                command.Parameters.AddWithValue("@LocationID", newMItem.AcDYMLocationID);
                command.Parameters.AddWithValue("@LocationToID", newMItem.AcDYMLocationToID);
                command.Parameters.AddWithValue("@LocationTransitID", newMItem.AcDYMLocationTransitID);
                // Remark and PostMID are mapped to DBNull because AddWithValue with a null value
                // leaves the parameter unsent and SQL Server rejects the command. The other values
                // are passed as they are.
                command.Parameters.AddWithValue("@Remark", newMItem.Remark ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@TotalItem", newMItem.TotalItem);
                // PostMID is stored through a parameter named @PostDocumentNo, and the Handle path
                // leaves it unset, so it is written as NULL.
                command.Parameters.AddWithValue("@PostDocumentNo", newMItem.PostMID ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@CreatedOn", newMItem.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newMItem.CreatedBy);
                command.CommandTimeout = 500;

                await command.ExecuteNonQueryAsync();
            }

        }

        /// <summary>
        /// Writes one detail row in the same transaction as its master, so it is committed or
        /// rolled back together with it.
        /// </summary>
        private async Task InsertStockTransitDetail(SqlConnection connection, SqlTransaction transaction, AcWelroNiaStockTransitD newDItem)
        {
            using (var command = new SqlCommand(@"INSERT INTO AcWelroNiaStockTransitD (
                AcWelroNiaStockTransitDID, AcWelroNiaStockTransitMID, AcDYMStockID, AcDYMUOMID, StockBarcode, Quantity, 
                ItemNo, Remark,
                IsMatch, MatchDocumentNo, MatchType, MatchItemNo,
                CreatedOn, CreatedBy
            ) 
            VALUES (
                @DocumentDID, @DocumentMID, @StockID, @UnitID, @StockBarcode, @Quantity, 
                @ItemNo,@Remark,
                @IsMatch, @MatchDocumentNo, @MatchType, @MatchItemNo,
                @CreatedOn, @CreatedBy
            )", connection, transaction))
            {
                command.Parameters.AddWithValue("@DocumentDID", newDItem.AcWelroNiaStockTransitDID);
                command.Parameters.AddWithValue("@DocumentMID", newDItem.AcWelroNiaStockTransitMID);
                command.Parameters.AddWithValue("@StockID", newDItem.AcDYMStockID);
                command.Parameters.AddWithValue("@UnitID", newDItem.AcDYMUOMID);
                command.Parameters.AddWithValue("@StockBarcode", newDItem.StockBarcode);
                command.Parameters.AddWithValue("@Quantity", newDItem.Quantity);
                command.Parameters.AddWithValue("@ItemNo", newDItem.ItemNo);
                // Only Remark has a null mapping, so a null StockBarcode or other text value fails
                // the insert and reaches Handle's catch blocks, which roll back the whole
                // document.
                command.Parameters.AddWithValue("@Remark", newDItem.Remark ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@IsMatch", newDItem.IsMatch);
                command.Parameters.AddWithValue("@MatchDocumentNo", newDItem.MatchDocumentNo);
                command.Parameters.AddWithValue("@MatchType", newDItem.MatchType);
                command.Parameters.AddWithValue("@MatchItemNo", newDItem.MatchItemNo);
                command.Parameters.AddWithValue("@CreatedOn", newDItem.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newDItem.CreatedBy);
                command.CommandTimeout = 500;

                await command.ExecuteNonQueryAsync();
            }
        }

    }
}
