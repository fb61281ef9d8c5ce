/*
 * Stores a batch of supplier goods receive notes for one WelroNia connection, then runs one sync
 * procedure over that connection. Handle checks the connection setup first. It then walks the
 * notes in request order on a single SQL connection. A DocumentMID repeated in the batch, or a
 * note already in the tables, gets a response without any write. Each new note has its header and
 * lines inserted in a transaction of its own. The responses from every note and the rows the
 * procedure returns go into one list, which is sorted and summarized into the envelope.
 */
using Dapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using System.Data;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

/// <summary>
/// Stores each new goods receive note with its lines in its own transaction, skipping repeated and
/// already stored notes, then runs the sync procedure once and returns one response per note plus
/// the procedure's rows.
/// </summary>
public class CreateSupGoodsReceiveNoteListHandler : IRequestHandler<CreateSupGoodsReceiveNoteListCommand, Envelope<SyncResponseWelroNia>>
{
    /// <summary>
    /// Supplies the signed-in user's ID, which is stored as CreatedBy on each inserted header and
    /// line.
    /// </summary>
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IWelroNiaService _welroNiaService;
    /// <summary>
    /// Supplies the shared connection string used for the existence reads, the inserts and the sync
    /// procedure.
    /// </summary>
    private readonly IConfiguration _configuration;
    private readonly ExceptionLogService _exceptionLogService;

    public CreateSupGoodsReceiveNoteListHandler(IHttpContextAccessor httpContextAccessor, IWelroNiaService welroNiaService,
        IConfiguration configuration, ExceptionLogService exceptionLogService)
    {
        _httpContextAccessor = httpContextAccessor;
        _welroNiaService = welroNiaService;
        _configuration = configuration;
        _exceptionLogService = exceptionLogService;
    }

