/*
 * Stores a batch of delivery-order documents for one connection in that connection's SQL database.
 * Handle first resolves the connection's setup, then opens a SqlConnection inside an async-flowing
 * TransactionScope and runs the WelroNia_SyncCusDeliveryOrderList stored procedure through Dapper.
 * Only when that returns at least one row does it insert each submitted header into
 * AcWelroNiaCusDeliveryOrderM and that header's lines into AcWelroNiaCusDeliveryOrderD. A failure
 * inside one document's inserts deletes that document's rows and is appended as a failed row to
 * the procedure's result list. Any other exception is logged and rethrown, so the scope is never
 * completed and everything done on the connection rolls back.
 */
using System.Collections.Generic;
using Dapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.WelroNia;
using System.Data;
using System.Transactions;
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.Customer;

public class CreateCusDeliveryOrderListHandler : IRequestHandler<CreateCusDeliveryOrderListCommand, Envelope<SyncResponseWelroNia>>
{
    #region Properties

    private readonly IHttpContextAccessor _httpContextAccessor;
    /// <summary>
    /// Supplies the connection string, company ID and terminal ID for the connection named in the
    /// request.
    /// </summary>
    private readonly IWelroNiaService _welroNiaService;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Records each step of the sync and the final failure, if any.
    /// </summary>
    private readonly ExceptionLogService _exceptionLogService;
    #endregion

