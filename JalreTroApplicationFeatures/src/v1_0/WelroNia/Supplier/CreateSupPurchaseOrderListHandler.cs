/*
 * Takes a batch of supplier purchase orders from a command, stores each order's master row and
 * line rows in the database given by the connection's setup, and then runs the
 * WelroNia_SyncSupPurchaseOrderList stored procedure for that connection. Handle drives the flow.
 * It checks setup through the service, then for each document opens its own TransactionScope and
 * connection. It asks CheckExistingDocumentWithTotals whether the document is already stored,
 * inserts the master and its lines through the two insert helpers when it is not, commits, and
 * calls the sync method. The first document that is rejected, or whose sync reports a failure,
 * ends the batch, while earlier documents stay committed. Failures inside the loop, exceptions
 * included, come back as an envelope with SyncStatus 1 and a message.
 */
using System.Data;
using Dapper;
using MediatR;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using JalreTro.Domain.Entities.WelroNia;
using Microsoft.Extensions.Configuration;
using System.Text.Json;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System;
using System.Linq;
using System.Threading;
using System.Transactions;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Features.v1._0.WelroNia.Supplier;

namespace JalreTro.Application.Features.v1_0.WelroNia.Supplier
{
    /// <summary>
    /// MediatR handler for CreateSupPurchaseOrderListCommand that returns the outcome wrapped in an
    /// Envelope rather than throwing, for problems met inside its main loop.
    /// </summary>
    public class CreateSupPurchaseOrderListHandler : IRequestHandler<CreateSupPurchaseOrderListCommand, Envelope<SyncResponseWelroNia>>
    {
        #region Fields
        /// <summary>
        /// Used only to read the current user's id, which is stamped as CreatedBy on every inserted
        /// master and line row.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Supplies the setup check whose result both gates the whole batch and provides the
        /// connection string for every database call.
        /// </summary>
        private readonly IWelroNiaService _welroNiaService;
        private readonly IConfiguration _configuration;
        private readonly ExceptionLogService _exceptionLogService;

        public CreateSupPurchaseOrderListHandler(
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
        #endregion
        /// <summary>
        /// Returns status 0 with an empty message for an empty list, status 0 with a completion
        /// message after every document has been stored and synced, and status 1 with a message for
        /// an unconfigured setup, a rejected document, a failed sync or an exception inside the
        /// loop.
        /// </summary>
        public async Task<Envelope<SyncResponseWelroNia>> Handle(CreateSupPurchaseOrderListCommand request, CancellationToken cancellationToken)
        {
            string cnString = "";
            // The setup check is awaited before the list is inspected, so it runs even when the
            // request carries no documents.
            CheckWelroNiaSetupResponse cs = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID, TerminalID = request.TerminalID });
            
               // Default reply for an empty batch: status 0 with no message, so nothing done is
               // not reported as an error.
               var syncErrorResponse = new SyncResponseWelroNia { StockList = null , SyncStatus = 0, ErrorMessage = "" };

            var CreatePurchaseOrderListCount = request.SupPurchaseOrderList.Count();
            if (CreatePurchaseOrderListCount == 0)
                return new Envelope<SyncResponseWelroNia>(syncErrorResponse);

            //--Check WelroNia Terminal Connection--
            if (!cs.IsWelroNiaSetup)
            {
                // Stops before any database work when the connection and terminal pair has no
                // configured setup.
                syncErrorResponse = new SyncResponseWelroNia { StockList = null, SyncStatus = 1, ErrorMessage = "WelroNia Setup is not being configured. Please configure" };
                return new Envelope<SyncResponseWelroNia>(syncErrorResponse);
            }

            int docCtr = request.SupPurchaseOrderList.Count();

