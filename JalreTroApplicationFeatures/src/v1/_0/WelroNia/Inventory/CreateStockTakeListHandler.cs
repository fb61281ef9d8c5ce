/*
 * Handles a command that syncs a stock take document into the shared database. It maps the
 * request, validates the setup and the line list, then looks up the stored header by
 * AcWelroNiaStockTakeMID. A header whose stored TotalItem and summed line quantity equal the
 * request's totals is skipped. A header that differs has its lines deleted and reinserted, and is
 * then edited through IWelroNiaService. A missing header is inserted with its lines in one
 * transaction, and every line insert also writes an audit row. Each outcome, SQL and other errors
 * included, is returned in an Envelope with a status code in ExecResponseWelroNia rather than
 * thrown.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using System.Data;
using System.Reflection.Emit;
using JalreTro.Domain.Entities.WelroNia;

using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using System.Security.Claims;
using System.Transactions;
using System.Text.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

/// <summary>
/// MediatR handler for CreateStockTakeListCommand. The existence check runs on the service's
/// connection, while line and header inserts open their own connections from the
/// MultiTenantSharedDbConnection string.
/// </summary>
public class CreateStockTakeListHandler : IRequestHandler<CreateStockTakeListCommand, Envelope<SyncResponseWelroNia>>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    /// <summary>
    /// Supplies the connection for the existence check, the LicenseNo set before an edit or a
    /// create, and the header edit call.
    /// </summary>
    private readonly IWelroNiaService _welroniaService;
    /// <summary>
    /// Read for the MultiTenantSharedDbConnection connection string each time a write connection is
    /// opened.
    /// </summary>
    private readonly IConfiguration _configuration;

    private readonly ExceptionLogService _exceptionLogService;
    public CreateStockTakeListHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, IConfiguration configuration, ExceptionLogService exceptionLogService)
    {
        _httpContextAccessor = httpContextAccessor;

        _welroniaService = welroNiaService;
        _configuration = configuration;

        _exceptionLogService = exceptionLogService;
    }

    public async Task<Envelope<SyncResponseWelroNia>> Handle(CreateStockTakeListCommand request, CancellationToken cancellationToken)
    {
        // Everything after this reads resultRequest; request.Data is used again only by
        // ValidateList.
        var resultRequest = StockDocumentExtensions.MapToResultStockTakeRequest(request.Data);

        var companyID = resultRequest.AcDYMCompanyID;
        var connectionID = resultRequest.AcWelroNiaConnectionID;
        // Validate all required IDs match
        var terminalResponse = await StockDocumentExtensions.ValidateWelroNiaSetup(companyID, connectionID, _welroniaService, cancellationToken);
        // A non-null result is a ready-made failure response, returned as is before any database
        // work.
        if (terminalResponse != null)
        {
            return Envelope<SyncResponseWelroNia>.Create(data: terminalResponse, status: SharedResponseStatus.Failed);
        }
        // Same contract as the setup check: null means the list passed.
        var listError = StockDocumentExtensions.ValidateList(request.Data);
        if (listError != null)
        {
            return Envelope<SyncResponseWelroNia>.Create(data: listError, status: SharedResponseStatus.Failed);
        }
        // Only errors raised from here on are caught and turned into Status "4" responses;
        // failures in the mapping or validation above propagate to the caller.
        try
        {
            // ✅ Check if document exists
            var (documentExists, matchingData, existingTotalItems, existingTotalQuantity, existingPostMID) = await CheckExistingDocumentWithTotals(
               (SqlConnection)_welroniaService.Connection, resultRequest.AcWelroNiaStockTakeMID,
               resultRequest.TotalItem, resultRequest.TotalQuantity);

            // Example: a stored TotalItem of 3 with lines of quantity 2 and 5 gives a summed 7. A
            // request with TotalItem 3 and TotalQuantity 7 matches and is skipped, while
            // TotalQuantity 8 takes the edit path.
            if (documentExists)
            {                
                if (matchingData)
                {
                    var skipResponse = new ExecResponseWelroNia
                    {
                        AcWelroNiaStockTakeMID = resultRequest.AcWelroNiaStockTakeMID,
                        Status = "1", // 1 = Skipped
                        StatusDescription = $"DATA MATCHING"

                    };
                    return new Envelope<SyncResponseWelroNia>(skipResponse, SharedResponseStatus.Success);
                }
                else
                { 
                    // The resent lines replace the stored ones, so the stored line sum follows the
                    // new totals and the next resend matches.
                    await using (var lineConnection = new SqlConnection(_configuration.GetConnectionString("MultiTenantSharedDbConnection")))
                    {
                        // This connection and transaction are separate from the service connection
                        // used for the lookup, so the delete and reinsert commit on their own.
                        await lineConnection.OpenAsync();
                        await using var lineTransaction = await lineConnection.BeginTransactionAsync();
                        // The delete uses the request's header ID, so every stored line of the
                        // document is removed, including ones the resend no longer lists.
                        using (var deleteLines = new SqlCommand("DELETE FROM AcWelroNiaStockTakeD WHERE AcWelroNiaStockTakeMID = @DocumentMID", lineConnection, (SqlTransaction)lineTransaction))
                        {
                            deleteLines.Parameters.AddWithValue("@DocumentMID", resultRequest.AcWelroNiaStockTakeMID);
                            await deleteLines.ExecuteNonQueryAsync();
                        }
                        // Each reinserted line gets a fresh audit row with old quantity 0; the
                        // deleted lines get none here.
                        await InsertStockTakeDetails(lineConnection, (SqlTransaction)lineTransaction, resultRequest.CreateStockTakeD);
                        // The commit happens before the header edit below, so if that edit fails
                        // the new lines stay in place and the response is still Failed.
                        await lineTransaction.CommitAsync();
                    }

                    // The edit call gets the PostMID read from the stored header through
                    // LicenseNo, the shared property that the create path clears.
                    _welroniaService.LicenseNo = existingPostMID;
                    var EditResult = await _welroniaService.EditExistingStockTakeWithTotals(resultRequest.AcWelroNiaStockTakeMID, resultRequest.TotalItem, resultRequest.TotalQuantity, resultRequest.Remark, resultRequest.Status);
                    // A non-null result from the edit is itself the failure response.
                    if (EditResult != null)
                    {
                        return new Envelope<SyncResponseWelroNia>(EditResult, SharedResponseStatus.Failed);
                    }

                    return new Envelope<SyncResponseWelroNia>(
                        new ExecResponseWelroNia
                        {
                            AcWelroNiaStockTakeMID = resultRequest.AcWelroNiaStockTakeMID,
                            Status = "2", // 2 = Edited
                            StatusDescription = $"EDITED"

                        },
                        SharedResponseStatus.Success
                    );
                }                
            }            

            // Create new document
            _welroniaService.LicenseNo = string.Empty;
            // Suppress keeps these commands out of any ambient transaction, so only the explicit
            // SqlTransaction below decides what commits. Async flow is needed because the scope
            // spans awaits.
            using var transactionScope = new TransactionScope(TransactionScopeOption.Suppress, TransactionScopeAsyncFlowOption.Enabled);

            await using var connPooled = new SqlConnection(_configuration.GetConnectionString("MultiTenantSharedDbConnection"));
            var connection = connPooled; // open per pooling
            if (connection.State == ConnectionState.Open)
            {
                await connection.CloseAsync();
            }
            await connection.OpenAsync();

            // If an insert throws, disposing this uncommitted transaction on the way to the catch
            // rolls back the header and any lines already written.
            await using var transaction = await connection.BeginTransactionAsync();

            // TotalQuantity is not stored on the header; later lookups derive it by summing line
            // quantities.
            var newMItem = new AcWelroNiaStockTakeM
            {
                AcWelroNiaStockTakeMID = resultRequest.AcWelroNiaStockTakeMID,
                AcDYMCompanyID = resultRequest.AcDYMCompanyID,
                AcWelroNiaConnectionID = resultRequest.AcWelroNiaConnectionID,
                Remark = resultRequest.Remark,
                Status = resultRequest.Status,
                DocumentDate = resultRequest.DocumentDate,

                AcDYMLocationID = resultRequest.AcDYMLocationID,
                AcWelroNiaTerminalID = resultRequest.AcWelroNiaTerminalID,

                TotalItem = resultRequest.TotalItem,
                PostMID = resultRequest.PostMID,

                CreatedBy = resultRequest.CreatedBy,
                CreatedOn = resultRequest.CreatedOn,

            };
            // The header is inserted before its lines, and the lines refer to it by
            // AcWelroNiaStockTakeMID.
            await InsertStockTakeMaster(connection, (SqlTransaction)transaction, newMItem);

            // The lines carry their own AcWelroNiaStockTakeMID values, which are not checked
            // against the header here.
            await InsertStockTakeDetails(connection, (SqlTransaction)transaction, resultRequest.CreateStockTakeD);

            await transaction.CommitAsync();
            // Completing the suppressed scope only marks it done; the data was already committed
            // by the line above.
            transactionScope.Complete();

            var successResponse = new ExecResponseWelroNia
            {
                AcWelroNiaStockTakeMID = resultRequest.AcWelroNiaStockTakeMID,
                Status = "0", // 0 = Created
                StatusDescription = "SUCCESS"

            };
            return new Envelope<SyncResponseWelroNia>(successResponse, SharedResponseStatus.Success);
        }
        catch (SqlException sqlEx)
        {

            // Every case gives Status "4" and Failed; the number only changes the description
            // text.
            switch (sqlEx.Number)
            {
                case 2627: // Unique Key Violation

                    return new Envelope<SyncResponseWelroNia>(new ExecResponseWelroNia
                    {
                        AcWelroNiaStockTakeMID = resultRequest.AcWelroNiaStockTakeMID,
                        Status = "4", // 2627
                        StatusDescription = $"ERROR : {sqlEx.Number}, Unique Key Violation caused issue: {sqlEx.Message}"


                    }, SharedResponseStatus.Failed);
                case 5011: // Trigger Error

                    return new Envelope<SyncResponseWelroNia>(new ExecResponseWelroNia
                    {
                        AcWelroNiaStockTakeMID = resultRequest.AcWelroNiaStockTakeMID,
                        Status = "4", // 5011
                        StatusDescription = $"ERROR : {sqlEx.Number}, Trigger Error {sqlEx.Message}"


                    }, SharedResponseStatus.Failed);

                case 1205: // Deadlock

                    return new Envelope<SyncResponseWelroNia>(new ExecResponseWelroNia
                    {
                        AcWelroNiaStockTakeMID = resultRequest.AcWelroNiaStockTakeMID,
                        Status = "4", // 1205
                        StatusDescription = $"ERROR : {sqlEx.Number}, Deadlock detected in {100}: {sqlEx.Message}"


                    }, SharedResponseStatus.Failed);

                // -2 is the number SqlClient reports for a client-side command timeout, such as
                // exceeding the 500-second CommandTimeout set on the inserts.
                case -2: // Timeout

                    return new Envelope<SyncResponseWelroNia>(new ExecResponseWelroNia
                    {
                        AcWelroNiaStockTakeMID = resultRequest.AcWelroNiaStockTakeMID,
                        Status = "4", // -2
                        StatusDescription = $"ERROR : {sqlEx.Number}, Timeout in {100}: {sqlEx.Message}"


                    }, SharedResponseStatus.Failed);

                default: // Generic SQL Error

                    return new Envelope<SyncResponseWelroNia>(new ExecResponseWelroNia
                    {
                        AcWelroNiaStockTakeMID = resultRequest.AcWelroNiaStockTakeMID,
                        Status = "4", // sqlEx.Number
                        StatusDescription = $"ERROR : {sqlEx.Number}, SQL error in {100} (Number {sqlEx.Number}): {sqlEx.Message}"


                    }, SharedResponseStatus.Failed);
            }
        }
        catch (Exception exc)
        {
            // Any non-SQL exception ends here with the fixed 9999 code in the text, including one
            // from the edit call or a failed cast of the service connection to SqlConnection.
            return new Envelope<SyncResponseWelroNia>(new ExecResponseWelroNia
            {
                AcWelroNiaStockTakeMID = resultRequest.AcWelroNiaStockTakeMID,
                Status = "4",
                StatusDescription = $"ERROR : 9999, Exception Error: {exc.Message}"

            }, SharedResponseStatus.Failed);
        }
    }

    /// <summary>
    /// Any error during this lookup is passed on rather than reported as "not found", so the
    /// handler does not fall through to the create path.
    /// </summary>
    private async Task<(bool exists, bool matching, decimal existingTotalItems, decimal existingTotalQuantity, string existingPostMID)> CheckExistingDocumentWithTotals(
       SqlConnection connection, string documentMID, decimal expectedTotalItems, decimal expectedTotalQuantity)
    {
        try
        { 
            // Runs outside any transaction on the connection passed in, which must already be
            // open. The LEFT JOIN keeps a header that has no lines, giving TotalQuantity 0 through
            // ISNULL, and grouping by the header columns collapses its lines into one summed row.
            using var command = new SqlCommand(@"
                SELECT M.TotalItem, ISNULL(SUM(d.Quantity), 0) as TotalQuantity, M.PostMID
                FROM AcWelroNiaStockTakeM M
                LEFT JOIN AcWelroNiaStockTakeD D ON M.AcWelroNiaStockTakeMID = D.AcWelroNiaStockTakeMID
                WHERE M.AcWelroNiaStockTakeMID = @DocumentMID
                GROUP BY M.TotalItem, M.PostMID", connection);

            command.Parameters.AddWithValue("@DocumentMID", documentMID);

            using var reader = await command.ExecuteReaderAsync();

            // Only the first row is read.
            if (await reader.ReadAsync())
            {

                var existingTotalItems = reader.IsDBNull("TotalItem") ? 0m : Convert.ToDecimal(reader["TotalItem"]);
                var existingTotalQuantity = reader.IsDBNull("TotalQuantity") ? 0m : Convert.ToDecimal(reader["TotalQuantity"]);
                // A null PostMID comes back as an empty string, which the edit path then assigns
                // to LicenseNo.
                var postMID = reader.IsDBNull("PostMID") ? "" : reader.GetString("PostMID");

                // Both totals must be exactly equal as decimals, so a difference of 0.001 in
                // either counts as not matching.
                bool isMatching = existingTotalItems == expectedTotalItems && existingTotalQuantity == expectedTotalQuantity;

                return (true, isMatching, existingTotalItems, existingTotalQuantity, postMID);
            }           


            // No row means no header has this AcWelroNiaStockTakeMID.
            return (false, false, 0m, 0m, "");
        }
        catch
        {
            throw;
        }
    }

    private async Task InsertStockTakeMaster(SqlConnection connection, SqlTransaction transaction,
    AcWelroNiaStockTakeM newMItem)
    {

        // Runs inside the caller's transaction, so the header commits or rolls back together with
        // its lines.
        using var command = new SqlCommand(@"INSERT INTO AcWelroNiaStockTakeM (AcWelroNiaStockTakeMID, DocumentDate, Status, AcDYMCompanyID, AcWelroNiaConnectionID, AcDYMLocationID, AcWelroNiaTerminalID, Remark, TotalItem, PostMID, CreatedOn, CreatedBy ) 
        VALUES (@DocumentMID, @DocumentDate, @Status, @CompanyID, @ConnectionID, @LocationID, @TerminalID, @Remark, @TotalItem, @PostDocumentNo, @CreatedOn, @CreatedBy )", connection, transaction);

        command.Parameters.AddWithValue("@DocumentMID", newMItem.AcWelroNiaStockTakeMID);
        command.Parameters.AddWithValue("@DocumentDate", newMItem.DocumentDate);
        command.Parameters.AddWithValue("@Status", newMItem.Status);
        command.Parameters.AddWithValue("@CompanyID", newMItem.AcDYMCompanyID);
        command.Parameters.AddWithValue("@ConnectionID", newMItem.AcWelroNiaConnectionID);                                                              
        command.Parameters.AddWithValue("@LocationID", newMItem.AcDYMLocationID);
        command.Parameters.AddWithValue("@TerminalID", newMItem.AcWelroNiaTerminalID);
        // Remark is the only header value that maps null to DBNull.
        command.Parameters.AddWithValue("@Remark", newMItem.Remark ?? (object)DBNull.Value);

        command.Parameters.AddWithValue("@TotalItem", newMItem.TotalItem);
        // The PostMID value is bound under the parameter name @PostDocumentNo.
        command.Parameters.AddWithValue("@PostDocumentNo", newMItem.PostMID);

        command.Parameters.AddWithValue("@CreatedOn", newMItem.CreatedOn);
        command.Parameters.AddWithValue("@CreatedBy", newMItem.CreatedBy);
        // CommandTimeout is in seconds.
        command.CommandTimeout = 500;

        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Inserts the stock take's lines on the caller's connection and transaction.
    /// </summary>
    private async Task InsertStockTakeDetails(SqlConnection connection, SqlTransaction transaction, List<ResultStockTakeD> lines)
    {
        // Lines are inserted one at a time in list order, each with its own audit row. An empty
        // list inserts nothing, and the first failing insert throws out of the loop.
        foreach (var d in lines)
        {
            var newDItem = new AcWelroNiaStockTakeD
            {
                AcWelroNiaStockTakeDID = d.AcWelroNiaStockTakeDID,
                AcWelroNiaStockTakeMID = d.AcWelroNiaStockTakeMID,
                AcDYMStockID = d.AcDYMStockID,
                AcDYMUOMID = d.AcDYMUOMID,
                ItemNo = d.ItemNo,
                StockBarcode = d.StockBarcode,

                Quantity = d.Quantity,
                Remark = d.Remark,
                Description = d.Description,
                CreatedBy = d.CreatedBy,
                CreatedOn = d.CreatedOn,
                ActualCreatedOn = d.ActualCreatedOn,                    

            };

            await InsertStockTakeDetail(connection, transaction, newDItem);

        }
    }

    private async Task InsertStockTakeDetail(SqlConnection connection, SqlTransaction transaction,
    AcWelroNiaStockTakeD newDItem)
    {

        using var command = new SqlCommand(@"INSERT INTO AcWelroNiaStockTakeD (AcWelroNiaStockTakeDID, AcWelroNiaStockTakeMID, AcDYMStockID, AcDYMUOMID, StockBarcode, Quantity, ItemNo, Remark, CreatedOn, CreatedBy, Description, ActualCreatedOn) 
        VALUES (@DocumentDID, @DocumentMID, @StockID, @UnitID, @StockBarcode, @Quantity, @ItemNo, @Remark, @CreatedOn, @CreatedBy, @Description, @ActualCreatedOn)", connection, transaction);

        command.Parameters.AddWithValue("@DocumentDID", newDItem.AcWelroNiaStockTakeDID);
        command.Parameters.AddWithValue("@DocumentMID", newDItem.AcWelroNiaStockTakeMID);
        command.Parameters.AddWithValue("@StockID", newDItem.AcDYMStockID);
        command.Parameters.AddWithValue("@UnitID", newDItem.AcDYMUOMID);        
        command.Parameters.AddWithValue("@StockBarcode", newDItem.StockBarcode);
        command.Parameters.AddWithValue("@Quantity", newDItem.Quantity);
        command.Parameters.AddWithValue("@ItemNo", newDItem.ItemNo);
        // Remark and Description map null to DBNull; the other values are passed as given.
        command.Parameters.AddWithValue("@Remark", newDItem.Remark ?? (object)DBNull.Value);        
        command.Parameters.AddWithValue("@CreatedOn", newDItem.CreatedOn);
        command.Parameters.AddWithValue("@CreatedBy", newDItem.CreatedBy);
        command.Parameters.AddWithValue("@Description", newDItem.Description ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@ActualCreatedOn", newDItem.ActualCreatedOn);
        command.CommandTimeout = 500;

        await command.ExecuteNonQueryAsync();

        // The audit row uses the same connection and transaction as the line, so both are kept or
        // rolled back together.
        using var auditCommand = new SqlCommand(@"INSERT INTO AcWelroNiaDetailsAuditLogs (AcWelroNiaDetailsAuditLogID, AcWelroNiaDID, OldQuantity, NewQuantity, DetailsType, AuditLogType, Remark, CreatedOn, CreatedBy) 
        VALUES (@LogID, @DocumentDID, @OldQuantity, @NewQuantity, @DetailsType, @AuditLogType, @Remark, @CreatedOn, @CreatedBy)", connection, transaction);

        // Each audit row gets a new lowercase GUID string as its key.
        auditCommand.Parameters.AddWithValue("@LogID", Guid.NewGuid().ToString().ToLower());
        auditCommand.Parameters.AddWithValue("@DocumentDID", newDItem.AcWelroNiaStockTakeDID);
        // A fresh line has no earlier quantity, so the change is recorded from 0 to the inserted
        // quantity, with log type C.
        auditCommand.Parameters.AddWithValue("@OldQuantity", 0);
        auditCommand.Parameters.AddWithValue("@NewQuantity", newDItem.Quantity);
        auditCommand.Parameters.AddWithValue("@DetailsType", "STOCK TAKE");
        auditCommand.Parameters.AddWithValue("@AuditLogType", "C");
        auditCommand.Parameters.AddWithValue("@Remark", "");
        auditCommand.Parameters.AddWithValue("@CreatedOn", newDItem.CreatedOn);
        auditCommand.Parameters.AddWithValue("@CreatedBy", newDItem.CreatedBy);
        auditCommand.CommandTimeout = 500;

        await auditCommand.ExecuteNonQueryAsync();
    }
}