    #region Constructor
    public CreateCusDeliveryOrderListHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, IConfiguration configuration, ExceptionLogService exceptionLogService)
    {
        _httpContextAccessor = httpContextAccessor;
        _welroNiaService = welroNiaService;
        _configuration = configuration;


        _exceptionLogService = exceptionLogService;
    }
    #endregion

    /// <summary>
    /// Returns Ok even when some documents failed; a failure shows only as a row with IsSuccess
    /// false in SyncGalsaRoResponseList.
    /// </summary>
    public async Task<Envelope<SyncResponseWelroNia>> Handle(CreateCusDeliveryOrderListCommand request, CancellationToken cancellationToken)
    {

        // Never reassigned in this method, so every log call receives the same empty string as its
        // first argument.
        string executionSteps = "";

        // The setup result supplies the connection string opened below, the CompanyID stamped on
        // every header and the TerminalID that the headers record in place of request.TerminalID.
        CheckWelroNiaSetupResponse setupDetailResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID, TerminalID = request.TerminalID });
        string Terminal = setupDetailResponse.TerminalID;

        SyncResponseWelroNia SyncResponse = new SyncResponseWelroNia();

        await _exceptionLogService.LogStep6Async(
        executionSteps,
        $"CreateCusDeliveryOrderListHandler - Starting sync process - ConnectionID: {request.ConnectionID}, TerminalID: {Terminal}"
        );
       
        // Assigned only inside the try; the catch always rethrows, so the value is definitely
        // assigned when it is read after the block.
        List<ExecResponseWelroNia> result;
        // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction follow the awaits.
        // Because the connection is created and opened inside the scope, SqlClient enlists it
        // under the default Enlist setting, and the procedure call, the inserts and the
        // compensating deletes then commit or roll back together when the scope is disposed.
        using (var scope = new TransactionScope(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled))
        await using(SqlConnection connection = new(setupDetailResponse.ConnectionString))
        {
            try
            {

                // Opening here, after the scope exists, is what enlists the connection in the
                // ambient transaction.
                await connection.OpenAsync();

                // Get list of selected item for posting
                result = await SyncCusDeliveryOrderToGalsaRo(connection, request.ConnectionID);

                // Logged even when the procedure failed, because the helper turns every exception
                // into a result row and never throws.
                await _exceptionLogService.LogStep6Async(
                    executionSteps,
                    $"CreateCusDeliveryOrderListHandler - Finished calling stored procedure SyncCusDeliveryOrderToGalsaRo"
                    );

                // Insert to AcWelroNiaCusDeliveryOrderList ~ M and D table

                if (result != null && result.Any() && result is not null)
                {
                    // Runs whenever the procedure list is non-empty. A failed procedure call also
                    // produces a one-row list, so the inserts run after a procedure error too. A
                    // null CusDeliveryOrderList throws here and aborts the whole batch through the
                    // outer catch.
                    foreach (CreateCusDeliveryOrder item in request.CusDeliveryOrderList)
                    {

                        // Insert Delivery Order to AcWelroNiaCusDeliveryOrderM table
                        AcWelroNiaCusDeliveryOrderM newMItem = new AcWelroNiaCusDeliveryOrderM();
                        {
                            // The header key is the caller's DocumentMID; each line below is
                            // linked to the same value.
                            newMItem.AcWelroNiaCusDeliveryOrderMID = item.DocumentMID;
                            newMItem.DocumentDate = item.DocumentDate;
                            // DeliveryDate is filled from the document's CreatedOn, not from
                            // DocumentDate.
                            newMItem.DeliveryDate = item.CreatedOn;
                            newMItem.Status = item.Status;
                            newMItem.IsPendingApproval = item.IsPendingApproval;
                            newMItem.Remark = item.Remark;
                            // The company comes from the setup lookup, not from the request.
                            newMItem.AcDYMCompanyID = setupDetailResponse.CompanyID;
                            // The bool is stored as "Y" or "N" in the header column.
                            newMItem.IsConsignmentINStockOnly = item.IsConsignmentINStockOnly ? "Y" : "N";
                            newMItem.AcDYMCustomerID = item.CustomerID;
                            newMItem.AcDYMSalesmanID = item.SalesmanID;
                            newMItem.AcDYMTermID = item.TermID;
                            newMItem.AcDYMCurrencyID = item.CurrencyID;
                            newMItem.AcDYMCurrencyRate = item.CurrencyRate;
                            newMItem.AcDYMLocationID = item.LocationID;
                            newMItem.TotalItem = item.TotalItem;
                            // PostMID is the last five characters of DocumentMID, so "ABCDE12345"
                            // gives "12345". A DocumentMID that is null or shorter than five
                            // characters throws here, before the per-document try, so the error
                            // reaches the outer catch and fails the whole batch.
                            newMItem.PostMID = item.DocumentMID.Substring(item.DocumentMID.Length - 5);
                            newMItem.AcWelroNiaConnectionID = request.ConnectionID;
                            // The terminal recorded is the one returned by the setup lookup.
                            newMItem.AcWelroNiaTerminalID = Terminal;
                            newMItem.CreatedOn = item.CreatedOn;
                            // Every header and line is written with this same fixed CreatedBy
                            // value.
                            newMItem.CreatedBy = "StockGoAdmin";
                            newMItem.ShipToRemark = item.ShipToRemark;
                            newMItem.ShipToShipVia = item.ShipToShipVia;
                            newMItem.ShipToAddress1 = item.ShipToAddress1;
                            newMItem.ShipToAddress2 = item.ShipToAddress2;
                            newMItem.ShipToAddress3 = item.ShipToAddress3;
                            newMItem.ShipToAddress4 = item.ShipToAddress4;
                            newMItem.ShipToPhone1 = item.ShipToPhone1;
                            newMItem.ShipToPhone2 = item.ShipToPhone2;
                            newMItem.ShipToFax = item.ShipToFax;
                            newMItem.ShipToContact1 = item.ShipToContact1;
                            newMItem.ShipToContact2 = item.ShipToContact2;
                            newMItem.ShipToAttention = item.ShipToAttention;
                        };

                        // A failure in the header or any of its lines becomes a failed result row
                        // and the loop moves to the next document. Rows already written for this
                        // document before the failure are deleted again in the catch, so they do
                        // not commit with the rest.
                        bool isMasterInserted = false;
                        try
                        {
                            // Passing null means the command carries no explicit SqlTransaction
                            // and runs in the ambient transaction the connection enlisted in.
                            await InsertCusDeliveryOrderMaster(connection, null, newMItem);
                            // Set only after the header insert returns, so the catch deletes only
                            // when a header row exists.
                            isMasterInserted = true;

                            // Insert Transaction to AcWelroNiaCusDeliveryOrderD table
                            foreach (CreateCusDeliveryOrderD detailItem in item.CusDeliveryOrderDList)
                            {
                                AcWelroNiaCusDeliveryOrderD newDItem = new AcWelroNiaCusDeliveryOrderD();
                                {
                                    newDItem.AcWelroNiaCusDeliveryOrderDID = detailItem.DocumentDID;
                                    // Each line takes its header key from the parent item rather
                                    // than from the line payload, so it always points at the
                                    // header just inserted.
                                    newDItem.AcWelroNiaCusDeliveryOrderMID = item.DocumentMID;
                                    newDItem.AcDYMStockID = detailItem.StockID;
                                    newDItem.AcDYMUOMID = detailItem.UnitID;
                                    newDItem.StockBarcode = detailItem.StockBarcode;
                                    newDItem.Quantity = detailItem.Quantity;
                                    newDItem.ItemNo = detailItem.ItemNo;
                                    newDItem.Remark = detailItem.Remark;
                                    newDItem.IsMatch = detailItem.IsMatch;
                                    newDItem.MatchDocumentNo = detailItem.MatchDocumentNo;
                                    newDItem.MatchType = detailItem.MatchType;
                                    newDItem.MatchItemNo = detailItem.MatchItemNo;
                                    // The line's CreatedOn is taken from the payload property
                                    // CreateOn.
                                    newDItem.CreatedOn = detailItem.CreateOn;
                                    newDItem.CreatedBy = "StockGoAdmin";
                                }
                                // One INSERT per line, in list order; if one fails part-way, the
                                // lines already written are removed by the catch.
                                await InsertCusDeliveryOrderDetail(connection, null, newDItem);

                            }

                            // Logged with the five-character PostMID, not the full DocumentMID.
                            await _exceptionLogService.LogStep6Async(
                                executionSteps,
                                $"CreateCusDeliveryOrderListHandler - Saved Delivery Order to SQL DB - Document No.: {newMItem.PostMID}"
                                );

                        }
                        catch (SqlException sqlEx)
                        {
                            // The delete runs on the same enlisted connection. If it throws, the
                            // exception escapes this catch to the outer one, which rethrows and
                            // leaves the scope uncompleted.
                            if (isMasterInserted) await DeleteCusDeliveryOrder(connection, item.DocumentMID);
                            await _exceptionLogService.LogStep6Async(
                               executionSteps,
                               $"CreateCusDeliveryOrderListHandler - Insert Delivery Order failed! to SQL DB - Document No.: {newMItem.PostMID} - Insert to SQL Table Failed"
                               );

                            // The failure row reports PostMID, the five-character suffix, as its
                            // DocumentMID and is appended after the procedure rows already in
                            // result.
                            result.Add(new ExecResponseWelroNia
                            {
                                DocumentMID = newMItem.PostMID,
                                IsSuccess = false,
                                Message = "Database operation failed: " + sqlEx.Message
                            });
                            continue;
                        }
                        catch (Exception ex)
                        {
                            // The same compensation as above, for any exception type other than
                            // SqlException raised during this document's inserts.
                            if (isMasterInserted) await DeleteCusDeliveryOrder(connection, item.DocumentMID);
                            await _exceptionLogService.LogStep6Async(
                               executionSteps,
                               $"CreateCusDeliveryOrderListHandler - Insert Delivery Order failed! to SQL DB - Document No.: {newMItem.PostMID} due to unexpected error - Insert to SQL Table Failed"
                               );

                            // Carries the exception text so the caller can see why this document
                            // was dropped.
                            result.Add(new ExecResponseWelroNia
                            {
                                DocumentMID = newMItem.PostMID,
                                IsSuccess = false,
                                Message = "Database operation failed: " + ex.Message
                            });
                            continue;
                        }
                    }
                }
                else 
                {
                    // If there is nothing to Post or the Data is not Ready for Post by the StoredProcedure
                    result.Add(new ExecResponseWelroNia { DocumentMID = "Connection ID : " + request.ConnectionID, IsSuccess = false, Message = "No any Delivery Order synced to GalsaRo" });
                }

                // Called even when some documents failed, so the procedure's work and every
                // document whose inserts succeeded commit when the scope is disposed; the failed
                // documents were already deleted.
                scope.Complete();

                // Reached only after Complete, so this log entry means the commit was requested.
                await _exceptionLogService.LogStep6Async(
                   executionSteps,
                   $"CreateCusDeliveryOrderListHandler - Sync process overall completed - ConnectionID: {request.ConnectionID}"
                   );
            }
            catch (Exception ex)
            {
                // Logs the exception before rethrowing. The scope is then disposed without
                // Complete, which rolls back the procedure call and every insert.
                await _exceptionLogService.LogProcessAsync(
                  executionSteps,
                  $"CreateCusDeliveryOrderListHandler error: {ex.Message}",
                  ex
                  );
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }



        }

        // Procedure rows come first, then one failure row per failed document; documents that were
        // stored successfully add no row of their own.
        SyncResponse.SyncGalsaRoResponseList.AddRange(result);

        // The envelope is Ok whenever no exception escaped, whatever the IsSuccess values in the
        // rows.
        return Envelope<SyncResponseWelroNia>.Result.Ok(SyncResponse);

    }

    /// <summary>
    /// Deletes the lines and the header written for one document, inside the ambient transaction.
    /// </summary>
    private static async Task DeleteCusDeliveryOrder(SqlConnection connection, string documentMID)
    {
        // Both statements run as one batch with a single parameter, and the lines are deleted
        // before the header that shares their MID.
        using (var command = new SqlCommand(@"DELETE FROM AcWelroNiaCusDeliveryOrderD WHERE AcWelroNiaCusDeliveryOrderMID = @DocumentMID;
        DELETE FROM AcWelroNiaCusDeliveryOrderM WHERE AcWelroNiaCusDeliveryOrderMID = @DocumentMID", connection))
        {
            command.Parameters.AddWithValue("@DocumentMID", documentMID);
            await command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Looks up one header by MID, sums the Quantity of its lines and compares the header's
    /// TotalItem and that sum with the expected values. Exists is false both when no row matches
    /// and when any exception occurs, because the catch swallows it.
    /// </summary>
    private async Task<(bool Exists, bool IsMatching, decimal ExistingTotalItems, decimal ExistingTotalQuantity, string ExistingPostMID)> CheckExistingDocumentWithTotals(
           SqlConnection connection,
           string documentMID,
           decimal expectedTotalItems,
           decimal expectedTotalQuantity)
    {
        try
        {
            // The LEFT JOIN keeps a header that has no lines, ISNULL turns the missing SUM into 0,
            // and GROUP BY folds the lines into one row per header.
            using (var command = new SqlCommand(@"
                SELECT M.TotalItem, ISNULL(SUM(d.Quantity), 0) as TotalQuantity, M.PostMID
                FROM AcWelroNiaM M
                LEFT JOIN AcWelroNiaCusDeliveryOrderD D ON M.AcWelroNiaCusDeliveryOrderMID = D.AcWelroNiaCusDeliveryOrderMID
                WHERE M.AcWelroNiaCusDeliveryOrderMID = @DocumentMID
                GROUP BY M.TotalItem, M.PostMID", connection))
            {
                command.Parameters.AddWithValue("@DocumentMID", documentMID);

                using (var reader = await command.ExecuteReaderAsync())
                {
                    if (await reader.ReadAsync())
                    {
                        // TotalItem is converted to decimal so it can be compared with the
                        // expected decimal value.
                        decimal existingTotalItems = reader.IsDBNull("TotalItem") ? 0 : Convert.ToDecimal(reader["TotalItem"]);
                        decimal existingTotalQuantity = reader.IsDBNull("TotalQuantity") ? 0 : Convert.ToDecimal(reader["TotalQuantity"]);
                        string postMID = reader.IsDBNull("PostMID") ? "" : reader.GetString("PostMID");

                        // Both values must match exactly: a header with TotalItem 3 and line
                        // quantities 2 and 5 matches expected (3, 7) but not (3, 8).
                        bool isMatching = (existingTotalItems == expectedTotalItems) &&
                                         (existingTotalQuantity == expectedTotalQuantity);

                        return (true, isMatching, existingTotalItems, existingTotalQuantity, postMID);
                    }
                }
            }

            // No row was read, so the header is reported as missing.
            return (false, false, 0, 0, "");
        }
        catch
        {
            // Any failure returns the same tuple as a missing header, so the caller cannot tell
            // the two apart.
            return (false, false, 0, 0, "");
        }
    }

    /// <summary>
    /// Runs the sync procedure for one connection ID, and Dapper maps each returned row onto
    /// ExecResponseWelroNia by column name. It never throws to the caller: any exception becomes a
    /// one-row failure list whose DocumentMID is "Connection ID : " followed by the ID.
    /// </summary>
    private async Task<List<ExecResponseWelroNia>> SyncCusDeliveryOrderToGalsaRo(SqlConnection connection, string connectionID)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@ConnectionID", connectionID, DbType.String);
        // An empty string, not DBNull, is sent for this parameter.
        parameters.Add("@SelectedDocumentMID", "", DbType.String);

        List<ExecResponseWelroNia> spResponse = new List<ExecResponseWelroNia>();



        try
        {
            // Runs on the connection already enlisted by the handler, with a 500-second timeout.
            spResponse = (await connection.QueryAsync<ExecResponseWelroNia>("WelroNia_SyncCusDeliveryOrderList",
                parameters, commandType: CommandType.StoredProcedure,
                commandTimeout: 500)).ToList();

            if (spResponse is null) spResponse = new() { new() { DocumentMID = "Connection ID : " + connectionID, IsSuccess = false, Message = "No any Delivery Order synced to GalsaRo" } };

            return spResponse;
        }
        catch (SqlException sqlEx)
        {
            // SQL errors are reported with the SqlException message in the failure row.
            return new()
                {
                     new()
                     {
                          DocumentMID = "Connection ID : " + connectionID,
                          IsSuccess = false,
                          Message = "Database operation failed: " + sqlEx.Message
                     }
                };
        }
        catch (Exception ex)
        {
            // Every other exception type is reported the same way, with its message in the failure
            // row.
            return new()
            {
                new()
                {
                    DocumentMID = "Connection ID : " + connectionID,
                    IsSuccess = false,
                    Message = "Database operation failed: " + ex.Message
                }
            };
        }
    }

    /// <summary>
    /// A single parameterized INSERT for one header. The transaction argument is handed to
    /// SqlCommand, and the handler always passes null.
    /// </summary>
    private async Task InsertCusDeliveryOrderMaster(SqlConnection connection, SqlTransaction transaction, AcWelroNiaCusDeliveryOrderM newMItem)
    {
        // The @PostDocumentNo parameter fills the PostMID column.
        using (var command = new SqlCommand(@"INSERT INTO AcWelroNiaCusDeliveryOrderM (AcWelroNiaCusDeliveryOrderMID, DocumentDate, DeliveryDate, Status, AcDYMCompanyID, AcWelroNiaConnectionID, AcWelroNiaTerminalID, IsConsignmentINStockOnly, AcDYMCustomerID, AcDYMSalesmanID, AcDYMTermID, AcDYMCurrencyID, AcDYMCurrencyRate, AcDYMLocationID, Remark, TotalItem, IsPendingApproval, PostMID, CreatedOn, CreatedBy, ShipToRemark, ShipToShipVia, ShipToAddress1, ShipToAddress2, ShipToAddress3, ShipToAddress4, ShipToPhone1, ShipToPhone2, ShipToFax, ShipToContact1, ShipToContact2, ShipToAttention ) 
        VALUES (@DocumentMID, @DocumentDate, @DeliveryDate, @Status, @CompanyID, @ConnectionID, @TerminalID, @IsConsignmentINStockOnly, @CustomerID, @SalesmanID, @TermID, @CurrencyID, @CurrencyRate, @LocationID, @Remark, @TotalItem, @IsPendingApproval, @PostDocumentNo, @CreatedOn, @CreatedBy, @ShipToRemark, @ShipToShipVia, @ShipToAddress1, @ShipToAddress2, @ShipToAddress3, @ShipToAddress4, @ShipToPhone1, @ShipToPhone2, @ShipToFax, @ShipToContact1, @ShipToContact2, @ShipToAttention )", connection, transaction))
        {
            command.Parameters.AddWithValue("@DocumentMID", newMItem.AcWelroNiaCusDeliveryOrderMID);
            command.Parameters.AddWithValue("@DocumentDate", newMItem.DocumentDate);
            command.Parameters.AddWithValue("@DeliveryDate", newMItem.DeliveryDate);
            command.Parameters.AddWithValue("@Status", newMItem.Status);
            command.Parameters.AddWithValue("@CompanyID", newMItem.AcDYMCompanyID);
            command.Parameters.AddWithValue("@ConnectionID", newMItem.AcWelroNiaConnectionID);
            command.Parameters.AddWithValue("@TerminalID", newMItem.AcWelroNiaTerminalID);
            command.Parameters.AddWithValue("@IsConsignmentINStockOnly", newMItem.IsConsignmentINStockOnly);
            command.Parameters.AddWithValue("@CustomerID", newMItem.AcDYMCustomerID);
            command.Parameters.AddWithValue("@SalesmanID", newMItem.AcDYMSalesmanID);
            command.Parameters.AddWithValue("@TermID", newMItem.AcDYMTermID);
            command.Parameters.AddWithValue("@CurrencyID", newMItem.AcDYMCurrencyID);
            command.Parameters.AddWithValue("@CurrencyRate", newMItem.AcDYMCurrencyRate);
            command.Parameters.AddWithValue("@LocationID", newMItem.AcDYMLocationID);
            // A parameter whose value is null counts as not supplied, so the optional text columns
            // send DBNull.Value instead. The other string columns are added without this mapping.
            command.Parameters.AddWithValue("@Remark", newMItem.Remark ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@TotalItem", newMItem.TotalItem);
            command.Parameters.AddWithValue("@IsPendingApproval", newMItem.IsPendingApproval);
            command.Parameters.AddWithValue("@PostDocumentNo", newMItem.PostMID);
            command.Parameters.AddWithValue("@CreatedOn", newMItem.CreatedOn);
            command.Parameters.AddWithValue("@CreatedBy", newMItem.CreatedBy);
            command.Parameters.AddWithValue("@ShipToRemark", newMItem.ShipToRemark ?? (object)DBNull.Value);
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
            // The timeout is 500 seconds, the same as the stored-procedure call.
            command.CommandTimeout = 500;
            await command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Same pattern as the header insert, with one INSERT per line row.
    /// </summary>
    private async Task InsertCusDeliveryOrderDetail(SqlConnection connection, SqlTransaction transaction, AcWelroNiaCusDeliveryOrderD newDItem)
    {
        using (var command = new SqlCommand(@"INSERT INTO AcWelroNiaCusDeliveryOrderD (AcWelroNiaCusDeliveryOrderDID, AcWelroNiaCusDeliveryOrderMID, AcDYMStockID, AcDYMUOMID, StockBarcode, Quantity, ItemNo, Remark, IsMatch, MatchDocumentNo, MatchType, MatchItemNo, CreatedOn, CreatedBy) 
        VALUES (@DocumentDID, @DocumentMID, @StockID, @UnitID, @StockBarcode, @Quantity, @ItemNo, @Remark, @IsMatch, @MatchDocumentNo, @MatchType, @MatchItemNo, @CreatedOn, @CreatedBy)", connection, transaction))
        {
            command.Parameters.AddWithValue("@DocumentDID", newDItem.AcWelroNiaCusDeliveryOrderDID);
            command.Parameters.AddWithValue("@DocumentMID", newDItem.AcWelroNiaCusDeliveryOrderMID);
            command.Parameters.AddWithValue("@StockID", newDItem.AcDYMStockID);
            command.Parameters.AddWithValue("@UnitID", newDItem.AcDYMUOMID);
            command.Parameters.AddWithValue("@StockBarcode", newDItem.StockBarcode);
            command.Parameters.AddWithValue("@Quantity", newDItem.Quantity);
            command.Parameters.AddWithValue("@ItemNo", newDItem.ItemNo);
            // Remark is the only line column whose null is mapped to DBNull.
            command.Parameters.AddWithValue("@Remark", newDItem.Remark ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@IsMatch", newDItem.IsMatch);
            // MatchDocumentNo and MatchType default to "" in the payload class, so they are
            // normally non-null here.
            command.Parameters.AddWithValue("@MatchDocumentNo", newDItem.MatchDocumentNo);
            command.Parameters.AddWithValue("@MatchType", newDItem.MatchType);
            command.Parameters.AddWithValue("@MatchItemNo", newDItem.MatchItemNo);
            command.Parameters.AddWithValue("@CreatedOn", newDItem.CreatedOn);
            command.Parameters.AddWithValue("@CreatedBy", newDItem.CreatedBy);
            // The timeout is 500 seconds, matching the header insert.
            command.CommandTimeout = 500;
            await command.ExecuteNonQueryAsync();
        }
    }
}