            try
            {
                // Documents are handled one at a time. Each one is committed and synced before the
                // next is read, so a return partway through leaves the earlier documents in place.
                foreach (CreateSupPurchaseOrder d in request.SupPurchaseOrderList)
                {
                    // A document with a null or empty line list ends the whole batch here.
                    // Documents before it have already been committed and synced.
                    if (d.SupPurchaseOrderDList == null || d.SupPurchaseOrderDList.Count() == 0)
                    {
                        return new Envelope<SyncResponseWelroNia>(new SyncResponseWelroNia { StockList = null, SyncStatus = 1, ErrorMessage = "Scanned Item is zero" });
                    }
                    // Every document uses the same connection string, taken from the setup result.
                    cnString = cs.ConnectionString;

                    // One scope per document makes each document commit or roll back on its own.
                    // ReadCommitted and a ten-minute timeout apply. Async flow must be enabled so
                    // the ambient transaction follows the awaits inside the block.
                    using (var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(10)
                    }, TransactionScopeAsyncFlowOption.Enabled))
                    using (var connection = new SqlConnection(cnString))
                    {
                        // Opening the connection inside the scope enlists it in the ambient
                        // transaction. That is why the insert helpers receive a null
                        // SqlTransaction and still take part in the same commit.
                        await connection.OpenAsync();  // Open connection here

                        // Check if document already exists and get totals
                        var (existsAndMatches, isMatching, existingTotalItems, existingTotalQuantity, existingPostMID) = await CheckExistingDocumentWithTotals(connection, d.DocumentMID, d.TotalItem, d.SupPurchaseOrderDList.Sum(d => d.Quantity));

                        // Leaving here skips scope.Complete, so the scope rolls back on dispose.
                        // Nothing has been written for this document at this point, and the
                        // remaining documents are not processed.
                        if (existsAndMatches && isMatching)
                        {
                            // Document exists and totals match

                            return new Envelope<SyncResponseWelroNia>(new SyncResponseWelroNia { StockList = null, SyncStatus = 1, ErrorMessage = $"Document {d.DocumentMID} already exists with matching data." });
                        }

                        else if (!existsAndMatches)
                        {
                            // Document doesn't exist, create new
                            var newItem = new AcWelroNiaSupPurchaseOrderM
                            {
                                AcWelroNiaSupPurchaseOrderMID = d.DocumentMID,
                                DocumentDate = d.DocumentDate,
                                DeliveryDate = d.DeliveryDate,
                                Status = d.Status,
                                AcDYMCompanyID = d.AcDYMCompanyID,
                                AcWelroNiaConnectionID = request.ConnectionID,
                                AcWelroNiaTerminalID = request.TerminalID,
                                IsConsignmentINStockOnly = d.IsConsignmentINStockOnly ? "Y" : "N",
                                AcDYMSupplierID = d.SupplierID,
                                AcDYMTermID = d.TermID,
                                AcDYMCurrencyID = d.CurrencyID,
                                AcDYMCurrencyRate = d.CurrencyRate,
                                AcDYMLocationID = d.LocationID,
                                Remark = d.Remark,
                                TotalItem = d.TotalItem,
                                IsPendingApproval = d.IsPendingApproval,
                                AcDYMStockDepartmentID = d.StockDepartmentID,
                                TotalPrice = d.TotalPrice,
                                PostMID = d.PostMID,
                                CreatedOn = d.CreatedOn,
                                CreatedBy = _httpContextAccessor.GetUserId(),
                                ShipToShipVia = d.ShipToShipVia,
                                ShipToAddress1 = d.ShipToAddress1,
                                ShipToAddress2 = d.ShipToAddress2,
                                ShipToAddress3 = d.ShipToAddress3,
                                ShipToAddress4 = d.ShipToAddress4,
                                ShipToPhone1 = d.ShipToPhone1,
                                ShipToPhone2 = d.ShipToPhone2,
                                ShipToFax = d.ShipToFax,
                                ShipToContact1 = d.ShipToContact1,
                                ShipToContact2 = d.ShipToContact2,
                                ShipToAttention = d.ShipToAttention,
                            };

                            // The master row mirrors the request document, with the consignment
                            // flag stored as "Y" or "N" and CreatedBy taken from the current user.
                            // When a document exists but its totals differ, no branch writes
                            // anything, and the scope still completes with nothing written.
                            await InsertSupPurchaseOrderMaster(connection, null, newItem); // Pass null for transaction

                            // Each line is inserted after its master and carries the master's
                            // DocumentMID as its key, so lines always refer to a master row
                            // written earlier in the same transaction.
                            foreach (CreateSupPurchaseOrderD dItem in d.SupPurchaseOrderDList)
                            {
                                // The line id comes from the request's DocumentDID, and CreatedOn
                                // comes from the line's own CreateOn value.
                                var newDItem = new AcWelroNiaSupPurchaseOrderD
                                {
                                    AcWelroNiaSupPurchaseOrderDID = dItem.DocumentDID,
                                    AcWelroNiaSupPurchaseOrderMID = d.DocumentMID,
                                    AcDYMStockID = dItem.StockID,
                                    AcDYMUOMID = dItem.UnitID,
                                    StockBarcode = dItem.StockBarcode,
                                    Quantity = dItem.Quantity,
                                    AcDYMLocationID = dItem.LocationID,
                                    ItemNo = dItem.ItemNo,
                                    Remark = dItem.Remark,
                                    IsMatch = dItem.IsMatch,
                                    MatchDocumentNo = dItem.MatchDocumentNo,
                                    MatchType = dItem.MatchType,
                                    MatchItemNo = dItem.MatchItemNo,
                                    UnitPrice = dItem.UnitPrice,
                                    CreatedOn = dItem.CreateOn,
                                    CreatedBy = _httpContextAccessor.GetUserId(),
                                };

                                // Any failure here throws out of the using block before Complete,
                                // so the master and any lines already inserted for this document
                                // are rolled back together.
                                await InsertSupPurchaseOrderDetail(connection, null, newDItem); // Pass null for transaction
                            }
                        }
                        else if (isMatching && existingPostMID != d.PostMID)
                        {
                            // First, try normal update
                            string updateQD = $@"
                        UPDATE AcWelroNiaSupPurchaseOrderD 
                        SET PostDItemID=@PostDItemID, PostMID=@PostMID
                        WHERE AcWelroNiaSupPurchaseOrderMID=@DocumentMID";

                            string updateQM = $@"
                        UPDATE AcWelroNiaSupPurchaseOrderM 
                        SET PostMID=@PostMID
                        WHERE AcWelroNiaSupPurchaseOrderMID=@DocumentMID";

                            // POST ID PART START
                            var recCtr = 1;
                            foreach (CreateSupPurchaseOrderD dItem in d.SupPurchaseOrderDList)
                            {
                                using (var cmdQD = new SqlCommand(updateQD, connection))
                                {
                                    cmdQD.CommandTimeout = 500;
                                    cmdQD.Parameters.AddWithValue("@PostDItemID", recCtr);
                                    cmdQD.Parameters.AddWithValue("@PostMID", d.PostMID);
                                    cmdQD.Parameters.AddWithValue("@DocumentMID", d.DocumentMID);
                                    await cmdQD.ExecuteNonQueryAsync();
                                }
                                recCtr++;
                            }

                            using (var cmdQM = new SqlCommand(updateQM, connection))
                            {
                                cmdQM.CommandTimeout = 500;
                                cmdQM.Parameters.AddWithValue("@DocumentMID", d.DocumentMID);
                                cmdQM.Parameters.AddWithValue("@PostMID", d.PostMID);
                                await cmdQM.ExecuteNonQueryAsync();
                            }
                            // POST ID PART END

                        }

                        // Commit the transaction

                        scope.Complete();
                    }
                    //--Send data to WelroNia Sync Start--
                    List<ExecResponseWelroNia> syncResult1 = await SyncSupPurchaseOrderToGalsaRo(new SqlConnection(cnString), request.ConnectionID);
                    // The sync runs after the scope has been disposed, that is, after this
                    // document's commit. It runs once per document and only receives the
                    // connection id. The first DocumentMID in the result is read here.
                    string validateSP1 = syncResult1.Select(s => s.DocumentMID).FirstOrDefault() ?? string.Empty;
                    // Only the first failing entry's message is kept. With entries (ok, fail "A",
                    // fail "B"), errorR becomes "A".
                    var errorR = syncResult1.Where(s => s.IsSuccess == false).Select(s => s.Message).FirstOrDefault() ?? string.Empty;