    /// <summary>
    /// Returns Ok with only the setup result when setup is incomplete, and BadRequest when no
    /// current connection is found. Exceptions outside a note's own transaction give ServerError.
    /// Otherwise it returns Ok with the sorted responses.
    /// </summary>
    public async Task<Envelope<SyncResponseWelroNia>> Handle(CreateSupGoodsReceiveNoteListCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var getSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });

            // An incomplete setup returns Ok carrying only the setup result; no note is written
            // and the procedure does not run.
            if (!getSetup.IsWelroNiaSetup)
            {
                return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia { CheckWelroNiaSetup = getSetup });
            }

            // Checked after IsWelroNiaSetup because both the company ID written on each header and
            // the connection ID passed to the procedure come from CurrentConnection.
            if (getSetup.CurrentConnection == null)
            {
                return Envelope<SyncResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
            }

            var userId = _httpContextAccessor.GetUserId();
            List<ExecResponseWelroNia> syncResponses = new List<ExecResponseWelroNia>();
            // Uses the default ordinal, case-sensitive string comparison, so "GRN1" and "grn1" are
            // treated as two different notes.
            HashSet<string> processedMIDs = new HashSet<string>();

            using (var connection = new SqlConnection(_configuration.GetConnectionString("MultiTenantSharedDbConnection")))
            {
                await connection.OpenAsync(cancellationToken);

                foreach (CreateSupGoodsReceiveNote mItem in request.SupGoodsReceiveNoteList)
                {
                    // Add returns false for a repeat. With notes A, B, A, the third gets a failure
                    // response and is not processed, even when the first A later fails to insert.
                    if (!processedMIDs.Add(mItem.DocumentMID))
                    {
                        syncResponses.Add(new ExecResponseWelroNia { DocumentMID = mItem.DocumentMID, IsSuccess = false, Message = $"Duplicate DocumentMID {mItem.DocumentMID} found in request. Only first occurrence processed." });
                        continue;
                    }

                    DynamicParameters checkParameters = new DynamicParameters();
                    checkParameters.Add("@DocumentMID", mItem.DocumentMID, DbType.String);
                    // Reads the stored header's TotalItem, the sum of its stored line quantities
                    // and its PostMID. LEFT JOIN with ISNULL gives a TotalQuantity of 0 for a
                    // header with no lines, and a missing header returns no row. This read runs
                    // outside any transaction.
                    var existing = await connection.QueryFirstOrDefaultAsync(
                        @"SELECT M.TotalItem, ISNULL(SUM(D.Quantity), 0) AS TotalQuantity, M.PostMID
                          FROM AcWelroNiaSupGoodsReceiveNoteM M
                          LEFT JOIN AcWelroNiaSupGoodsReceiveNoteD D ON M.AcWelroNiaSupGoodsReceiveNoteMID = D.AcWelroNiaSupGoodsReceiveNoteMID
                          WHERE M.AcWelroNiaSupGoodsReceiveNoteMID = @DocumentMID
                          GROUP BY M.TotalItem, M.PostMID", checkParameters);

                    // An existing note is never inserted again.
                    if (existing != null)
                    {
                        // The comparison quantity is summed from the incoming lines, just as the
                        // query sums the stored lines.
                        decimal expectedTotalQuantity = mItem.SupGoodsReceiveNoteDList.Sum(d => d.Quantity);
                        // A null or empty stored PostMID means the note is not posted; new headers
                        // are inserted with an empty PostMID.
                        bool isPosted = !string.IsNullOrEmpty((string)existing.PostMID);
                        // Example: an incoming note with TotalItem 3 and lines of 2 and 5 matches
                        // a stored note with TotalItem 3 whose lines sum to 7. A stored sum of 6
                        // does not match.
                        bool isMatching = Convert.ToDecimal(existing.TotalItem) == mItem.TotalItem && Convert.ToDecimal(existing.TotalQuantity) == expectedTotalQuantity;
                        // Success needs the note to be both unposted and matching, so a posted
                        // note is a failure even when its totals match, and the posted message
                        // takes precedence.
                        syncResponses.Add(new ExecResponseWelroNia
                        {
                            DocumentMID = mItem.DocumentMID,
                            IsSuccess = !isPosted && isMatching,
                            Message = isPosted ? $"Goods Receive Note {mItem.DocumentMID} already posted to GalsaRo"
                                : isMatching ? $"Goods Receive Note {mItem.DocumentMID} already exists and totals match - no insert needed"
                                : $"Goods Receive Note {mItem.DocumentMID} exists but totals don't match. Expected: {mItem.TotalItem} items with {expectedTotalQuantity} total qty. Existing: {existing.TotalItem} items with {existing.TotalQuantity} total qty"
                        });
                        continue;
                    }

                    // The header and all its lines commit together or not at all; a failed line
                    // insert also undoes this note's header.
                    using (SqlTransaction transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            DynamicParameters mParameters = new DynamicParameters();
                            mParameters.Add("@DocumentMID", mItem.DocumentMID, DbType.String);
                            mParameters.Add("@DocumentDate", mItem.DocumentDate, DbType.DateTime);
                            mParameters.Add("@Status", mItem.Status, DbType.Int32);
                            mParameters.Add("@SupplierDONumber", mItem.SupplierDONumber, DbType.String);
                            mParameters.Add("@ConnectionID", request.ConnectionID, DbType.String);
                            mParameters.Add("@TerminalID", request.TerminalID, DbType.String);
                            mParameters.Add("@SupplierID", mItem.SupplierID, DbType.String);
                            mParameters.Add("@TermID", mItem.TermID, DbType.String);
                            mParameters.Add("@CurrencyID", mItem.CurrencyID, DbType.String);
                            // A rate of 0 is stored as 1; any other rate, such as 1.25, is stored
                            // unchanged.
                            mParameters.Add("@CurrencyRate", mItem.CurrencyRate == 0 ? 1 : mItem.CurrencyRate, DbType.Decimal);
                            mParameters.Add("@LocationID", mItem.LocationID, DbType.String);
                            // The company always comes from the connection's setup, never from the
                            // note.
                            mParameters.Add("@CompanyID", getSetup.CurrentConnection.AcDYMCompanyID, DbType.String);
                            mParameters.Add("@TotalItem", mItem.TotalItem, DbType.Int32);
                            mParameters.Add("@IsPendingApproval", mItem.IsPendingApproval, DbType.Boolean);
                            mParameters.Add("@StockDepartmentID", mItem.StockDepartmentID, DbType.String);
                            mParameters.Add("@Remark", mItem.Remark, DbType.String);
                            mParameters.Add("@GRRAcSupPurchaseOrderMID", mItem.GRRAcSupPurchaseOrderMID, DbType.String);
                            mParameters.Add("@GRRSupplierDONumber", mItem.GRRSupplierDONumber, DbType.String);
                            mParameters.Add("@GRRDocumentFinalAmount", mItem.GRRDocumentFinalAmount, DbType.Decimal);
                            mParameters.Add("@GRRSupplierInvoiceNumber", mItem.GRRSupplierInvoiceNumber, DbType.String);
                            mParameters.Add("@GRRSupplierInvoiceDate", mItem.GRRSupplierInvoiceDate, DbType.DateTime);
                            mParameters.Add("@AcSupGoodsReceiveRecordMID", mItem.AcSupGoodsReceiveRecordMID, DbType.String);
                            mParameters.Add("@IsConsignmentINStockOnly", mItem.IsConsignmentINStockOnly ? "Y" : "N", DbType.String);
                            mParameters.Add("@CreatedOn", mItem.CreatedOn, DbType.DateTime);
                            mParameters.Add("@CreatedBy", userId, DbType.String);

                            // PostMID stays empty until the sync procedure posts the note.
                            await connection.ExecuteAsync(
                                @"INSERT INTO AcWelroNiaSupGoodsReceiveNoteM (AcWelroNiaSupGoodsReceiveNoteMID, DocumentDate, Status, SupplierDONumber, AcWelroNiaConnectionID, AcWelroNiaTerminalID, AcDYMSupplierID, AcDYMTermID, AcDYMCurrencyID, AcDYMCurrencyRate, AcDYMLocationID, AcDYMCompanyID, TotalItem, IsPendingApproval, AcDYMStockDepartmentID, Remark, GRRAcSupPurchaseOrderMID, GRRSupplierDONumber, GRRDocumentFinalAmount, GRRSupplierInvoiceNumber, GRRSupplierInvoiceDate, AcSupGoodsReceiveRecordMID, IsConsignmentINStockOnly, PostMID, CreatedOn, CreatedBy)
                                  VALUES (@DocumentMID, @DocumentDate, @Status, @SupplierDONumber, @ConnectionID, @TerminalID, @SupplierID, @TermID, @CurrencyID, @CurrencyRate, @LocationID, @CompanyID, @TotalItem, @IsPendingApproval, @StockDepartmentID, @Remark, @GRRAcSupPurchaseOrderMID, @GRRSupplierDONumber, @GRRDocumentFinalAmount, @GRRSupplierInvoiceNumber, @GRRSupplierInvoiceDate, @AcSupGoodsReceiveRecordMID, @IsConsignmentINStockOnly, '', @CreatedOn, @CreatedBy)",
                                mParameters, transaction, commandTimeout: 500);

                            // Lines are inserted one statement each, in list order, inside this
                            // note's transaction; a note with no lines is stored as a header
                            // alone.
                            foreach (CreateSupGoodsReceiveNoteD dItem in mItem.SupGoodsReceiveNoteDList)
                            {
                                DynamicParameters dParameters = new DynamicParameters();
                                dParameters.Add("@DocumentDID", dItem.DocumentDID, DbType.String);
                                dParameters.Add("@DocumentMID", mItem.DocumentMID, DbType.String);
                                dParameters.Add("@IsFOC", dItem.IsFOC, DbType.Boolean);
                                dParameters.Add("@ItemNo", dItem.ItemNo, DbType.Int32);
                                dParameters.Add("@StockID", dItem.StockID, DbType.String);
                                dParameters.Add("@UnitID", dItem.UnitID, DbType.String);
                                dParameters.Add("@StockBarcode", dItem.StockBarcode, DbType.String);
                                dParameters.Add("@UnitPrice", dItem.UnitPrice, DbType.Decimal);
                                dParameters.Add("@Quantity", dItem.Quantity, DbType.Decimal);
                                dParameters.Add("@Remark", dItem.Remark, DbType.String);
                                dParameters.Add("@IsMatch", dItem.IsMatch, DbType.Boolean);
                                dParameters.Add("@MatchDocumentNo", dItem.MatchDocumentNo, DbType.String);
                                dParameters.Add("@MatchType", dItem.MatchType, DbType.String);
                                dParameters.Add("@MatchItemNo", dItem.MatchItemNo, DbType.Int32);
                                dParameters.Add("@CreatedOn", dItem.CreateOn, DbType.DateTime);
                                dParameters.Add("@CreatedBy", userId, DbType.String);

                                await connection.ExecuteAsync(
                                    @"INSERT INTO AcWelroNiaSupGoodsReceiveNoteD (AcWelroNiaSupGoodsReceiveNoteDID, AcWelroNiaSupGoodsReceiveNoteMID, IsFOC, ItemNo, AcDYMStockID, AcDYMUOMID, StockBarcode, UnitPrice, Quantity, Remark, IsMatch, MatchDocumentNo, MatchType, MatchItemNo, CreatedOn, CreatedBy)
                                      VALUES (@DocumentDID, @DocumentMID, @IsFOC, @ItemNo, @StockID, @UnitID, @StockBarcode, @UnitPrice, @Quantity, @Remark, @IsMatch, @MatchDocumentNo, @MatchType, @MatchItemNo, @CreatedOn, @CreatedBy)",
                                    dParameters, transaction, commandTimeout: 500);
                            }

                            // Commit happens only after every line has been inserted, and the
                            // success response is added only after the commit. The message reports
                            // the note's TotalItem, not the number of lines inserted.
                            transaction.Commit();
                            syncResponses.Add(new ExecResponseWelroNia { DocumentMID = mItem.DocumentMID, IsSuccess = true, Message = $"Goods Receive Note {mItem.DocumentMID} saved with {mItem.TotalItem} items" });
                        }
                        catch (Exception ex)
                        {
                            // Only this note's rows roll back; notes committed earlier stay.
                            transaction.Rollback();
                            // The failure keeps the exception message, and the loop moves on to
                            // the next note.
                            syncResponses.Add(new ExecResponseWelroNia { DocumentMID = mItem.DocumentMID, IsSuccess = false, Message = $"Database operation failed: {ex.Message}" });
                        }
                    }
                }

                // Runs once for the whole connection, including notes skipped as already existing.
                DynamicParameters parameters = new DynamicParameters();
                // The procedure is keyed by the connection ID from the setup rather than by
                // request.ConnectionID.
                parameters.Add("@ConnectionID", getSetup.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                parameters.Add("@SelectedDocumentMID", "", DbType.String);
                var syncGalsaRoResult = await connection.QueryAsync<ExecResponseWelroNia>("WelroNia_SyncSupGoodsReceiveNoteList", parameters, commandTimeout: 500, commandType: CommandType.StoredProcedure);
                // Procedure rows are mapped onto ExecResponseWelroNia and added to the per-note
                // responses, so the list may hold more than one entry for a DocumentMID.
                syncResponses.AddRange(syncGalsaRoResult);
            }

            // Successes sort before failures, and each group is ordered by DocumentMID. IsSuccess
            // is true only when every entry succeeded, which is also the case for an empty list. A
            // single repeated DocumentMID therefore makes the whole result false.
            return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
            {
                CheckWelroNiaSetup = getSetup,
                SyncGalsaRoResponseList = syncResponses.OrderByDescending(x => x.IsSuccess).ThenBy(x => x.DocumentMID).ToList(),
                IsSuccess = syncResponses.All(x => x.IsSuccess)
            });
        }
        catch (Exception ex)
        {
            // Failures from the setup check, opening the connection, the existence query or the
            // procedure end here. The per-note responses gathered so far are dropped, and only the
            // exception message is returned.
            await _exceptionLogService.LogExceptionError("Create Goods Receive Note", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
            return Envelope<SyncResponseWelroNia>.Result.ServerError(ex.Message);
        }
    }
}
