/*
 * Stores a batch of supplier goods return notes, each as one AcWelroNiaSupGoodsReturnNoteM row
 * plus its AcWelroNiaSupGoodsReturnNoteD rows, then runs the WelroNia_SyncSupGoodsReturnNoteList
 * stored procedure for the connection. Handle loads the connection's setup, which supplies the
 * connection string, company ID and last sync time. Each note not repeated in the batch is first
 * compared with any stored row of the same MID. A posted note, or one with different totals, is
 * reported as failed, and one with equal totals succeeds without an insert. New notes are inserted
 * on their own connection and SqlTransaction, so a failing note is rolled back while the rest go
 * on.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Domain.Entities.WelroNia;
using Dapper;
using System.Data;
using System.Transactions;
using JalreTro.Application.Common.Utilities;
using System.ComponentModel.DataAnnotations;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using System.Text.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

/// <summary>
/// One batch. A TerminalID not equal to Constants.CONST_NA is appended to each note's PostMID, and
/// a null TerminalID is stored on the master row as a small JSON remark.
/// </summary>
public class CreateSupGoodsReturnNoteListCommand : IRequest<Envelope<SyncResponseWelroNia>>
{
    public string ConnectionID { get; set; } = null!;
    public string? TerminalID { get; set; }
    /// <summary>
    /// Notes are processed in list order. A DocumentMID already seen earlier in the list is
    /// reported as a duplicate, so only its first occurrence is ever stored.
    /// </summary>
    public List<CreateSupGoodsReturnNote> SupGoodsReturnNoteList { get; set; } = null!;
}

/// <summary>
/// One return note header as sent by the caller. Handle maps it onto AcWelroNiaSupGoodsReturnNoteM
/// and may change DocumentDate in place before storing it.
/// </summary>
public class CreateSupGoodsReturnNote
{
    /// <summary>
    /// Key of the master row and of both the duplicate and existence checks; the same value is
    /// written into each of the note's detail rows.
    /// </summary>
    public string DocumentMID { get; set; } = null!;
    public DateTime DocumentDate { get; set; }
    public string SupplierID { get; set; } = null!;
    public string TermID { get; set; } = null!;
    public string CurrencyID { get; set; } = null!;
    private decimal _currencyRate;
    /// <summary>
    /// Passed through as sent, but Handle stores 1 instead when the rate is 0, so a caller that
    /// leaves the rate unset gets a rate of 1.
    /// </summary>
    public decimal CurrencyRate
    {
        get => _currencyRate 
            ;
        set => _currencyRate = value 
            ;
    }
    public string LocationID { get; set; } = null!;
    public bool IsConsignmentINStockOnly { get; set; } = false;
    public int Status { get; set; }
    public string? Remark { get; set; }
    /// <summary>
    /// Must equal the number of entries in SupGoodsReturnNoteDList or the note is rolled back. It
    /// is also compared with the stored TotalItem of an existing row with the same MID.
    /// </summary>
    public int TotalItem { get; set; } = 0;
    public bool IsPendingApproval { get; set; } = false;
    /// <summary>
    /// Stock department written to the master row when the caller leaves it unset.
    /// </summary>
    public string StockDepartmentID { get; set; } = "NA_LEVEL2";
    /// <summary>
    /// Starts as an empty list, so a note sent without details counts 0 detail rows and sums to a
    /// quantity of 0.
    /// </summary>
    public List<CreateSupGoodsReturnNoteD> SupGoodsReturnNoteDList { get; set; } = new List<CreateSupGoodsReturnNoteD>() ?? null!;
    public DateTime CreatedOn { get; set; }
}

/// <summary>
/// One line of a return note. Handle stores it under its note's DocumentMID, and the Quantity
/// values of a note's lines are summed to compare with an already stored note.
/// </summary>
public class CreateSupGoodsReturnNoteD
{
    public string DocumentDID { get; set; } = null!;
    public int ItemNo { get; set; } = 0;
    public string StockID { get; set; } = null!;
    public string UnitID { get; set; } = null!;
    public string? StockBarcode { get; set; }
    private decimal _quantity;
    public decimal Quantity
    {
        get => _quantity 
            ;
        set => _quantity = value 
            ;
    }
    public string? Remark { get; set; }
    public bool IsMatch { get; set; } = false;
    /// <summary>
    /// Match fields default to an empty string and 0, so lines sent without them are stored with
    /// those values rather than NULL.
    /// </summary>
    public string MatchDocumentNo { get; set; } = "";        
    public string MatchType { get; set; } = "";
    public int MatchItemNo { get; set; } = 0;
    public DateTime CreateOn { get; set; }
}

/// <summary>
/// Runs all its SQL through SqlClient commands and Dapper on connections built from the setup's
/// ConnectionString.
/// </summary>
public class CreateSupGoodsReturnNoteListHandler : IRequestHandler<CreateSupGoodsReturnNoteListCommand, Envelope<SyncResponseWelroNia>>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IWelroNiaService _welroNiaService;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Used only when Handle fails as a whole, to record the exception together with the setup it
    /// was working with.
    /// </summary>
    private readonly ExceptionLogService _exceptionLogService;

    public CreateSupGoodsReturnNoteListHandler(
        IHttpContextAccessor httpContextAccessor,
        IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, 
        IConfiguration configuration, ExceptionLogService exceptionLogService)
    {
        _httpContextAccessor = httpContextAccessor;
        _welroNiaService = welroNiaService;
        _configuration = configuration;
        _exceptionLogService = exceptionLogService;
    }

    /// <summary>
    /// Per-note insert failures never abort the batch: each becomes a response and the loop goes
    /// on. A failure outside the per-note try ends in the outer catch, which logs it and returns an
    /// error response with empty lists; this includes a failing existence check or a failure
    /// opening the shared connection. CheckWelroNiaSetup is first called before the try, so an
    /// exception from that call is not logged here and reaches the caller.
    /// </summary>
    public async Task<Envelope<SyncResponseWelroNia>> Handle(CreateSupGoodsReturnNoteListCommand request, CancellationToken cancellationToken)
    {
        List<ExecResponseWelroNia> syncResponses = new List<ExecResponseWelroNia>();
        List<string> executedDocuments = new List<string>();

        // Get CheckWelroNiaSetup Configuration Table
        CheckWelroNiaSetupResponse? checkWelroNiaSetupRes = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID, TerminalID = request.TerminalID });

        try
        {
            // Get CheckPath
            if (!checkWelroNiaSetupRes.CheckPath())
            {
                // Reload after create folder
                checkWelroNiaSetupRes = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID, TerminalID = request.TerminalID });
            }

            // Only a second CheckPath failure ends the request, with an error naming the
            // configured path; the SyncResponseWelroNia is returned as the envelope without any
            // database work.
            if (!checkWelroNiaSetupRes.CheckPath()) return new SyncResponseWelroNia() { ErrorMessage = string.Format(Resource.WelroNia_FolderNotAvailable, string.Format(Resource.WelroNia_ConfigurationPath, checkWelroNiaSetupRes.CompanyConfigurationPath)) };
            // Without a GalsaRo connection string the request also stops here, before any
            // connection is opened.
            if (string.IsNullOrEmpty(checkWelroNiaSetupRes.GalsaRoConnectionString)) return new SyncResponseWelroNia() { ErrorMessage = string.Format(Resource.WelroNia_FolderNotAvailable, "GalsaRo Connection File") };

            // Sent back unchanged in the success response, with WelroNiaToGalsaRo as an empty JSON
            // array.
            DataSyncRecord dataSyncRecord = new DataSyncRecord
            {
                WelroNiaToGalsaRo = "[]",
            };

            // Process return notes with TransactionScope
            using (SqlConnection galsaRoConnection = new SqlConnection(checkWelroNiaSetupRes.ConnectionString))
            {
                // This shared connection is opened before the TransactionScope exists. It is used
                // for the existence checks and the final stored procedure, not for the inserts.
                await galsaRoConnection.OpenAsync(cancellationToken);
                
                // Holds every MID seen in this request, including ones whose processing later
                // fails, so a later copy is skipped even then.
                HashSet<string> processedMIDs = new HashSet<string>();

                // The scope is completed only after the stored procedure step. Returning from
                // inside it after Complete commits on dispose, and an exception that leaves it
                // first rolls back whatever is enlisted in it.
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions() { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromSeconds(10000) }, TransactionScopeAsyncFlowOption.Enabled))
                {
                    foreach (CreateSupGoodsReturnNote mItem in request.SupGoodsReturnNoteList)
                    {
                        // Check if DocumentMID already processed in this request
                        if (processedMIDs.Contains(mItem.DocumentMID))
                        {
                            // Skip duplicate DocumentMID in same request
                            ExecResponseWelroNia duplicate = new ExecResponseWelroNia
                            {
                                IsSuccess = false,
                                DocumentMID = mItem.DocumentMID,
                                Message = $"Duplicate DocumentMID {mItem.DocumentMID} found in request. Only first occurrence processed."
                            };
                            syncResponses.Add(duplicate);
                            continue;
                        }

                        // Add to processed MIDs
                        processedMIDs.Add(mItem.DocumentMID);

                        // Check if DocumentDate is earlier than LastSyncOn
                        if (mItem.DocumentDate < checkWelroNiaSetupRes.LastSyncOn)
                        {
                            // Moves the date to just after the last sync so the note is not older
                            // than it. For example, with LastSyncOn 10:00:00 a note dated 09:30:00
                            // is stored as 10:00:01. The request object itself is changed.
                            mItem.DocumentDate = checkWelroNiaSetupRes.LastSyncOn.AddSeconds(1);
                        }

                        // Check if DocumentMID exists with totals checking
                        var existingCheck = await CheckExistingDocumentWithTotals(
                            galsaRoConnection,
                            mItem.DocumentMID,
                            mItem.TotalItem,
                            mItem.SupGoodsReturnNoteDList.Sum(d => d.Quantity)
                        );

                        // A stored note counts as posted only when it has both PostMID and
                        // PostDate. Posted notes fail, matching ones succeed without a write, and
                        // the rest are flagged inconsistent. For example, sending 3 items
                        // totalling 7.5 against a stored 3 and 6 gives the inconsistent case.
                        if (existingCheck.Exists)
                        {
                            if (!string.IsNullOrEmpty(existingCheck.PostMID))
                            {
                                syncResponses.Add(new ExecResponseWelroNia()
                                {
                                    IsSuccess = false,
                                    DocumentMID = mItem.DocumentMID,
                                    Message = $"Return Note {mItem.DocumentMID} already posted to GalsaRo"
                                });
                                continue;
                            }

                            // Equal totals are treated as the same note already stored, so
                            // resending an unposted note reports success without writing anything.
                            if (existingCheck.IsMatching)
                            {
                                // Document exists and totals match - skip insert 
                                syncResponses.Add(new ExecResponseWelroNia()
                                {
                                    IsSuccess = true,
                                    DocumentMID = mItem.DocumentMID,
                                    Message = $"Return Note {mItem.DocumentMID} already exists and totals match - no insert needed"
                                });
                                executedDocuments.Add(mItem.DocumentMID);
                                continue;
                            }
                            
                            // Document exists but totals don't match - report inconsistency
                            syncResponses.Add(new ExecResponseWelroNia()
                            {
                                IsSuccess = false,
                                HaveInconsistentResult = true,
                                DocumentMID = mItem.DocumentMID,
                                Message = $"Return Note {mItem.DocumentMID} exists but totals don't match. Expected: {mItem.TotalItem} items with {mItem.SupGoodsReturnNoteDList.Sum(d => d.Quantity)} total qty. Existing: {existingCheck.ExistingTotalItems} items with {existingCheck.ExistingTotalQuantity} total qty"
                            });
                            continue;
                        }

                        // Handle database connection and transaction
                        SqlConnection? connection = null;
                        SqlTransaction? transaction = null;

                        // Each new note gets its own connection and transaction, so a failure
                        // undoes only that note's master and detail rows.
                        try
                        {
                            connection = new SqlConnection(checkWelroNiaSetupRes.ConnectionString);
                            await connection.OpenAsync(cancellationToken);
                            transaction = connection.BeginTransaction();

                            // Default Values
                            decimal CurrencyRate = mItem.CurrencyRate == 0 ? 1 : mItem.CurrencyRate;

                            // Maps the request onto the master row. IsConsignmentINStockOnly is
                            // always "Y" and IsPendingApproval always false here, whatever the
                            // request holds. PostMID joins company, connection and MID with
                            // underscores and adds the TerminalID unless it equals
                            // Constants.CONST_NA. For example, company C1, connection K1, MID R100
                            // and terminal T2 give C1_K1_R100_T2.
                            AcWelroNiaSupGoodsReturnNoteM newMItem = new AcWelroNiaSupGoodsReturnNoteM()
                            {
                                AcWelroNiaSupGoodsReturnNoteMID = mItem.DocumentMID,
                                DocumentDate = mItem.DocumentDate,
                                Status = mItem.Status,
                                AcDYMCompanyID = checkWelroNiaSetupRes.CompanyID,
                                AcWelroNiaConnectionID = request.ConnectionID,
                                AcWelroNiaTerminalID = request.TerminalID ?? JsonSerializer.Serialize(new { Remarks = Resource.WelroNia_NoneTerminalSent }),
                                IsConsignmentINStockOnly = "Y",
                                AcDYMSupplierID = mItem.SupplierID,
                                AcDYMTermID = mItem.TermID,
                                AcDYMCurrencyID = mItem.CurrencyID,
                                AcDYMCurrencyRate = CurrencyRate,
                                AcDYMLocationID = mItem.LocationID,
                                Remark = mItem.Remark,
                                TotalItem = mItem.TotalItem,
                                IsPendingApproval = false,
                                AcDYMStockDepartmentID = mItem.StockDepartmentID,
                                PostMID = checkWelroNiaSetupRes.CompanyID + "_" + request.ConnectionID + "_" + mItem.DocumentMID + (Constants.CONST_NA != request.TerminalID ? "_" + request.TerminalID : ""),
                                CreatedOn = mItem.CreatedOn,
                                CreatedBy = "WelroNia"
                            };

                            // The master is inserted before the item count is checked, which is
                            // why a mismatch below has to roll the transaction back.
                            await InsertSupGoodsReturnNoteMaster(connection, transaction, newMItem);

                            // Validate that all items have proper pairing
                            if (mItem.TotalItem != mItem.SupGoodsReturnNoteDList.Count)
                            {
                                syncResponses.Add(new ExecResponseWelroNia()
                                {
                                    DocumentMID = mItem.DocumentMID,
                                    IsSuccess = false,
                                    Message = $"Note {mItem.DocumentMID}: Expected {mItem.TotalItem} items but found {mItem.SupGoodsReturnNoteDList.Count} detail records"
                                });
                                // Rollback undoes the master insert, and continue still passes
                                // through the finally block, which closes this note's connection.
                                // For example, TotalItem 3 with 2 detail entries fails here and
                                // nothing of the note is stored.
                                transaction.Rollback();
                                continue;
                            }

                            // Each detail row is written in the note's transaction under the
                            // master's MID. An exception from any one of them lands in the catch
                            // below and undoes the whole note.
                            foreach (CreateSupGoodsReturnNoteD dItem in mItem.SupGoodsReturnNoteDList)
                            {
                                AcWelroNiaSupGoodsReturnNoteD newDItem = new AcWelroNiaSupGoodsReturnNoteD()
                                {
                                    AcWelroNiaSupGoodsReturnNoteDID = dItem.DocumentDID,
                                    AcWelroNiaSupGoodsReturnNoteMID = mItem.DocumentMID,
                                    AcDYMStockID = dItem.StockID,
                                    AcDYMUOMID = dItem.UnitID,
                                    StockBarcode = dItem.StockBarcode,
                                    Quantity = dItem.Quantity,
                                    ItemNo = dItem.ItemNo,
                                    Remark = dItem.Remark,
                                    IsMatch = dItem.IsMatch,
                                    MatchDocumentNo = dItem.MatchDocumentNo,
                                    MatchType = dItem.MatchType,
                                    MatchItemNo = dItem.MatchItemNo,
                                    CreatedOn = dItem.CreateOn,
                                    CreatedBy = "WelroNia"
                                };

                                await InsertSupGoodsReturnNoteDetail(connection, transaction, newDItem);

                            }

                            // Commit runs only once every detail insert has succeeded, and the
                            // success response is added only after it.
                            transaction.Commit();

                            syncResponses.Add(new ExecResponseWelroNia()
                            {
                                DocumentMID = mItem.DocumentMID,
                                IsSuccess = true,
                                Message = $"Return Note {mItem.DocumentMID} synced to GalsaRo successfully with {mItem.TotalItem} items"
                            });
                        }
                        catch (Exception ex)
                        {
                            // Safely handle transaction rollback
                            if (transaction != null)
                            {
                                try
                                {
                                    // A rollback error is only written to the console, so the
                                    // failure response below is still added and the loop
                                    // continues.
                                    transaction.Rollback();
                                }
                                catch (Exception rollbackEx)
                                {
                                    // Log rollback failure but don't throw
                                    Console.WriteLine($"Rollback failed for Return Note {mItem.DocumentMID}: {rollbackEx.Message}");
                                }
                            }

                            // An error during the insert steps is reported with
                            // HaveInconsistentResult set, which sets it apart from the plain
                            // duplicate, posted and count failures; the loop then moves to the
                            // next note.
                            syncResponses.Add(new ExecResponseWelroNia()
                            {
                                IsSuccess = false,
                                HaveInconsistentResult = true,
                                DocumentMID = mItem.DocumentMID,
                                Message = $"Return Note {mItem.DocumentMID} sync failed: {ex.Message}"
                            });
                        }
                        finally
                        {
                            // Safely handle connection cleanup
                            if (connection != null)
                            {
                                try
                                {
                                    // Close is skipped unless the connection reached the Open
                                    // state, for example when OpenAsync itself threw; Dispose runs
                                    // either way.
                                    if (connection.State == ConnectionState.Open)
                                    {
                                        connection.Close();
                                    }
                                    connection.Dispose();
                                }
                                catch (Exception cleanupEx)
                                {
                                    // Log cleanup failure but don't throw
                                    Console.WriteLine($"Connection cleanup failed for Return Note {mItem.DocumentMID}: {cleanupEx.Message}");
                                }
                            }
                        }
                    }

                    // Execute WelroNia_SyncSupGoodsReturnNoteList stored procedure after processing all items
                    try
                    {
                        // Runs once after all notes, on the shared connection, whether or not any
                        // note was inserted. Its errors come back as failure entries rather than
                        // exceptions, so they mark the envelope as failed without keeping the
                        // scope from completing.
                        var syncStoredProcResult = await SyncSupGoodsReturnNoteToGalsaRo(galsaRoConnection, request.ConnectionID);
                        // Procedure entries join the per-note entries. The final list puts
                        // successes first, since true sorts after false and the order is
                        // descending, then orders by DocumentMID. The envelope counts as
                        // successful only if every entry is, which also holds when there are none.
                        if (syncStoredProcResult.IsNotNullOrEmpty()) syncResponses.AddRange(syncStoredProcResult);

                        // Create new envelope with comprehensive response
                        SyncResponseWelroNia syncResponse = new SyncResponseWelroNia
                        {
                            SyncGalsaRoResponseList = syncResponses.OrderByDescending(x => x.IsSuccess).ThenBy(x => x.DocumentMID).ToList(),
                            DataSyncRecord = dataSyncRecord
                        };

                        // Take the scope complete
                        scope.Complete();

                        // Return response with summary information
                        return new Envelope<SyncResponseWelroNia>(syncResponse, syncResponses.All(x => x.IsSuccess));
                    }
                    catch (Exception exception)
                    {
                        // Wraps the error with a prefix and rethrows, leaving the scope without
                        // Complete; the outer catch then logs it and returns the error response.
                        throw new Exception("Error in syncing: " + exception.Message);
                    }
                }
            }
        }
        catch (Exception exception)
        {
            // Logs the exception with the setup in use. The returned response has empty lists, and
            // its error message carries the exception text.
            await _exceptionLogService.CreateExceptionLog(exception, checkWelroNiaSetupRes);

            return new SyncResponseWelroNia()
            {
                TotalDocSynced = [],
                TotalSuccessDocSynced = [],
                TotalFailedDocSynced = [],
                DataSyncRecord = new DataSyncRecord() { WelroNiaToGalsaRo = Constants.CONST_SYMBOL_ARRAY },
                SyncGalsaRoResponseList = [],
                ErrorMessage = $"Error during sync: {exception.Message}"
            };
        }
    }

    /// <summary>
    /// Finds out whether a master row with this MID already exists and whether its totals match.
    /// TotalItem is compared with the stored master TotalItem, not with a count of detail rows. For
    /// example, a request with 3 items and quantities 2 + 1.5 + 4 = 7.5 matches a stored row
    /// holding 3 and 7.5. Any exception is passed on, so it is not reported as "not existing" and
    /// the note is not inserted.
    /// </summary>
    private async Task<(bool Exists, bool IsMatching, decimal ExistingTotalItems, decimal ExistingTotalQuantity, string PostMID)> CheckExistingDocumentWithTotals(
    SqlConnection connection,
    string documentMID,
    decimal expectedTotalItems,
    decimal expectedTotalQuantity)
    {
        try
        {
            // The LEFT JOIN with ISNULL lets a master with no detail rows still return one row
            // with quantity 0. Grouping by master columns gives one row per MID, and only the
            // first row is read.
            string sql = @"
                SELECT M.TotalItem, ISNULL(SUM(d.Quantity), 0) as TotalQuantity, M.PostMID, M.PostDate
                FROM AcWelroNiaSupGoodsReturnNoteM M
                LEFT JOIN AcWelroNiaSupGoodsReturnNoteD D ON M.AcWelroNiaSupGoodsReturnNoteMID = D.AcWelroNiaSupGoodsReturnNoteMID
                WHERE M.AcWelroNiaSupGoodsReturnNoteMID = @DocumentMID
                GROUP BY M.TotalItem, M.PostMID, M.PostDate";

            using var command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@DocumentMID", documentMID);
            
            using var reader = await command.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                decimal existingTotalItems = reader.IsDBNull("TotalItem") ? 0 : Convert.ToDecimal(reader["TotalItem"]);
                decimal existingTotalQuantity = reader.IsDBNull("TotalQuantity") ? 0 : Convert.ToDecimal(reader["TotalQuantity"]);
                // The upload stores the PostMID it will post under, so only a note with a PostDate
                // has been posted. Any other note, or a NULL PostMID, comes back as an empty string.
                string postMID = reader.IsDBNull("PostMID") || reader.IsDBNull("PostDate") ? "" : reader.GetString("PostMID");
                
                // Exact decimal equality: 7.5 and 7.50 compare equal, but 7.49 and 7.5 do not.
                bool isMatching = existingTotalItems == expectedTotalItems && existingTotalQuantity == expectedTotalQuantity;
                return (true, isMatching, existingTotalItems, existingTotalQuantity, postMID);
            }
            
            // No row means the MID is new, so the caller goes on to insert it.
            return (false, false, 0, 0, "");
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Runs WelroNia_SyncSupGoodsReturnNoteList for the whole connection with an empty
    /// SelectedDocumentMID and returns its rows as responses. Every error, SQL or not, becomes one
    /// failure entry whose DocumentMID names the connection, so no exception leaves this method.
    /// </summary>
    private async Task<List<ExecResponseWelroNia>> SyncSupGoodsReturnNoteToGalsaRo(
    SqlConnection connection,
    string connectionID)
    {
        List<ExecResponseWelroNia>? spResponse = new List<ExecResponseWelroNia>();
        var parameters = new DynamicParameters();
        parameters.Add("@ConnectionID", connectionID, DbType.String);
        parameters.Add("@SelectedDocumentMID", "", DbType.String);

        try
        {
            // Add commandTimeout parameter (500 seconds)
            spResponse = (List<ExecResponseWelroNia>)await connection.QueryAsync<ExecResponseWelroNia>(
                "WelroNia_SyncSupGoodsReturnNoteList",
                parameters,
                commandTimeout: 500,
                commandType: CommandType.StoredProcedure
            );

            // A null result is replaced by one failure entry, while an empty result is returned as
            // an empty list.
            if (spResponse == null)
            {
                return new List<ExecResponseWelroNia>
                {
                    new ExecResponseWelroNia
                    {
                        DocumentMID = "Connection ID : " + connectionID,
                        IsSuccess = false,
                        Message = "No any Goods Return Note synced to GalsaRo"
                    }
                };
            }

            return spResponse;
        }
        catch (SqlException sqlEx)
        {
            return new List<ExecResponseWelroNia>
            {
                new ExecResponseWelroNia
                {
                    DocumentMID = "Connection ID : " + connectionID,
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
                    DocumentMID = "Connection ID : " + connectionID,
                    IsSuccess = false,
                    Message = $"Database operation failed: {ex.Message}"
                }
            };
        }
    }

    private async Task InsertSupGoodsReturnNoteMaster(SqlConnection connection, SqlTransaction transaction, AcWelroNiaSupGoodsReturnNoteM newMItem)
    {
        using (SqlCommand command = new SqlCommand(@"INSERT INTO AcWelroNiaSupGoodsReturnNoteM (AcWelroNiaSupGoodsReturnNoteMID, DocumentDate, Status, AcDYMCompanyID, AcWelroNiaConnectionID, AcWelroNiaTerminalID, IsConsignmentINStockOnly, AcDYMSupplierID, AcDYMTermID, AcDYMCurrencyID, AcDYMCurrencyRate, AcDYMLocationID, Remark, TotalItem, IsPendingApproval, AcDYMStockDepartmentID, PostMID, CreatedOn, CreatedBy ) 
        VALUES (@DocumentMID, @DocumentDate, @Status, @CompanyID, @ConnectionID, @TerminalID, @IsConsignmentINStockOnly, @SupplierID, @TermID, @CurrencyID, @CurrencyRate, @LocationID, @Remark, @TotalItem, @IsPendingApproval, @StockDepartmentID, @PostDocumentNo, @CreatedOn, @CreatedBy )", connection, transaction))
        {
            command.Parameters.AddWithValue("@DocumentMID", newMItem.AcWelroNiaSupGoodsReturnNoteMID);
            command.Parameters.AddWithValue("@DocumentDate", newMItem.DocumentDate);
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
            command.Parameters.AddWithValue("@Remark", newMItem.Remark ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@TotalItem", newMItem.TotalItem);
            command.Parameters.AddWithValue("@IsPendingApproval", newMItem.IsPendingApproval);
            command.Parameters.AddWithValue("@StockDepartmentID", newMItem.AcDYMStockDepartmentID);
            command.Parameters.AddWithValue("@PostDocumentNo", newMItem.PostMID);
            command.Parameters.AddWithValue("@CreatedOn", newMItem.CreatedOn);
            command.Parameters.AddWithValue("@CreatedBy", newMItem.CreatedBy);
            // Each insert may run up to 500 seconds before timing out.
            command.CommandTimeout = 500;
            await command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Writes one detail row inside the note's transaction, linked to its master through
    /// AcWelroNiaSupGoodsReturnNoteMID; a null Remark is sent as DBNull.
    /// </summary>
    private async Task InsertSupGoodsReturnNoteDetail(SqlConnection connection, SqlTransaction transaction, AcWelroNiaSupGoodsReturnNoteD newDItem)
    {
        using (SqlCommand command = new SqlCommand(@"INSERT INTO AcWelroNiaSupGoodsReturnNoteD (AcWelroNiaSupGoodsReturnNoteDID, AcWelroNiaSupGoodsReturnNoteMID, AcDYMStockID, AcDYMUOMID, StockBarcode, Quantity, ItemNo, Remark, IsMatch, MatchDocumentNo, MatchType, MatchItemNo, CreatedOn, CreatedBy) 
        VALUES (@DocumentDID, @DocumentMID, @StockID, @UnitID, @StockBarcode, @Quantity, @ItemNo, @Remark, @IsMatch, @MatchDocumentNo, @MatchType, @MatchItemNo, @CreatedOn, @CreatedBy)", connection, transaction))
        {
            command.Parameters.AddWithValue("@DocumentDID", newDItem.AcWelroNiaSupGoodsReturnNoteDID);
            command.Parameters.AddWithValue("@DocumentMID", newDItem.AcWelroNiaSupGoodsReturnNoteMID);
            command.Parameters.AddWithValue("@StockID", newDItem.AcDYMStockID);
            command.Parameters.AddWithValue("@UnitID", newDItem.AcDYMUOMID);
            command.Parameters.AddWithValue("@StockBarcode", newDItem.StockBarcode);
            command.Parameters.AddWithValue("@Quantity", newDItem.Quantity);
            command.Parameters.AddWithValue("@ItemNo", newDItem.ItemNo);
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