                    // A failed sync ends the batch with status 1. The document just stored stays
                    // committed.
                    if (errorR != string.Empty)
                    {
                        return new Envelope<SyncResponseWelroNia>(new SyncResponseWelroNia { StockList = null, SyncStatus = 1, ErrorMessage = errorR });
                    }
                }

                // Reached only when every document was either inserted or found without an error
                // and every per-document sync reported no failure.
                return new Envelope<SyncResponseWelroNia>(new SyncResponseWelroNia { StockList = null, SyncStatus = 0, ErrorMessage = "Purchase Order List sync to GalsaRo Complete." });
            }
            catch (SqlException sqlEx)
            {
                // An exception thrown inside the scope, including one passed on from the existence
                // check or an insert, prevents Complete, so that document's writes roll back
                // before this reply is built.
                return new Envelope<SyncResponseWelroNia>(new SyncResponseWelroNia { StockList = null, SyncStatus = 1, ErrorMessage = "Database operation failed: " + sqlEx.Message });
            }
            catch (Exception ex)
            {
                // Any other exception gets the same status and prefix as a SqlException, with only
                // its message appended.
                return new Envelope<SyncResponseWelroNia>(new SyncResponseWelroNia { StockList = null, SyncStatus = 1, ErrorMessage = "Database operation failed: " + ex.Message });
            }
        }
        /// <summary>
        /// Reports whether the document's master row exists and whether its stored TotalItem and
        /// summed line quantity equal the expected values. The LEFT JOIN keeps a master row with no
        /// lines, whose quantity then reads 0 through ISNULL. Grouping by the master's own columns
        /// yields one row per document. Any exception is passed on, so the caller does not go on to
        /// insert.
        /// </summary>
        private async Task<(bool exists, bool totalsMatch, decimal existingTotalItems, decimal existingTotalQuantity, string postMID)> CheckExistingDocumentWithTotals(SqlConnection connection, string documentMID, decimal expectedTotalItems, decimal expectedTotalQuantity)
        {
            // The summary above covers what is returned. This block only wraps the query so any
            // exception reaches Handle unchanged.
            try
            {
                using (var command = new SqlCommand(@"
                SELECT M.TotalItem, ISNULL(SUM(d.Quantity), 0) as TotalQuantity, M.PostMID
                FROM AcWelroNiaSupPurchaseOrderM M
                LEFT JOIN AcWelroNiaSupPurchaseOrderD D ON M.AcWelroNiaSupPurchaseOrderMID = D.AcWelroNiaSupPurchaseOrderMID
                WHERE M.AcWelroNiaSupPurchaseOrderMID = @DocumentMID
                GROUP BY M.TotalItem, M.PostMID", connection))
                {
                    // The document id is sent as a parameter, not spliced into the SQL text.
                    command.Parameters.AddWithValue("@DocumentMID", documentMID);
                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        // A missing master row gives no row from the reader, which falls through
                        // to the "not found" tuple below.
                        if (await reader.ReadAsync())
                        {
                            // A NULL TotalItem is read as 0, so a stored NULL matches an expected
                            // total of 0.
                            decimal existingTotalItems = reader.IsDBNull("TotalItem") ? 0 : Convert.ToDecimal(reader["TotalItem"]);
                            decimal existingTotalQuantity = reader.IsDBNull("TotalQuantity") ? 0 : Convert.ToDecimal(reader["TotalQuantity"]);
                            // A NULL PostMID becomes an empty string rather than null, so string
                            // comparisons on it do not meet a null.
                            string postMID = reader.IsDBNull("PostMID") ? "" : reader.GetString("PostMID");

                            // Both totals must be equal exactly as decimals. For example, expected
                            // 3 items and 12.5 quantity against stored 3 and 12.5 matches, while
                            // stored 3 and 10 does not.
                            bool isMatching = (existingTotalItems == expectedTotalItems && existingTotalQuantity == expectedTotalQuantity);
                            return (exists: true, totalsMatch: isMatching, existingTotalItems, existingTotalQuantity, postMID);
                        }
                    }
                }
                // Returned when no master row exists: not found, not matching, zero totals and an
                // empty PostMID.
                return (exists: false, totalsMatch: false, 0, 0, "");
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Runs the sync procedure for one connection and always returns a list. Failures become a
        /// single entry with IsSuccess false, so Handle reads errors from the list instead of
        /// catching them.
        /// </summary>
        private async Task<List<ExecResponseWelroNia>> SyncSupPurchaseOrderToGalsaRo(SqlConnection connection, string connectionID)
        {
            // The procedure's only input is the connection id, sent as a string.
            var parameters = new DynamicParameters();
            parameters.Add("@ConnectionID", connectionID, DbType.String);
            List<ExecResponseWelroNia> spResponse = new List<ExecResponseWelroNia>();
            try
            {
                // Dapper opens the closed connection it is handed for the call. The result is cast
                // to a List, and if that cast throws, the general catch below turns it into a
                // failure entry.
                spResponse = (List<ExecResponseWelroNia>)await connection.QueryAsync<ExecResponseWelroNia>("WelroNia_SyncSupPurchaseOrderList", parameters, commandTimeout: 500, commandType: System.Data.CommandType.StoredProcedure);
                // A null result is turned into one failure entry, labelled with the connection id
                // in DocumentMID, so Handle reports it as an error.
                if (spResponse == null)
                    spResponse = new List<ExecResponseWelroNia> { new ExecResponseWelroNia { DocumentMID = "Connection ID : " + connectionID, IsSuccess = false, Message = "No any Purchase Order synced to GalsaRo" } };
                return spResponse;
            }
            catch (SqlException sqlEx)
            {
                // DocumentMID is reused here to carry the connection id, because there is no
                // single document to name on a database failure.
                return new List<ExecResponseWelroNia> { new ExecResponseWelroNia { DocumentMID = "Connection ID : " + connectionID, IsSuccess = false, Message = "Database operation failed: " + sqlEx.Message } };
            }
            catch (Exception ex)
            {
                return new List<ExecResponseWelroNia> { new ExecResponseWelroNia { DocumentMID = "Connection ID : " + connectionID, IsSuccess = false, Message = "Database operation failed: " + ex.Message } };
            }
        }

        #region Supplier Purchase Order Sync

        /// <summary>
        /// Writes one master row with the command's timeout set to 500 seconds. The transaction
        /// argument may be null when the connection is enlisted in an ambient TransactionScope,
        /// which is how Handle calls it.
        /// </summary>
        private async Task InsertSupPurchaseOrderMaster(SqlConnection connection, SqlTransaction transaction, AcWelroNiaSupPurchaseOrderM newMItem)
        {
            using (var command = new SqlCommand(
                @"INSERT INTO AcWelroNiaSupPurchaseOrderM (AcWelroNiaSupPurchaseOrderMID, DocumentDate, DeliveryDate, Status, AcDYMCompanyID, AcWelroNiaConnectionID, AcWelroNiaTerminalID, IsConsignmentINStockOnly, AcDYMSupplierID, AcDYMTermID, AcDYMCurrencyID, AcDYMCurrencyRate, AcDYMLocationID, Remark, TotalItem, IsPendingApproval, AcDYMStockDepartmentID, TotalPrice, PostMID, CreatedOn, CreatedBy, ShipToShipVia, ShipToAddress1, ShipToAddress2, ShipToAddress3, ShipToAddress4, ShipToPhone1, ShipToPhone2, ShipToFax, ShipToContact1, ShipToContact2, ShipToAttention ) 
        VALUES (@DocumentMID, @DocumentDate, @DeliveryDate, @Status, @CompanyID, @ConnectionID, @TerminalID, @IsConsignmentINStockOnly, @SupplierID, @TermID, @CurrencyID, @CurrencyRate, @LocationID, @Remark, @TotalItem, @IsPendingApproval, @StockDepartmentID, @TotalPrice, @PostDocumentNo, @CreatedOn, @CreatedBy, @ShipToShipVia, @ShipToAddress1, @ShipToAddress2, @ShipToAddress3, @ShipToAddress4, @ShipToPhone1, @ShipToPhone2, @ShipToFax, @ShipToContact1, @ShipToContact2, @ShipToAttention )", connection, transaction))
            {
                // Parameter names do not always match column names. For example, @CompanyID fills
                // AcDYMCompanyID and @PostDocumentNo fills PostMID, so the VALUES order must stay
                // aligned with the column list.
                command.Parameters.AddWithValue("@DocumentMID", newMItem.AcWelroNiaSupPurchaseOrderMID);
                command.Parameters.AddWithValue("@DocumentDate", newMItem.DocumentDate);
                command.Parameters.AddWithValue("@DeliveryDate", newMItem.DeliveryDate);
                command.Parameters.AddWithValue("@Status", newMItem.Status);
                command.Parameters.AddWithValue("@CompanyID", newMItem.AcDYMCompanyID);
                command.Parameters.AddWithValue("@ConnectionID", newMItem.AcWelroNiaConnectionID);
                command.Parameters.AddWithValue("@TerminalID", newMItem.AcWelroNiaTerminalID);
                command.Parameters.AddWithValue("@IsConsignmentINStockOnly", newMItem.IsConsignmentINStockOnly);
                command.Parameters.AddWithValue("@SupplierID", newMItem.AcDYMSupplierID);
                command.Parameters.AddWithValue("@TermID", newMItem.AcDYMTermID);
                command.Parameters.AddWithValue("@CurrencyID", newMItem.AcDYMCurrencyID);
                command.Parameters.AddWithValue("@CurrencyRate", newMItem.AcDYMCurrencyRate);
                command.Parameters.AddWithValue("@LocationID", newMItem.AcDYMLocationID);
                // Remark and the ShipTo fields are optional. A null property is sent as DBNull so
                // the column stores SQL NULL.
                command.Parameters.AddWithValue("@Remark", newMItem.Remark ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@TotalItem", newMItem.TotalItem);
                command.Parameters.AddWithValue("@IsPendingApproval", newMItem.IsPendingApproval);
                command.Parameters.AddWithValue("@StockDepartmentID", newMItem.AcDYMStockDepartmentID);
                command.Parameters.AddWithValue("@TotalPrice", newMItem.TotalPrice);
                // The master's PostMID value is written through the parameter named
                // @PostDocumentNo.
                command.Parameters.AddWithValue("@PostDocumentNo", newMItem.PostMID);
                command.Parameters.AddWithValue("@CreatedOn", newMItem.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newMItem.CreatedBy);
                command.Parameters.AddWithValue("@ShipToShipVia", newMItem.ShipToShipVia ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@ShipToAddress1", newMItem.ShipToAddress1 ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@ShipToAddress2", newMItem.ShipToAddress2 ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@ShipToAddress3", newMItem.ShipToAddress3 ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@ShipToAddress4", newMItem.ShipToAddress4 ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@ShipToPhone1", newMItem.ShipToPhone1 ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@ShipToPhone2", newMItem.ShipToPhone2 ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@ShipToFax", newMItem.ShipToFax ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@ShipToContact1", newMItem.ShipToContact1 ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@ShipToContact2", newMItem.ShipToContact2 ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@ShipToAttention", newMItem.ShipToAttention ?? (object)DBNull.Value);

                command.CommandTimeout = 500;
                // Runs as part of the caller's transaction. Nothing is committed here.
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Writes one line row under an existing master id, following the same pattern as the
        /// master insert, with the same 500-second timeout.
        /// </summary>
        private async Task InsertSupPurchaseOrderDetail(SqlConnection connection, SqlTransaction transaction, AcWelroNiaSupPurchaseOrderD newDItem)
        {
            using (var command = new SqlCommand(
                @"INSERT INTO AcWelroNiaSupPurchaseOrderD (AcWelroNiaSupPurchaseOrderDID, AcWelroNiaSupPurchaseOrderMID, AcDYMStockID, AcDYMUOMID, StockBarcode, Quantity, AcDYMLocationID, ItemNo, Remark, IsMatch, MatchDocumentNo, MatchType, MatchItemNo, UnitPrice, CreatedOn, CreatedBy) 
        VALUES (@DocumentDID, @DocumentMID, @StockID, @UnitID, @StockBarcode, @Quantity, @LocationID, @ItemNo, @Remark, @IsMatch, @MatchDocumentNo, @MatchType, @MatchItemNo, @UnitPrice, @CreatedOn, @CreatedBy)", connection, transaction))
            {
                command.Parameters.AddWithValue("@DocumentDID", newDItem.AcWelroNiaSupPurchaseOrderDID);
                // This key links the line to its master, so the master row must be inserted first
                // within the same transaction.
                command.Parameters.AddWithValue("@DocumentMID", newDItem.AcWelroNiaSupPurchaseOrderMID);
                command.Parameters.AddWithValue("@StockID", newDItem.AcDYMStockID);
                command.Parameters.AddWithValue("@UnitID", newDItem.AcDYMUOMID);
                command.Parameters.AddWithValue("@StockBarcode", newDItem.StockBarcode);
                command.Parameters.AddWithValue("@Quantity", newDItem.Quantity);
                command.Parameters.AddWithValue("@LocationID", newDItem.AcDYMLocationID);
                command.Parameters.AddWithValue("@ItemNo", newDItem.ItemNo);
                // Only Remark gets the DBNull substitution among the line columns. The other
                // values are passed as they are.
                command.Parameters.AddWithValue("@Remark", newDItem.Remark ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@IsMatch", newDItem.IsMatch);
                command.Parameters.AddWithValue("@MatchDocumentNo", newDItem.MatchDocumentNo);
                command.Parameters.AddWithValue("@MatchType", newDItem.MatchType);
                command.Parameters.AddWithValue("@MatchItemNo", newDItem.MatchItemNo);
                command.Parameters.AddWithValue("@UnitPrice", newDItem.UnitPrice);
                command.Parameters.AddWithValue("@CreatedOn", newDItem.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newDItem.CreatedBy);

                command.CommandTimeout = 500;
                // Commits only with the surrounding scope, so a later failure in the same document
                // undoes this line too.
                await command.ExecuteNonQueryAsync();
            }
        }

        #endregion

    }
}
