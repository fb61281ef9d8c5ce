/*
 * Saves a batch of stock-take count documents, each a header with lines, into the database whose
 * connection string the WelroNia setup lookup returns for the request's ConnectionID. Handle walks
 * the list in order. A document whose line quantities sum above 99999 is first compared with any
 * stored copy through CheckExistingDocumentWithTotals and ends without an insert. Every other
 * document goes through InsertStockTakeCycleMaster and then one InsertStockTakeCycleDetail call
 * per line under a single transaction. A primary or unique key clash rolls that document back and
 * moves on; any other error is logged and rethrown.
 */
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
using SmartSEPRestClient.Model.Jsons;
using System.Data;
using System.Transactions;
using Dapper;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// Handles one batch of stock-take count documents. Each header and its lines go into the
    /// database named by the WelroNia setup connection string, through plain ADO.NET commands. Each
    /// document gets its own connection and transaction, so a later failure does not undo documents
    /// already saved.
    /// </summary>
    public class CreateStockTakeCycleMListHandler : IRequestHandler<CreateStockTakeCycleMListCommand, Envelope<SyncResponseWelroNia>>
    {
        /// <summary>
        /// Gives access to the current request's user; its UserId claim becomes CreatedBy on every
        /// header and line inserted below.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        /// <summary>
        /// Resolves the setup for the request's ConnectionID; its ConnectionString is used for
        /// every SQL connection Handle opens.
        /// </summary>
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Records any exception that escapes the per-document loop, just before Handle rethrows
        /// it.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;

        public CreateStockTakeCycleMListHandler(
            IHttpContextAccessor httpContextAccessor,
            IApplicationDbContext dbContext,
            IWelroNiaService welroNiaService,
            IAuditService auditService, 
            IConfiguration configuration,
            ExceptionLogService exceptionLogService)
        {
            _httpContextAccessor = httpContextAccessor;
            _dbContext = dbContext;
            _welroNiaService = welroNiaService;
            _auditService = auditService;
            _configuration = configuration;
            _exceptionLogService = exceptionLogService;
        }

        /// <summary>
        /// Gets its result by overwriting one response variable per document, so the returned
        /// envelope carries only the outcome of the last document processed, not a per-document
        /// list.
        /// </summary>
        public async Task<Envelope<SyncResponseWelroNia>> Handle(CreateStockTakeCycleMListCommand request, CancellationToken cancellationToken)
        {
            string userId = string.Empty;
            CheckWelroNiaSetupResponse CheckWelroNiaSetupResponse;
            SyncResponseWelroNia response;
            try
            {
                // With no HttpContext or no UserId claim this yields null; the ! operator only
                // silences the compiler and does not supply a value.
                userId = _httpContextAccessor.HttpContext?.User.FindFirst("UserId")?.Value!;

                // Awaited once per batch, so every document below is written through the same
                // connection string.
                CheckWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });

                // Survives to the return only when StockTakeCycleList is empty, because the loop
                // replaces it at the start of each document.
                response = new SyncResponseWelroNia
                {
                    Title = "Failure",
                    Message = "Save Fail"
                };

                // Documents are handled one after another; one that is committed stays saved even
                // if a later one fails.
                foreach (var mItemCreate in request.StockTakeCycleList)
                {
                    // Reset for each document so a result from the previous document never carries
                    // over.
                    response = new SyncResponseWelroNia
                    {
                        Title = "Skip",
                        Message = "Skip",
                    };

                    // Holds the title and message for the failure branches, which copy them into
                    // response.
                    ExecResponseWelroNia execResponse = new ExecResponseWelroNia
                    {
                        Title = "Failure",
                        Message = "Failure"
                    };

                    // Check if total quantity exceed limit
                    if (mItemCreate.StockTakeCycleDList != null && mItemCreate.StockTakeCycleDList.Sum(d => d.Quantity) > 99999)
                    {
                        // Entered only when lines exist and their quantities sum above 99999; for
                        // example, lines of 60000 and 50000 give 110000 and come here, while a sum
                        // of 99999 goes straight to the insert.
                        using (var connection = new SqlConnection(CheckWelroNiaSetupResponse.ConnectionString))
                        {
                            // This connection carries no transaction and serves only the lookup;
                            // the using block disposes it before the document moves on.
                            await connection.OpenAsync(cancellationToken);

                            // Check existing document
                            var (exists, isMatching, existingTotalItems, existingTotalQuantity) = await CheckExistingDocumentWithTotals(
                                connection, 
                                mItemCreate.DocumentMID, 
                                mItemCreate.TotalItem, 
                                mItemCreate.StockTakeCycleDList.Sum(d => d.Quantity) // Calculate actual sum of quantities
                            );

                            if (exists)
                            {
                                // The stored header has the same TotalItem and the same line
                                // quantity sum, so the document is reported as Exists and nothing
                                // is written.
                                if (isMatching)
                                {
                                    response = new SyncResponseWelroNia
                                    {
                                        Title = "Exists",
                                        Message = $"Document {mItemCreate.DocumentMID} exists with same totals (Items: {existingTotalItems}, Quantity: {existingTotalQuantity})",
                                        KeyID = int.Parse(mItemCreate.RefId ?? "0")
                                    };
                                    continue;
                                }
                                else
                                {
                                    // A stored copy exists but its totals differ, so the document
                                    // is reported as Failure with both sets of totals and is not
                                    // written.
                                    execResponse = new ExecResponseWelroNia
                                    {
                                        Title = "Failure",
                                        Message = $"Total quantity of items in document ({mItemCreate.StockTakeCycleDList.Sum(d => d.Quantity)}) exceed 99999 limit and existing document totals differ (Items: {existingTotalItems}, Quantity: {existingTotalQuantity})"
                                    };

                                    response = new SyncResponseWelroNia
                                    {
                                        Title = execResponse.Title,
                                        Message = execResponse.Message,
                                        KeyID = int.Parse(mItemCreate.RefId ?? "0")
                                    };
                                    continue;
                                }
                            }

                            // If database totals don't match, skip the document
                            if (mItemCreate.TotalItem != existingTotalItems || 
                                mItemCreate.StockTakeCycleDList.Sum(d => d.Quantity) != existingTotalQuantity)
                            {
                                // Reached only when no stored header was found, so both existing
                                // totals are 0. The sum here is above 99999 and so never equals 0,
                                // which means every such document ends as Skip. For example,
                                // TotalItem 2 with sum 110000 is compared with 0 and 0.
                                response = new SyncResponseWelroNia
                                {
                                    Title = "Skip",
                                    Message = $"Document {mItemCreate.DocumentMID} exists with different totals (Expected Items: {mItemCreate.TotalItem}, Actual: {existingTotalItems}, Expected Quantity: {mItemCreate.StockTakeCycleDList.Sum(d => d.Quantity)}, Actual: {existingTotalQuantity})",
                                    KeyID = int.Parse(mItemCreate.RefId ?? "0")
                                };
                                continue;
                            }
                        }
                    }

                    // If no existing document or totals match, proceed with creation
                    using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                    using (var connection = new SqlConnection(CheckWelroNiaSetupResponse.ConnectionString))
                    {
                        // Opened after the TransactionScope is created;
                        // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction
                        // follow across the awaits.
                        await connection.OpenAsync(cancellationToken);

                        // The as-cast gives the SqlTransaction that both insert helpers need, so
                        // each command runs inside this document's local transaction.
                        using (var transaction = await connection.BeginTransactionAsync(cancellationToken) as SqlTransaction)
                        {
                            try
                            {
                                // ConnectionID and TerminalID come from the request and apply to
                                // every document in the batch; CreatedBy is the claim value read
                                // once above.
                                AcWelroNiaStockTakeCycleM newMItem = new AcWelroNiaStockTakeCycleM()
                                {
                                    AcWelroNiaStockTakeCycleMID = mItemCreate.DocumentMID!,
                                    DocumentDate = mItemCreate.DocumentDate,
                                    AcWelroNiaStockTakeCycleID = mItemCreate.StockTakeCycleID!,
                                    Status = mItemCreate.Status,
                                    AcDYMCompanyID = mItemCreate.AcDYMCompanyID!,
                                    AcWelroNiaConnectionID = request.ConnectionID,
                                    AcDYMLocationID = mItemCreate.LocationID,
                                    AcWelroNiaTerminalID = request.TerminalID,
                                    Remark = mItemCreate.Remark,
                                    TotalItem = mItemCreate.TotalItem,
                                    CreatedOn = mItemCreate.CreatedOn,
                                    CreatedBy = userId,
                                };

                                // The header goes in first, and each line below carries the same
                                // DocumentMID.
                                await InsertStockTakeCycleMaster(connection, transaction, newMItem);

                                newMItem.AcWelroNiaStockTakeCycleD = new List<AcWelroNiaStockTakeCycleD>();
                                // Each line is inserted with its own command; if any line fails,
                                // Commit below is never reached for this document.
                                foreach (var dItemCreate in mItemCreate.StockTakeCycleDList)
                                {
                                    AcWelroNiaStockTakeCycleD newDItem = new AcWelroNiaStockTakeCycleD()
                                    {
                                        AcWelroNiaStockTakeCycleDID = dItemCreate.DocumentDID!,
                                        AcWelroNiaStockTakeCycleMID = mItemCreate.DocumentMID!,
                                        AcDYMStockID = dItemCreate.StockID,
                                        AcDYMUOMID = dItemCreate.UnitID,
                                        StockBarcode = dItemCreate.StockBarcode,
                                        Quantity = dItemCreate.Quantity,
                                        ItemNo = dItemCreate.ItemNo,
                                        Remark = dItemCreate.Remark,
                                        CreatedOn = dItemCreate.CreatedOn,
                                        CreatedBy = userId,
                                    };

                                    await InsertStockTakeCycleDetail(connection, transaction, newDItem);
                                    // Collects the inserted lines on the in-memory header; nothing
                                    // later in Handle reads this list.
                                    newMItem.AcWelroNiaStockTakeCycleD.Add(newDItem);
                                }

                                // Reached only after the header and every line were inserted; the
                                // local commit comes first, then the scope is marked complete.
                                transaction.Commit();
                                scope.Complete();

                                // Unlike the other branches, a null RefId is not turned into "0"
                                // here. A non-numeric RefId makes int.Parse throw after the
                                // commit, and the outer catch logs and rethrows that error.
                                response = new SyncResponseWelroNia
                                {
                                    Title = "Success",
                                    Message = "Save Success",
                                    KeyID = int.Parse(mItemCreate.RefId!)
                                };
                            }
                            catch (SqlException ex)
                            {
                                // Check for constraint violation
                                if (ex.Number == 2627 || ex.Number == 2601) // Primary Key or Unique Constraint violation
                                {
                                    // Undoes the header and any lines already inserted for this
                                    // document; documents committed earlier on their own
                                    // connections are not affected.
                                    transaction?.Rollback();
                                    
                                    // Repeats the 99999 test from the pre-check. The lookup below
                                    // runs on the same connection, after the rollback has cleared
                                    // its local transaction.
                                    if (mItemCreate.StockTakeCycleDList.Sum(d => d.Quantity) > 99999)
                                    {
                                        // Get actual totals from database
                                        var (_, _, actualItems, actualQty) = await CheckExistingDocumentWithTotals(
                                            connection, 
                                            mItemCreate.DocumentMID, 
                                            mItemCreate.TotalItem, 
                                            mItemCreate.StockTakeCycleDList.Sum(d => d.Quantity)
                                        );

                                        // The message reports the incoming sum together with the
                                        // totals currently stored under this DocumentMID.
                                        execResponse = new ExecResponseWelroNia
                                        {
                                            Title = "Failure",
                                            Message = $"Total quantity of items in document ({mItemCreate.StockTakeCycleDList.Sum(d => d.Quantity)}) exceed 99999 limit. Existing document: Items: {actualItems}, Quantity: {actualQty}"
                                        };

                                        response = new SyncResponseWelroNia
                                        {
                                            Title = execResponse.Title,
                                            Message = execResponse.Message,
                                            KeyID = int.Parse(mItemCreate.RefId ?? "0")
                                        };
                                    }
                                    else
                                    {
                                        // Error 2627 or 2601 on an ordinary-sized document is
                                        // reported as Duplicate, whether the clashing ID was the
                                        // header's or a line's.
                                        execResponse = new ExecResponseWelroNia
                                        {
                                            Title = "Duplicate",
                                            Message = "Document with same ID already exists"
                                        };

                                        response = new SyncResponseWelroNia
                                        {
                                            Title = execResponse.Title,
                                            Message = execResponse.Message,
                                            KeyID = int.Parse(mItemCreate.RefId ?? "0")
                                        };
                                    }
                                    // Moves on to the next document; the scope is disposed without
                                    // Complete, so this document leaves nothing behind.
                                    continue;
                                }
                                // Any other SQL error leaves the using blocks with the scope not
                                // completed and reaches the outer catch.
                                throw;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Every exception from the setup lookup or the loop is logged under this label
                // before it propagates.
                await _exceptionLogService.LogExceptionAsync(ex, "Create Stock Take Cycle List");

                response = new SyncResponseWelroNia
                {
                    Title = "Failure",
                    Message = "Failure"
                };
                // The caller receives the exception rather than an envelope, while documents
                // committed earlier in the loop remain stored.
                throw;
            }

            // Copies the last response into a new payload; EnableVersioning is always set to true.
            return new Envelope<SyncResponseWelroNia>
            {
                Payload = new SyncResponseWelroNia
                {
                    Title = response.Title,
                    Message = response.Message,
                    KeyID = response.KeyID
                },
                EnableVersioning = true,
            };
        }

        /// <summary>
        /// Looks up a header by ID and returns its TotalItem and the sum of its line quantities. It
        /// also reports whether both equal the expected values. A missing document gives
        /// (false, false, 0, 0); any error is passed on to the caller.
        /// </summary>
        private async Task<(bool exists, bool isMatching, decimal totalItems, decimal totalQuantity)> CheckExistingDocumentWithTotals(
            SqlConnection connection, 
            string documentMID, 
            decimal expectedTotalItems, 
            decimal expectedTotalQuantity)
        {
            try
            {
                // The LEFT JOIN keeps a header that has no lines, and ISNULL turns the missing sum
                // into 0. Grouping on TotalItem gives one row per header matched by the ID.
                using (var command = new SqlCommand(@"
                SELECT M.TotalItem, ISNULL(SUM(d.Quantity), 0) as TotalQuantity
                FROM AcWelroNiaStockTakeCycleM M
                LEFT JOIN AcWelroNiaStockTakeCycleD D ON M.AcWelroNiaStockTakeCycleMID = D.AcWelroNiaStockTakeCycleMID
                WHERE M.AcWelroNiaStockTakeCycleMID = @DocumentMID
                GROUP BY M.TotalItem", connection))
                {
                    // The ID is bound as a parameter rather than joined into the SQL text.
                    command.Parameters.AddWithValue("@DocumentMID", documentMID);
                    
                    // The command has no transaction, so both callers use it while no local
                    // transaction is pending on the connection: before one is begun, or after
                    // Rollback.
                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        // Only the first row is read; the first row found counts as the document
                        // existing.
                        if (await reader.ReadAsync())
                        {
                            // A null TotalItem column is read as 0, so it is compared as if the
                            // header stated zero items.
                            var existingTotalItems = reader.IsDBNull("TotalItem") ? 0 : Convert.ToDecimal(reader["TotalItem"]);
                            var existingTotalQuantity = reader.IsDBNull("TotalQuantity") ? 0 : Convert.ToDecimal(reader["TotalQuantity"]);
                            
                            // Both totals must match exactly. For example, stored 3 and 110000
                            // against expected 3 and 110000 match, while expected 3 and 109999 do
                            // not.
                            var isMatching = existingTotalItems == expectedTotalItems && 
                                           existingTotalQuantity == expectedTotalQuantity;
                            
                            return (true, isMatching, existingTotalItems, existingTotalQuantity);
                        }
                    }
                }
                // No row means no header with that ID, reported as (false, false, 0, 0), the zeros
                // that Handle's Skip test then compares against.
                return (false, false, 0, 0);
            }
            catch
            {
                // Any failure of the lookup is passed on, so it is not read as "no document".
                throw;
            }
        }

        /// <summary>
        /// Inserts one header row through the caller's connection and local transaction, so it is
        /// undone if the caller rolls back.
        /// </summary>
        private async Task InsertStockTakeCycleMaster(SqlConnection connection, SqlTransaction transaction, AcWelroNiaStockTakeCycleM newMItem)
        {
            using (var command = new SqlCommand(@"INSERT INTO AcWelroNiaStockTakeCycleM (AcWelroNiaStockTakeCycleMID, DocumentDate, AcWelroNiaStockTakeCycleID, Status, AcDYMCompanyID, AcWelroNiaConnectionID, AcDYMLocationID, AcWelroNiaTerminalID, Remark, TotalItem, CreatedOn, CreatedBy ) 
        VALUES (@DocumentMID, @DocumentDate, @AcWelroNiaStockTakeCycleID, @Status, @CompanyID, @ConnectionID, @LocationID, @TerminalID, @Remark, @TotalItem, @CreatedOn, @CreatedBy )", connection, transaction))
            {
                command.Parameters.AddWithValue("@DocumentMID", newMItem.AcWelroNiaStockTakeCycleMID);
                command.Parameters.AddWithValue("@DocumentDate", newMItem.DocumentDate);
                command.Parameters.AddWithValue("@AcWelroNiaStockTakeCycleID", newMItem.AcWelroNiaStockTakeCycleID!);
                command.Parameters.AddWithValue("@Status", newMItem.Status);
                command.Parameters.AddWithValue("@CompanyID", newMItem.AcDYMCompanyID);
                command.Parameters.AddWithValue("@ConnectionID", newMItem.AcWelroNiaConnectionID!);
                command.Parameters.AddWithValue("@LocationID", newMItem.AcDYMLocationID);
                command.Parameters.AddWithValue("@TerminalID", newMItem.AcWelroNiaTerminalID);
                // A null Remark is stored as database NULL through DBNull.Value; the other values
                // are passed as they are.
                command.Parameters.AddWithValue("@Remark", newMItem.Remark ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@TotalItem", newMItem.TotalItem);
                command.Parameters.AddWithValue("@CreatedOn", newMItem.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newMItem.CreatedBy!);
                // CommandTimeout is in seconds, so the insert may run up to 500 seconds before
                // SqlClient raises a timeout.
                command.CommandTimeout = 500;
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Inserts one line row under the same connection and transaction as its header; Handle
        /// calls it once per line, in list order.
        /// </summary>
        private async Task InsertStockTakeCycleDetail(SqlConnection connection, SqlTransaction transaction, AcWelroNiaStockTakeCycleD newDItem)
        {
            using (var command = new SqlCommand(@"INSERT INTO AcWelroNiaStockTakeCycleD (AcWelroNiaStockTakeCycleDID, AcWelroNiaStockTakeCycleMID, AcDYMStockID, AcDYMUOMID, StockBarcode, Quantity, ItemNo, Remark, CreatedOn, CreatedBy) 
        VALUES (@DocumentDID, @DocumentMID, @StockID, @UnitID, @StockBarcode, @Quantity, @ItemNo, @Remark, @CreatedOn, @CreatedBy)", connection, transaction))
            {
                command.Parameters.AddWithValue("@DocumentDID", newDItem.AcWelroNiaStockTakeCycleDID);
                command.Parameters.AddWithValue("@DocumentMID", newDItem.AcWelroNiaStockTakeCycleMID);
                command.Parameters.AddWithValue("@StockID", newDItem.AcDYMStockID);
                command.Parameters.AddWithValue("@UnitID", newDItem.AcDYMUOMID);
                command.Parameters.AddWithValue("@StockBarcode", newDItem.StockBarcode);
                command.Parameters.AddWithValue("@Quantity", newDItem.Quantity);
                command.Parameters.AddWithValue("@ItemNo", newDItem.ItemNo);
                // A null line Remark is stored as database NULL, the same as the header's Remark.
                command.Parameters.AddWithValue("@Remark", newDItem.Remark ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@CreatedOn", newDItem.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newDItem.CreatedBy!);
                // Same 500-second limit as the header insert; a timeout here surfaces as a
                // SqlException, which Handle rethrows unless its number is 2627 or 2601.
                command.CommandTimeout = 500;

                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
