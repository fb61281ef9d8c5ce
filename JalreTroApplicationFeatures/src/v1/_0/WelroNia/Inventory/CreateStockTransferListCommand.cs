/*
 * Receives a batch of stock transfer documents, each a master with detail lines, and writes them
 * into the AcWelroNiaStockTransferM and AcWelroNiaStockTransferD tables of the database named by
 * the MultiTenantSharedDbConnection connection string. Handle first checks the WelroNia setup and
 * access token and logs the request. It then opens one connection and works in two phases:
 * CheckExistingDocumentWithTotals classifies every document as new, fully stored, partially stored
 * or differing, and only afterwards does a single SqlTransaction write masters and details through
 * InsertStockTransferMaster and InsertStockTransferDetail. Per-document results gather in one list
 * that decides commit or rollback, and that list is then turned into the counts and document list
 * of the returned SyncResponseWelroNia.
 */
using Dapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// The request holds the source connection and terminal plus the documents to store.
    /// ConnectionID picks which setup check runs and is stored on new masters, while TerminalID is
    /// only stored.
    /// </summary>
    public class CreateStockTransferListCommand : IRequest<Envelope<SyncResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string TerminalID { get; set; }
        public List<CreateStockTransfer> StockTransferList { get; set; }
    }

    /// <summary>
    /// One incoming master document. DocumentMID is the key matched against stored masters.
    /// TotalItem is compared with the stored TotalItem, and for a partially stored document it also
    /// caps which detail positions are inserted.
    /// </summary>
    public class CreateStockTransfer
    {
        public string DocumentMID { get; set; }
        public DateTime DocumentDate { get; set; }
        public int Status { get; set; }
        public string Remark { get; set; }
        public string LocationFromID { get; set; }
        public string LocationToID { get; set; }
        public int TotalItem { get; set; } = 0;
        public DateTime CreatedOn { get; set; }
        public List<CreateStockTransferD> StockTransferDList { get; set; } = new List<CreateStockTransferD>();
    }

    /// <summary>
    /// One detail line, copied field by field into AcWelroNiaStockTransferD. Its position in
    /// StockTransferDList matters, because partial syncs choose rows by index rather than by
    /// DocumentDID.
    /// </summary>
    public class CreateStockTransferD
    {
        public string DocumentDID { get; set; }
        public string StockID { get; set; }
        public string UnitID { get; set; }
        public string StockBarcode { get; set; }
        private decimal _Quantity = 0;
        public decimal Quantity
        {
            get { return _Quantity; }
            set { _Quantity = value; }
        }
        public int ItemNo { get; set; } = 0;
        public string Remark { get; set; }
        /// <summary>
        /// The match fields default to false, "" and 0, so a client that omits them still sends
        /// non-null values to the detail insert.
        /// </summary>
        public bool IsMatch { get; set; } = false;
        public string MatchDocumentNo { get; set; } = "";
        public string MatchType { get; set; } = "";
        public int MatchItemNo { get; set; } = 0;
        public DateTime CreatedOn { get; set; }
    }

    /// <summary>
    /// Handles CreateStockTransferListCommand and writes the whole batch in one transaction, so
    /// either every written document is kept or none is.
    /// </summary>
    public class CreateStockTransferListHandler : IRequestHandler<CreateStockTransferListCommand, Envelope<SyncResponseWelroNia>>
    {
        /// <summary>
        /// Supplies the StaffNo claim that is written to CreatedBy and ModifiedBy.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IWelroNiaService _welroNiaService;
        /// <summary>
        /// Supplies the connection string used for both the analysis reads and the writes.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Records the serialized incoming request before any database work starts.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;

        public CreateStockTransferListHandler(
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
        /// Every path that ends here returns an envelope. Setup, token, logging and database
        /// exceptions set HasError, while per-document failures show only in the counts, StatusCode
        /// and Message.
        /// </summary>
        public async Task<Envelope<SyncResponseWelroNia>> Handle(CreateStockTransferListCommand request, CancellationToken cancellationToken)
        {
            var ConnectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

            // Execute WelroNia Sync 
            var getStaffNo = _httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(t => t.Type == "StaffNo").Value;
            // The token is fetched now but only tested inside the try below, after the setup
            // check. A setup failure is therefore reported even when the token is also missing.
            var getLatestAccessToken = await _welroNiaService.GetLatestAccessToken();
            var checkDefaultSetup = (CheckWelroNiaSetupResponse)null;
            SyncResponseWelroNia Item = new SyncResponseWelroNia();

            // Check WelroNia Setup 
            if (request.ConnectionID != null)
            {
                // Check Default WelroNia Setup
                checkDefaultSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand(), request.ConnectionID);
                if (!checkDefaultSetup.IsWelroNiaSetup)
                {
                    Item.HasError = true;
                    Item.Message = checkDefaultSetup.Message;
                    return await Envelope<SyncResponseWelroNia>.ResultAsync(data: Item, version: "v1.0.0");
                }
            }
            else
            {
                // Check Default WelroNia Setup
                checkDefaultSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand());
                if (!checkDefaultSetup.IsWelroNiaSetup)
                {
                    Item.HasError = true;
                    Item.Message = checkDefaultSetup.Message;
                    return await Envelope<SyncResponseWelroNia>.ResultAsync(data: Item, version: "v1.0.0");
                }
            }

            try
            {
                if (getLatestAccessToken == null)
                {
                    Item.HasError = true;
                    Item.Message = "WelroNia Access Token Expired.";
                    return await Envelope<SyncResponseWelroNia>.ResultAsync(data: Item, version: "v1.0.0");
                }

                // A null list returns one Failed entry with zero counts and no HasError. An empty
                // but non-null list carries on and ends with no entries, zero counts and status
                // code 0.
                if (request.StockTransferList == null)
                {
                    Item.SuccessCount = 0;
                    Item.FailedCount = 0;
                    Item.SkipCount = 0;
                    Item.DocumentSynced = new List<SyncedDocument>(1){new SyncedDocument()
                {
                    DocumentMID = "",
                    Status = "Failed",
                    ErrorMessage = "No any Stock Transfer found in WelroNia"
                }};
                    Item.Message = "No any Stock Transfer found in WelroNia";
                    return await Envelope<SyncResponseWelroNia>.ResultAsync(data: Item, version: "v1.0.0");
                }

                // The log source includes the document count, for example "WelroNia - Get Stock
                // Transfer - 3 ", and the payload is the whole request as JSON.
                await _exceptionLogService.LogRequestAsync(
                    source: "WelroNia - Get Stock Transfer - " + request.StockTransferList.Count + " ",
                    payload: JsonSerializer.Serialize(request)
                );
            }
            catch (Exception ex)
            {
                // The message comes from the setup response, not from the exception, so a logging
                // failure is reported with the setup's text.
                Item.HasError = true;
                Item.Message = checkDefaultSetup.Message;
                return await Envelope<SyncResponseWelroNia>.ResultAsync(data: Item, version: "v1.0.0");
            }

            // Start database processing
            try
            {
                List<ExecResponseWelroNia> ResponseList = new List<ExecResponseWelroNia>();
                // TransactionScopeOption.Suppress keeps the connection out of any ambient
                // transaction, so only the explicit SqlTransaction below decides what is
                // committed. Async flow is enabled so the scope holds across the awaits.
                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Suppress, TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (var connection = new SqlConnection(ConnectionString))
                    {
                        await connection.OpenAsync();
                        Console.WriteLine("✅ Database Connected...");

                        // ✅ PHASE 1: COMPLETELY ANALYZE ALL DOCUMENTS FIRST
                        Dictionary<string, (bool shouldProcess, string reason, List<CreateStockTransferD> toInsert)> documentAnalysis = new Dictionary<string, (bool, string, List<CreateStockTransferD>)>();

                        // Phase one runs each document's lookup on the bare connection, before the
                        // write transaction exists. A DocumentMID that appears twice in the
                        // request overwrites its earlier entry in documentAnalysis.
                        foreach (CreateStockTransfer item in request.StockTransferList)
                        {
                            // The expected quantity is the sum of the incoming detail quantities.
                            // isMatching needs both that sum and TotalItem to equal the stored
                            // values.
                            var (documentExists, isMatching, existingTotalItems, existingTotalQuantity, postMID) =
                                await CheckExistingDocumentWithTotals(connection, item.DocumentMID, item.TotalItem,
                                    item.StockTransferDList.Sum(d => d.Quantity));

                            if (documentExists)
                            {
                                if (isMatching)
                                {
                                    // Fully synced - skip completely
                                    documentAnalysis[item.DocumentMID] = (false, "Fully synced - TotalItem and TotalQty match", new List<CreateStockTransferD>());
                                    Console.WriteLine($"⏭️ DOCUMENT {item.DocumentMID} FULLY SYNCED - Will skip. TotalItem: {existingTotalItems}/{item.TotalItem}, Qty: {existingTotalQuantity}/{item.StockTransferDList.Sum(d => d.Quantity)}");
                                }
                                else if (existingTotalItems < item.TotalItem)
                                {
                                    // Partially synced - calculate what to insert
                                    List<CreateStockTransferD> detailsToInsert = new List<CreateStockTransferD>();

                                    // The start index is the stored TotalItem, not the number of
                                    // stored detail rows. For example, stored TotalItem 3 against
                                    // incoming TotalItem 5 with 5 rows gives i = 3 and 4, so the
                                    // last two rows are queued. If the list has fewer rows than
                                    // TotalItem, the range simply ends sooner.
                                    for (int i = (int)existingTotalItems; i < item.TotalItem && i < item.StockTransferDList.Count; i++)
                                    {
                                        detailsToInsert.Add(item.StockTransferDList[i]);
                                    }

                                    // When nothing is left to insert, shouldProcess is false but
                                    // the reason says "Partially synced". Phase two then skips the
                                    // document without adding any response entry.
                                    documentAnalysis[item.DocumentMID] = (detailsToInsert.Count > 0,
                                        $"Partially synced - existing: {existingTotalItems}/{item.TotalItem} items, Qty: {existingTotalQuantity}/{item.StockTransferDList.Sum(d => d.Quantity)}, inserting {detailsToInsert.Count} new items",
                                        detailsToInsert);

                                    Console.WriteLine($"🔄 DOCUMENT {item.DocumentMID} PARTIALLY SYNCED - will skip detail rows already added. Existing: {existingTotalItems}/{item.TotalItem} items, Qty: {existingTotalQuantity}/{item.StockTransferDList.Sum(d => d.Quantity)}, inserting {detailsToInsert.Count} new items");
                                }
                                else
                                {
                                    // TotalItem mismatch - treat as different document
                                    documentAnalysis[item.DocumentMID] = (true, "Different document - TotalItem mismatch", item.StockTransferDList);
                                    // This branch is reached when the document exists, its totals
                                    // differ and the stored TotalItem is at least the incoming
                                    // one. For example, stored 5 items with quantity 10 against
                                    // incoming 5 items with quantity 12. Phase two records a
                                    // failed entry for it, which rolls back the whole batch.
                                    Console.WriteLine($"🆕 DOCUMENT {item.DocumentMID} DIFFERENT - TotalItem mismatch, will insert all. GalsaRo: {existingTotalItems}, WelroNia: {item.TotalItem}");
                                }
                            }
                            else
                            {
                                // Document doesn't exist - insert all
                                documentAnalysis[item.DocumentMID] = (true, "New document", item.StockTransferDList);
                            }
                        }

                        // ✅ PHASE 2: PROCESS ONLY THE DOCUMENTS THAT NEED PROCESSING
                        bool dbActionSuccess = true;
                        // Every document's writes share this one ReadCommitted transaction, so the
                        // batch is committed or rolled back as a unit.
                        using (SqlTransaction transaction = connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                        {
                            try
                            {
                                foreach (var analysis in documentAnalysis)
                                {
                                    string documentMID = analysis.Key;
                                    var (shouldProcess, reason, toInsert) = analysis.Value;

                                    if (!shouldProcess)
                                    {
                                        // A fully stored document still counts as a success in the
                                        // response even though nothing is written for it.
                                        if (reason.Contains("Fully synced"))
                                        {
                                            ResponseList.Add(new ExecResponseWelroNia()
                                            {
                                                DocumentMID = documentMID,
                                                IsSuccess = true,
                                                Message = "Document " + documentMID + " - " + reason
                                                
                                            });
                                        }
                                        continue; // Skip processing completely
                                    }

                                    // The master fields come from the first request item with this
                                    // DocumentMID.
                                    var newMItem = request.StockTransferList.FirstOrDefault(x => x.DocumentMID == documentMID);
                                    if (newMItem == null) continue;

                                    // The reason text picks the write. A partial document updates
                                    // the stored master's TotalItem and modification fields, a new
                                    // one gets a master insert, and anything else records a
                                    // failure.
                                    if (reason.Contains("Partially synced"))
                                    {
                                        // Update Master overall info
                                        using (var updateCommand = new SqlCommand("UPDATE AcWelroNiaStockTransferM SET TotalItem = @TotalItem, ModifiedOn = @ModifiedOn, ModifiedBy = @ModifiedBy WHERE AcWelroNiaStockTransferMID = @DocumentMID", connection, transaction))
                                        {
                                            updateCommand.Parameters.AddWithValue("@TotalItem", newMItem.TotalItem);
                                            // ModifiedOn takes the incoming document's CreatedOn
                                            // rather than a server timestamp.
                                            updateCommand.Parameters.AddWithValue("@ModifiedOn", newMItem.CreatedOn);
                                            updateCommand.Parameters.AddWithValue("@ModifiedBy", getStaffNo);
                                            updateCommand.Parameters.AddWithValue("@DocumentMID", newMItem.DocumentMID);

                                            // CommandTimeout is in seconds.
                                            updateCommand.CommandTimeout = 500;
                                            await updateCommand.ExecuteNonQueryAsync();
                                        }
                                    }
                                    else if (reason.Contains("New document"))
                                    {
                                        // Insert new Master record
                                        var newMaster = new AcWelroNiaStockTransferM
                                        {
                                            AcWelroNiaStockTransferMID = newMItem.DocumentMID,
                                            DocumentDate = newMItem.DocumentDate,
                                            Status = newMItem.Status,
                                            AcDYMCompanyID = "COM001",
                                            AcWelroNiaConnectionID = request.ConnectionID,
                                            AcDYMLocationID = newMItem.LocationFromID,
                                            AcDYMLocationToID = newMItem.LocationToID,
                                            AcWelroNiaTerminalID = request.TerminalID,
                                            Remark = newMItem.Remark,
                                            TotalItem = newMItem.TotalItem,
                                            PostMID = null,
                                            CreatedBy = getStaffNo,
                                            CreatedOn = newMItem.CreatedOn
                                        };

                                        // New masters get the fixed company ID "COM001", a null
                                        // PostMID and the caller's StaffNo as CreatedBy.
                                        await InsertStockTransferMaster(connection, transaction, newMaster);
                                    }
                                    else
                                    {
                                        // After this failed entry, the loop still falls through to
                                        // the detail inserts below. The failure then forces a
                                        // rollback of every document in the batch.
                                        ResponseList.Add(new ExecResponseWelroNia()
                                        {
                                            DocumentMID = documentMID,
                                            IsSuccess = false,
                                            Message = "Document " + documentMID + " failed. - " + reason

                                        });
                                    }

                                    // Insert Detail records
                                    foreach (var detailItem in toInsert)
                                    {
                                        // Queued rows are inserted in list order under the
                                        // incoming master's DocumentMID, with the caller's StaffNo
                                        // as CreatedBy.
                                        var newDItem = new AcWelroNiaStockTransferD
                                        {
                                            AcWelroNiaStockTransferDID = detailItem.DocumentDID,
                                            AcWelroNiaStockTransferMID = newMItem.DocumentMID,
                                            AcDYMStockID = detailItem.StockID,
                                            AcDYMUOMID = detailItem.UnitID,
                                            StockBarcode = detailItem.StockBarcode,
                                            Quantity = detailItem.Quantity,
                                            ItemNo = detailItem.ItemNo,
                                            Remark = detailItem.Remark,
                                            IsMatch = detailItem.IsMatch,
                                            MatchDocumentNo = detailItem.MatchDocumentNo,
                                            MatchType = detailItem.MatchType,
                                            MatchItemNo = detailItem.MatchItemNo,
                                            CreatedOn = detailItem.CreatedOn,
                                            CreatedBy = getStaffNo
                                        };

                                        await InsertStockTransferDetail(connection, transaction, newDItem);
                                    }

                                    Console.WriteLine($"✅ DOCUMENT {documentMID}: {reason}");
                                }

                                Console.WriteLine("✅ All documents processed successfully.");


                                // One failed entry rolls back all documents, including new and
                                // partial ones whose writes succeeded. Fully stored documents keep
                                // their success entries in the response anyway.
                                var hasFailures = ResponseList.Any(row => !row.IsSuccess);

                                if (hasFailures)
                                {
                                    // If at least one document failed
                                    transaction.Rollback();
                                    dbActionSuccess = false;
                                    Console.WriteLine("❌ Transaction rolled back. At least one document failed.");
                                }
                                else
                                {
                                    // All documents passed
                                    transaction.Commit();
                                    dbActionSuccess = true;
                                    Console.WriteLine("✅ Transaction committed. All documents processed successfully.");
                                }
                            }
                            catch (SqlException sqlEx)
                            {
                                transaction.Rollback();
                                dbActionSuccess = false;
                                Console.WriteLine($"[💥 Database] Database operation failed: {sqlEx.Message}");
                                throw;
                            }
                            catch (Exception ex)
                            {
                                transaction.Rollback();
                                dbActionSuccess = false;
                                Console.WriteLine($"[💥 Critical] Database operation failed: {ex.Message}");
                                throw;
                            }
                        }

                        connection.Close();
                        Console.WriteLine("✅ Database Disconnected (Finalization goroutine).");
                    }
                }

                // The summary is built only from ResponseList, so partially stored documents with
                // nothing left to insert never appear in it.
                List<SyncedDocument> SyncedDocumentList = new List<SyncedDocument>();

                int successCount = 0;
                int failedCount = 0;
                int statusCode = 0;


                // The message starts as success and switches to the failure text once any failed
                // entry is seen.
                Item.Message = "Stock Transfer successfully processed!";

                // statusCode keeps the value of the last entry. For entries [failed, success] it
                // ends as 200 while FailedCount is 1.
                foreach (var item in ResponseList)
                {
                    if (item.IsSuccess)
                    {
                        successCount++;
                        statusCode = 200;
                    }
                    else
                    {
                        failedCount++;
                        statusCode = 400;
                        Item.Message = "Stock Transfer failed to process.";
                    }



                    // An empty entry message is replaced with "Success" before it is copied to the
                    // synced document.
                    if (item.Message == "")
                    {
                        item.Message = "Success";
                    }
                    SyncedDocumentList.Add(new SyncedDocument()
                    {
                        DocumentMID = item.DocumentMID,
                        Status = item.IsSuccess ? "Success" : "Failed",
                        Message = item.Message,
                    });
                }


                // SkipCount is always 0 here, and HasError stays false even when documents failed.
                Item.StatusCode = statusCode;
                Item.SuccessCount = successCount;
                Item.FailedCount = failedCount;
                Item.SkipCount = 0;
                Item.DocumentSynced = SyncedDocumentList;


            }
            catch (Exception ex)
            {
                // Exceptions from opening the connection, from the analysis queries or from the
                // rethrown write errors end up here.
                Item.HasError = true;
                Item.Message = ex.Message;
                return await Envelope<SyncResponseWelroNia>.ResultAsync(data: Item, version: "v1.0.0");
            }

            return await Envelope<SyncResponseWelroNia>.ResultAsync(data: Item, version: "v1.0.0");
        }

        /// <summary>
        /// Returns whether the master row exists, its stored TotalItem, the sum of stored detail
        /// quantities and PostMID. Any exception is passed on, so that document is not treated as
        /// new.
        /// </summary>
        private async Task<(bool documentExists, bool isMatching, decimal existingTotalItems, decimal existingTotalQuantity, string postMID)>
      CheckExistingDocumentWithTotals(SqlConnection connection, string documentMID, decimal expectedTotalItems, decimal expectedTotalQuantity)
        {
            try
            {
                // The LEFT JOIN keeps a master that has no detail rows, and ISNULL turns its
                // missing sum into 0. Such a document reads as existing with quantity 0.
                using (var command = new SqlCommand(@"
                SELECT M.TotalItem, ISNULL(SUM(d.Quantity), 0) as TotalQuantity, M.PostMID
                FROM AcWelroNiaStockTransferM M
                LEFT JOIN AcWelroNiaStockTransferD D ON M.AcWelroNiaStockTransferMID = D.AcWelroNiaStockTransferMID
                WHERE M.AcWelroNiaStockTransferMID = @DocumentMID
                GROUP BY M.TotalItem, M.PostMID", connection))
                {
                    command.Parameters.AddWithValue("@DocumentMID", documentMID);

                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        if (await reader.ReadAsync())
                        {
                            decimal existingTotalItems = reader.IsDBNull("TotalItem") ? 0m : Convert.ToDecimal(reader["TotalItem"]);
                            decimal existingTotalQuantity = reader.IsDBNull("TotalQuantity") ? 0m : Convert.ToDecimal(reader["TotalQuantity"]);
                            string postMID = reader.IsDBNull("PostMID") ? "" : reader.GetString("PostMID");

                            // For example, stored 4 items with quantity 20 matches an incoming
                            // TotalItem of 4 with quantities summing to 20.0, because decimal
                            // equality ignores trailing zeros.
                            bool isMatching = existingTotalItems == expectedTotalItems &&
                                             existingTotalQuantity == expectedTotalQuantity;

                            return (true, isMatching, existingTotalItems, existingTotalQuantity, postMID);
                        }
                    }
                }

                // No row means no master with that ID. In that case the caller reads only
                // documentExists and ignores the zeros and empty PostMID.
                return (false, false, 0m, 0m, "");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the WelroNia_SyncStockTransferList procedure for one connection. An empty
        /// SelectedDocumentMID is passed as a value, not as null. Any exception becomes a single
        /// failed entry carrying the connection ID, instead of being thrown.
        /// </summary>
        private async Task<List<ExecResponseWelroNia>> SyncStockTransferToGalsaRo(SqlConnection connection, string connectionID)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@ConnectionID", connectionID, DbType.String);
            parameters.Add("@SelectedDocumentMID", "", DbType.String); // Can be "" 

            List<ExecResponseWelroNia> spResponse = new List<ExecResponseWelroNia>();
            try
            {
                // Dapper maps each result row's columns by name onto ExecResponseWelroNia
                // properties. The timeout is 500 seconds.
                spResponse = (await connection.QueryAsync<ExecResponseWelroNia>("WelroNia_SyncStockTransferList", parameters, commandType: CommandType.StoredProcedure, commandTimeout: 500)).ToList();
                if (spResponse == null) spResponse = new List<ExecResponseWelroNia>(1){new ExecResponseWelroNia()
                {
                    DocumentMID = "Connection ID : "+ connectionID+"",
                    IsSuccess = false,
                    Message = "No any Stock Transfer synced to GalsaRo"
                }};

                return spResponse;
            }
            catch (SqlException sqlEx)
            {
                return new List<ExecResponseWelroNia>(1){new ExecResponseWelroNia()
                {
                    DocumentMID = "Connection ID : "+ connectionID+"",
                    IsSuccess = false,
                    Message = "Database operation failed: "+sqlEx.Message+""
                }};
            }
            catch (Exception ex)
            {
                return new List<ExecResponseWelroNia>(1){new ExecResponseWelroNia()
                {
                    DocumentMID = "Connection ID : "+ connectionID+"",
                    IsSuccess = false,
                    Message = "Database operation failed: "+ex.Message+""
                }};
            }
        }

        /// <summary>
        /// Inserts one master row inside the caller's transaction. A null Remark or PostMID is sent
        /// as DBNull, and the other values are sent as given.
        /// </summary>
        private async Task InsertStockTransferMaster(SqlConnection connection, SqlTransaction transaction, AcWelroNiaStockTransferM newMItem)
        {
            using (var command = new SqlCommand(@"INSERT INTO AcWelroNiaStockTransferM (AcWelroNiaStockTransferMID, DocumentDate, Status, AcDYMCompanyID, AcWelroNiaConnectionID, AcDYMLocationID, AcDYMLocationToID, AcWelroNiaTerminalID, Remark, TotalItem, PostMID, CreatedOn, CreatedBy ) 
        VALUES (@DocumentMID, @DocumentDate, @Status, @CompanyID, @ConnectionID, @LocationFromID, @LocationToID, @TerminalID, @Remark, @TotalItem, @PostDocumentNo, @CreatedOn, @CreatedBy )", connection, transaction))
            {
                command.Parameters.AddWithValue("@DocumentMID", newMItem.AcWelroNiaStockTransferMID);
                command.Parameters.AddWithValue("@DocumentDate", newMItem.DocumentDate);
                command.Parameters.AddWithValue("@Status", newMItem.Status);
                command.Parameters.AddWithValue("@CompanyID", newMItem.AcDYMCompanyID);
                command.Parameters.AddWithValue("@ConnectionID", newMItem.AcWelroNiaConnectionID);
                command.Parameters.AddWithValue("@LocationFromID", newMItem.AcDYMLocationID);
                command.Parameters.AddWithValue("@LocationToID", newMItem.AcDYMLocationToID);
                command.Parameters.AddWithValue("@TerminalID", newMItem.AcWelroNiaTerminalID);
                command.Parameters.AddWithValue("@Remark", (object)newMItem.Remark ?? DBNull.Value);
                command.Parameters.AddWithValue("@TotalItem", newMItem.TotalItem);
                // PostMID is bound through the @PostDocumentNo parameter name.
                command.Parameters.AddWithValue("@PostDocumentNo", (object)newMItem.PostMID ?? DBNull.Value);
                command.Parameters.AddWithValue("@CreatedOn", newMItem.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newMItem.CreatedBy);

                command.CommandTimeout = 500;

                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Inserts one detail row inside the caller's transaction. Only Remark is converted from
        /// null to DBNull.
        /// </summary>
        private async Task InsertStockTransferDetail(SqlConnection connection, SqlTransaction transaction, AcWelroNiaStockTransferD newDItem)
        {
            using (var command = new SqlCommand(@"INSERT INTO AcWelroNiaStockTransferD (AcWelroNiaStockTransferDID, AcWelroNiaStockTransferMID, AcDYMStockID, AcDYMUOMID, StockBarcode, Quantity, ItemNo, Remark, IsMatch, MatchDocumentNo, MatchType, MatchItemNo, CreatedOn, CreatedBy) 
        VALUES (@DocumentDID, @DocumentMID, @StockID, @UnitID, @StockBarcode, @Quantity, @ItemNo, @Remark, @IsMatch, @MatchDocumentNo, @MatchType, @MatchItemNo, @CreatedOn, @CreatedBy)", connection, transaction))
            {
                command.Parameters.AddWithValue("@DocumentDID", newDItem.AcWelroNiaStockTransferDID);
                command.Parameters.AddWithValue("@DocumentMID", newDItem.AcWelroNiaStockTransferMID);
                command.Parameters.AddWithValue("@StockID", newDItem.AcDYMStockID);
                command.Parameters.AddWithValue("@UnitID", newDItem.AcDYMUOMID);
                command.Parameters.AddWithValue("@StockBarcode", newDItem.StockBarcode);
                command.Parameters.AddWithValue("@Quantity", newDItem.Quantity);
                command.Parameters.AddWithValue("@ItemNo", newDItem.ItemNo);
                command.Parameters.AddWithValue("@Remark", (object)newDItem.Remark ?? DBNull.Value);
                command.Parameters.AddWithValue("@IsMatch", newDItem.IsMatch);
                // MatchDocumentNo and MatchType default to "" on the incoming detail, so omitted
                // values are stored as empty strings.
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
