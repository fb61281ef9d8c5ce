/*
 * Accepts a batch of supplier goods receive records from a terminal and stores each document not
 * seen before as a master row plus its detail rows. It then runs a stored procedure that syncs the
 * records for the connection and returns that procedure's per-document results. The handler first
 * checks the connection and terminal setup, and returns early if that check fails. All inserts and
 * the sync call share one SQL connection opened inside a single TransactionScope, so they commit
 * together only when the whole sequence finishes. A separate DTO maps goods receive note detail
 * entities, and a validator requires a connection ID on the note query.
 */
using JalreTro.AppResources;
using Azure.Core;
using FluentFTP;
using FluentValidation;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using MediatR;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using JalreTro.Domain.Entities.WelroNia;
using System.Data;
using JalreTro.Application.Common.Models.WelroNia;
using System.Transactions;
using System.Linq;
using JalreTro.Application.Common.Extensions;
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

/// <summary>
/// Flat view of one goods receive note detail row, carrying the entity's values and its
/// ConcurrencyStamp; MapFromEntity fills it.
/// </summary>
public class SupGoodsReceiveNoteDERP
{
    public string DocumentDID { get; set; }
    public string DocumentMID { get; set; }
    public string StockID { get; set; }
    public string UnitID { get; set; }
    public string StockBarcode { get; set; }
    /// <summary>
    /// Backing field starting at zero, so a DTO created without a quantity reports 0.
    /// </summary>
    decimal quantity = 0;
    public decimal Quantity
    {
        get { return quantity; }
        set { quantity = value; }
    }
    public bool IsFOC { get; set; } = false;
    public int ItemNo { get; set; } = 0;
    public string Remark { get; set; }
    public DateTime? PostDate { get; set; }
    public bool IsMatch { get; set; } = false;
    /// <summary>
    /// MatchType and MatchDocumentNo start as empty strings and IsMatch as false when nothing sets
    /// them.
    /// </summary>
    public string MatchType { get; set; } = "";
    public string MatchDocumentNo { get; set; } = "";
    public int MatchItemNo { get; set; } = 0;
    public string ConcurrencyStamp { get; set; }

    /// <summary>
    /// Copies each field of the entity one to one and renames the Ac-prefixed ID columns to the
    /// shorter DTO names. No values are converted, so the empty-string defaults for MatchType and
    /// MatchDocumentNo are overwritten by whatever the entity holds, null included.
    /// </summary>
    public static SupGoodsReceiveNoteDERP MapFromEntity(AcWelroNiaSupGoodsReceiveNoteD documentD)
    {
        return new SupGoodsReceiveNoteDERP
        {
            DocumentMID = documentD.AcWelroNiaSupGoodsReceiveNoteMID,
            DocumentDID = documentD.AcWelroNiaSupGoodsReceiveNoteDID,
            StockID = documentD.AcDYMStockID,
            UnitID = documentD.AcDYMUOMID,
            StockBarcode = documentD.StockBarcode,
            Quantity = documentD.Quantity,
            IsFOC = documentD.IsFOC,
            ItemNo = documentD.ItemNo,
            Remark = documentD.Remark,
            PostDate = documentD.PostDate,
            IsMatch = documentD.IsMatch,
            MatchType = documentD.MatchType,
            MatchDocumentNo = documentD.MatchDocumentNo,
            MatchItemNo = documentD.MatchItemNo,
            ConcurrencyStamp = documentD.ConcurrencyStamp
        };
    }
}


#region Query Validator
/// <summary>
/// Checks only ConnectionID on the note query.
/// </summary>
public class GetSupGoodsReceiveNoteQueryValidator : AbstractValidator<GetSupGoodsReceiveNoteQuery>
{
    public GetSupGoodsReceiveNoteQueryValidator()
    {
        // ConnectionID must be non-empty. The message nests two resource strings: it formats the
        // connection ID label with " ID", then places that into the generic required-item text.
        RuleFor(v => v.ConnectionID)
               .NotEmpty()
               .WithMessage(m => string.Format(
                   AppResources.Resource.Item_IsRequired,
                   string.Format(AppResources.Resource.WelroNia_ConnectionID, " ID")
               ));
    }
}
#endregion Query Validator

#region Command
/// <summary>
/// Batch sent by one terminal on one connection; the setup service checks both IDs before any row
/// is written.
/// </summary>
public class CreateSupGoodsReceiveRecordListCommand : IRequest<Envelope<SyncResponseWelroNia>>
{
    public string ConnectionID { get; set; }
    public string TerminalID { get; set; }
    /// <summary>
    /// The handler iterates this list without a null check, so it must be present. An empty list
    /// writes nothing but still runs the sync procedure.
    /// </summary>
    public List<CreateSupGoodsReceiveRecord> SupGoodsReceiveRecordList { get; set; }
}

/// <summary>
/// One incoming master document. DocumentMID serves as both the stored master key and the duplicate
/// check, so resending a document with the same ID skips it rather than updating it.
/// </summary>
public class CreateSupGoodsReceiveRecord
{
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public string VehicleNumber { get; set; }
    public string SupplierID { get; set; }
    public string TermID { get; set; }
    public string CurrencyID { get; set; }
    /// <summary>
    /// The backing fields on this class start at zero, so amounts and rates the caller omits are
    /// stored as 0.
    /// </summary>
    decimal currencyRate = 0;
    public decimal CurrencyRate
    {
        get { return currencyRate; }
        set { currencyRate = value; }
    }
    public string LocationID { get; set; }
    /// <summary>
    /// Defaults to "NA_LEVEL2" when the caller omits it, and that value is written as the master's
    /// stock department.
    /// </summary>
    public string StockDepartmentID { get; set; } = "NA_LEVEL2";
    public int Status { get; set; }
    public string Remark { get; set; }
    decimal documentFinalAmount = 0;
    public decimal DocumentFinalAmount
    {
        get { return documentFinalAmount; }
        set { documentFinalAmount = value; }
    }
    decimal documentLocalFinalAmount = 0;
    public decimal DocumentLocalFinalAmount
    {
        get { return documentLocalFinalAmount; }
        set { documentLocalFinalAmount = value; }
    }
    public int TotalItem { get; set; } = 0;
    public DateTime CreatedOn { get; set; }
    /// <summary>
    /// Starts as an empty list, so a document sent without details still gets its master row, with
    /// no detail rows.
    /// </summary>
    public List<CreateSupGoodsReceiveRecordD> SupGoodsReceiveRecordDList { get; set; } = new List<CreateSupGoodsReceiveRecordD>();
}

/// <summary>
/// One incoming detail line; the handler ties it to its parent through the master's DocumentMID,
/// not through any ID carried here.
/// </summary>
public class CreateSupGoodsReceiveRecordD
{
    public string DocumentDID { get; set; }
    public string PurchaseOrderMID { get; set; }
    public string SupplierDONumber { get; set; }
    /// <summary>
    /// Defaults to an empty string, unlike SupplierInvoiceDate, whose null becomes a database NULL
    /// on insert.
    /// </summary>
    public string SupplierInvoiceNumber { get; set; } = "";
    public DateTime? SupplierInvoiceDate { get; set; }
    decimal itemTotalPriceWithGST = 0;
    public decimal ItemTotalPriceWithGST
    {
        get { return itemTotalPriceWithGST; }
        set { itemTotalPriceWithGST = value; }
    }
    decimal itemCurrencyRate = 0;
    public decimal ItemCurrencyRate
    {
        get { return itemCurrencyRate; }
        set { itemCurrencyRate = value; }
    }
    decimal itemLocalTotalPriceWithGST = 0;
    public decimal ItemLocalTotalPriceWithGST
    {
        get { return itemLocalTotalPriceWithGST; }
        set { itemLocalTotalPriceWithGST = value; }
    }
    public string LocationID { get; set; }
    public int ItemNo { get; set; } = 0;
    public bool IsMatch { get; set; } = false;
    public string MatchDocumentNo { get; set; } = "";
    public string MatchType { get; set; } = "";
    /// <summary>
    /// Named CreateOn here but stored as the detail's CreatedOn; the handler copies it as given.
    /// </summary>
    public DateTime CreateOn { get; set; }
}
#endregion Command

#region Command Handler
/// <summary>
/// Keeps no per-request state in its fields; each call opens its own connection and transaction
/// scope.
/// </summary>
public class CreateSupGoodsReceiveRecordListHandler : IRequestHandler<CreateSupGoodsReceiveRecordListCommand, Envelope<SyncResponseWelroNia>>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IApplicationDbContext _dbContext;
    private readonly IWelroNiaService _welroNiaService;
    private readonly IConfiguration _configuration;
    private readonly ExceptionLogService _exceptionLogService;

    public CreateSupGoodsReceiveRecordListHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService,
    IAuditService auditService, IConfiguration configuration, ExceptionLogService exceptionLogService
    )
    {
        _httpContextAccessor = httpContextAccessor;
        _dbContext = dbContext;
        _welroNiaService = welroNiaService;
        _configuration = configuration;
        _exceptionLogService = exceptionLogService;
    }


/// <summary>
/// Returns the envelope on every path: the setup response's code when setup fails, Ok with the sync
/// results on success, or an exception response after logging when anything throws.
/// </summary>
public async Task<Envelope<SyncResponseWelroNia>> Handle(CreateSupGoodsReceiveRecordListCommand request, CancellationToken cancellationToken)
{
    var response = new Envelope<SyncResponseWelroNia>();
    try
    {
        // Check WelroNia Setup
        var StockSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID, TerminalID = request.TerminalID });
        // Any status other than 200 stops the request before a connection is opened and passes the
        // setup service's own code and message back unchanged.
        if (StockSetupResponse.StatusCode != 200)
        {
            response = response.ApiResponse(StockSetupResponse.StatusCode, StockSetupResponse.Message);
            return response;
        }

        // Set only after the setup check passes, because CurrentConnection and TerminalID come
        // from that response.
        response.ConstructorInfo.Method = "WelroNia_CreateSupGoodsReceiveRecordList";
        response.ConstructorInfo.ConnectionService = StockSetupResponse.CurrentConnection;
        response.ConstructorInfo.TerminalService = StockSetupResponse.TerminalID;

        // Uses ReadCommitted isolation. Async flow is enabled so the ambient transaction follows
        // the awaits below; without it the transaction would not carry across continuations.
        using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }, TransactionScopeAsyncFlowOption.Enabled))
        {
            // Opened inside the scope so that, under SqlClient's default enlistment, every insert
            // and the sync procedure run in the ambient transaction. The insert helpers therefore
            // take a null SqlTransaction and still run inside it.
            using (SqlConnection connectionGalsaRo = new(_configuration.GetConnectionString("MultiTenantSharedDbConnection")))
            {
                await connectionGalsaRo.OpenAsync(cancellationToken);

                // INSERT ONLY NEW DOCUMENTS
                foreach (CreateSupGoodsReceiveRecord currentMItem in request.SupGoodsReceiveRecordList)
                {
                    // Only the exists flag is read. For example, in a batch of two documents where
                    // the first ID is already stored, the first document and all its details are
                    // skipped, then the second master and each of its detail lines are inserted.
                    var existDocumentResult = await CheckExistingDocumentWithTotals(connectionGalsaRo, currentMItem.DocumentMID);

                    if (!existDocumentResult.exists)
                    {
                        // INSERT MASTER
                        AcWelroNiaSupGoodsReceiveRecordM newMItem = new AcWelroNiaSupGoodsReceiveRecordM
                        {
                            AcWelroNiaSupGoodsReceiveRecordMID = currentMItem.DocumentMID,
                            DocumentDate = currentMItem.DocumentDate,
                            Status = currentMItem.Status,
                            VehicleNumber = currentMItem.VehicleNumber,
                            AcDYMCompanyID = StockSetupResponse.CurrentConnection.AcDYMCompanyID,
                            AcWelroNiaConnectionID = request.ConnectionID,
                            AcWelroNiaTerminalID = request.TerminalID,
                            DocumentFinalAmount = currentMItem.DocumentFinalAmount,
                            DocumentLocalFinalAmount = currentMItem.DocumentLocalFinalAmount,
                            AcDYMSupplierID = currentMItem.SupplierID,
                            AcDYMTermID = currentMItem.TermID,
                            AcDYMCurrencyID = currentMItem.CurrencyID,
                            AcDYMCurrencyRate = currentMItem.CurrencyRate,
                            AcDYMLocationID = currentMItem.LocationID,
                            AcDYMStockDepartmentID = currentMItem.StockDepartmentID,
                            Remark = currentMItem.Remark,
                            TotalItem = currentMItem.TotalItem,
                            PostMID = "",
                            CreatedOn = currentMItem.CreatedOn,
                            CreatedBy = _httpContextAccessor.GetUserId()
                        };

                        // The master is inserted before its details, so each detail row's master
                        // ID refers to a row already written in this transaction. PostMID starts
                        // as an empty string, and CreatedBy is the current user from the HTTP
                        // context.
                        await InsertSupGoodsReceiveRecordMaster(connectionGalsaRo, null, newMItem);

                        // INSERT DETAILS
                        foreach (CreateSupGoodsReceiveRecordD currentDItem in currentMItem.SupGoodsReceiveRecordDList)
                        {
                            // The detail key comes from the line itself, while the master key is
                            // copied from the parent document. CreatedBy uses the same current
                            // user as the master.
                            AcWelroNiaSupGoodsReceiveRecordD newDItem = new AcWelroNiaSupGoodsReceiveRecordD
                            {
                                AcWelroNiaSupGoodsReceiveRecordDID = currentDItem.DocumentDID,
                                AcWelroNiaSupGoodsReceiveRecordMID = currentMItem.DocumentMID,
                                AcDYMPurchaseOrderMID = currentDItem.PurchaseOrderMID,
                                SupplierDONumber = currentDItem.SupplierDONumber,
                                SupplierInvoiceNumber = currentDItem.SupplierInvoiceNumber,
                                SupplierInvoiceDate = currentDItem.SupplierInvoiceDate,
                                AcDYMLocationID = currentDItem.LocationID,
                                ItemTotalPriceWithGST = currentDItem.ItemTotalPriceWithGST,
                                ItemCurrencyRate = currentDItem.ItemCurrencyRate,
                                ItemLocalTotalPriceWithGST = currentDItem.ItemLocalTotalPriceWithGST,
                                ItemNo = currentDItem.ItemNo,
                                IsMatch = currentDItem.IsMatch,
                                MatchDocumentNo = currentDItem.MatchDocumentNo,
                                MatchType = currentDItem.MatchType,
                                CreatedOn = currentDItem.CreateOn,
                                CreatedBy = _httpContextAccessor.GetUserId()
                            };
                            // An exception from any insert leaves the scope without Complete, so
                            // every master and detail written so far in this batch is rolled back
                            // and the catch below returns an exception response.
                            await InsertSupGoodsReceiveRecordDetail(connectionGalsaRo, null, newDItem);
                        }
                    }
                }

                // Runs once, after all documents, on the same enlisted connection, so the
                // procedure can see the rows just inserted. Its failures come back as entries in
                // the list rather than as exceptions.
                var syncResponseList = await SyncSupGoodsReceiveRecordToGalsaRo(connectionGalsaRo, request.ConnectionID);

                response.Payload = new SyncResponseWelroNia()
                {
                    Method = "WelroNia_CreateSupGoodsReceiveRecordList",
                    SyncDateTime = DateTime.Now,
                    SyncGalsaRoResponseList = syncResponseList,
                };

                // Reported as success even when entries in SyncGalsaRoResponseList carry IsSuccess false.
                response = response.ApiResponse((int)ResponseStatusCode.Ok, Resource.CreateSuccess);
                // Reached only after every insert and the sync call; disposing the scope without
                // this call rolls everything back.
                transactionScope.Complete();
            }
        }
    }
    catch (System.Exception ex)
    {
        // The exception is turned into the envelope and logged, not rethrown, so the caller always
        // receives a response object.
        response = response.ExceptionResponse(ex);
        _exceptionLogService.Log(ex, _httpContextAccessor);
    }
    return response;
}



    /// <summary>
    /// The lookup goes through the EF context rather than the passed connection. Any error while
    /// querying is passed on, so it is not reported as "not found" and no insert is attempted.
    /// A found row returns its PostMID; a missing one returns an empty string.
    /// </summary>
    private async Task<(bool exists, string postMID)> CheckExistingDocumentWithTotals(SqlConnection connection, string documentMID)
    {
        try
        {
            var existGRR = await _dbContext.AcWelroNiaSupGoodsReceiveRecordM
                .Where(x => x.AcWelroNiaSupGoodsReceiveRecordMID == documentMID)
                .FirstOrDefaultAsync();

            // A row found by master ID counts as existing, whatever its status or PostMID.
            if (existGRR != null)
            {
                return (true, existGRR.PostMID);
            }

            // Returns an empty string rather than null for a missing document, so callers can read
            // postMID without a null check.
            return (false, "");
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Runs the sync procedure for the connection and turns every outcome into a list of results.
    /// On success it returns the procedure's rows; when the result is null or the call throws, it
    /// returns a single failed entry keyed "Connection ID : " plus the ID.
    /// </summary>
    private async Task<List<ExecResponseWelroNia>> SyncSupGoodsReceiveRecordToGalsaRo(SqlConnection connection, string connectionID)
    {
        DynamicParameters parameters = new DynamicParameters();

        parameters.Add("@ConnectionID", connectionID, DbType.String, ParameterDirection.Input);
        // Passes an empty string here rather than any document ID from the request.
        parameters.Add("@SelectedDocumentMID", "", DbType.String, ParameterDirection.Input);

        var spResponse = new List<ExecResponseWelroNia>();
        try
        {
            // The timeout is 500 seconds, and the cast expects Dapper's buffered result, which is
            // a list.
            spResponse = (List<ExecResponseWelroNia>)await connection.QueryAsync<ExecResponseWelroNia>(
            "WelroNia_SyncSupGoodsReceiveRecordList",
            parameters,
            commandTimeout: 500,
            commandType: CommandType.StoredProcedure
            );

            // Only null is replaced. An empty result set passes through as an empty list, so the
            // payload then carries no entries at all.
            if (spResponse == null)
                spResponse = new List<ExecResponseWelroNia> {
                    new ExecResponseWelroNia {
                        DocumentMID = "Connection ID : " + connectionID,
                        IsSuccess = false,
                        Message = "No any Goods Receive Record synced to GalsaRo"
                    }
                };

            return spResponse;
        }
        catch (SqlException sqlEx)
        {
            // SQL errors keep the server message in the entry. Because nothing is rethrown, the
            // handler still completes the scope and commits the inserts.
            return new List<ExecResponseWelroNia> {
                    new ExecResponseWelroNia {
                        DocumentMID = "Connection ID : " + connectionID,
                        IsSuccess = false,
                        Message = "Database operation failed: " + sqlEx.Message
                    }
                };
        }
        catch (System.Exception ex)
        {
            // Any other error is reported the same way, with the same message prefix, so the two
            // cases differ only in which exception supplied the text.
            return new List<ExecResponseWelroNia> {
                    new ExecResponseWelroNia {
                        DocumentMID = "Connection ID : " + connectionID,
                        IsSuccess = false,
                        Message = "Database operation failed: " + ex.Message
                    }
                };
        }
    }

    /// <summary>
    /// Writes one master row with plain ADO.NET. The transaction argument is attached to the
    /// command; when it is null, the command relies on the connection's enlistment in the ambient
    /// scope.
    /// </summary>
    private async Task InsertSupGoodsReceiveRecordMaster(SqlConnection connection, SqlTransaction transaction, AcWelroNiaSupGoodsReceiveRecordM newMItem)
    {
        using (var command = new SqlCommand(
                @"INSERT INTO AcWelroNiaSupGoodsReceiveRecordM (
                        AcWelroNiaSupGoodsReceiveRecordMID, DocumentDate, Status, VehicleNumber, 
                        AcDYMCompanyID, AcWelroNiaConnectionID, AcWelroNiaTerminalID, 
                        DocumentFinalAmount, DocumentLocalFinalAmount, AcDYMSupplierID, 
                        AcDYMTermID, AcDYMCurrencyID, AcDYMCurrencyRate, AcDYMLocationID, 
                        AcDYMStockDepartmentID, Remark, TotalItem, PostMID, 
                        CreatedOn, CreatedBy 
                       ) 
                        VALUES (
                            @DocumentMID, @DocumentDate, @Status, @VehicleNumber, @CompanyID, 
                            @ConnectionID, @TerminalID, @DocumentFinalAmount, @DocumentLocalFinalAmount, 
                            @SupplierID, @TermID, @CurrencyID, @CurrencyRate, @LocationID, 
                            @StockDepartmentID, @Remark, @TotalItem, @PostDocumentNo, 
                            @CreatedOn, @CreatedBy 
                        )",
                connection, transaction))
        {
            command.Parameters.AddWithValue("@DocumentMID", newMItem.AcWelroNiaSupGoodsReceiveRecordMID);
            command.Parameters.AddWithValue("@DocumentDate", newMItem.DocumentDate);
            command.Parameters.AddWithValue("@Status", newMItem.Status);
            command.Parameters.AddWithValue("@VehicleNumber", newMItem.VehicleNumber);
            command.Parameters.AddWithValue("@CompanyID", newMItem.AcDYMCompanyID);
            command.Parameters.AddWithValue("@ConnectionID", newMItem.AcWelroNiaConnectionID);
            command.Parameters.AddWithValue("@TerminalID", newMItem.AcWelroNiaTerminalID);
            command.Parameters.AddWithValue("@DocumentFinalAmount", newMItem.DocumentFinalAmount);
            command.Parameters.AddWithValue("@DocumentLocalFinalAmount", newMItem.DocumentLocalFinalAmount);
            command.Parameters.AddWithValue("@SupplierID", newMItem.AcDYMSupplierID);
            command.Parameters.AddWithValue("@TermID", newMItem.AcDYMTermID);
            command.Parameters.AddWithValue("@CurrencyID", newMItem.AcDYMCurrencyID);
            command.Parameters.AddWithValue("@CurrencyRate", newMItem.AcDYMCurrencyRate);
            command.Parameters.AddWithValue("@LocationID", newMItem.AcDYMLocationID);
            command.Parameters.AddWithValue("@StockDepartmentID", newMItem.AcDYMStockDepartmentID);
            // Remark is the only master value mapped from null to DBNull; the others are passed as
            // they are.
            command.Parameters.AddWithValue("@Remark", (object)newMItem.Remark ?? DBNull.Value);
            command.Parameters.AddWithValue("@TotalItem", newMItem.TotalItem);
            // The @PostDocumentNo parameter fills the PostMID column.
            command.Parameters.AddWithValue("@PostDocumentNo", newMItem.PostMID);
            command.Parameters.AddWithValue("@CreatedOn", newMItem.CreatedOn);
            command.Parameters.AddWithValue("@CreatedBy", newMItem.CreatedBy);

            // 500 seconds, matching the sync call.
            command.CommandTimeout = 500;
            await command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Writes one detail row the same way as the master insert, using the master ID already written
    /// in this transaction as its parent key.
    /// </summary>
    private async Task InsertSupGoodsReceiveRecordDetail(SqlConnection connection, SqlTransaction transaction, AcWelroNiaSupGoodsReceiveRecordD newDItem)
    {
        using (var command = new SqlCommand(
         @"INSERT INTO AcWelroNiaSupGoodsReceiveRecordD (
                    AcWelroNiaSupGoodsReceiveRecordDID, AcWelroNiaSupGoodsReceiveRecordMID, 
                    AcDYMPurchaseOrderMID, SupplierDONumber, ItemTotalPriceWithGST, 
                    ItemCurrencyRate, ItemLocalTotalPriceWithGST, AcDYMLocationID,
                    ItemNo, IsMatch, MatchDocumentNo, MatchType, CreatedOn, CreatedBy, 
                    SupplierInvoiceNumber, SupplierInvoiceDate
                   ) 
                    VALUES (
                        @DocumentDID, @DocumentMID, 
                        @AcDYMPurchaseOrderMID, @SupplierDONumber, @ItemTotalPriceWithGST, 
                        @ItemCurrencyRate, @ItemLocalTotalPriceWithGST, @AcDYMLocationID,
                        @ItemNo, @IsMatch, @MatchDocumentNo, @MatchType, @CreatedOn, @CreatedBy, 
                        @SupplierInvoiceNumber,
                        @SupplierInvoiceDate)",
         connection, transaction))
        {
            command.Parameters.AddWithValue("@DocumentDID", newDItem.AcWelroNiaSupGoodsReceiveRecordDID);
            command.Parameters.AddWithValue("@DocumentMID", newDItem.AcWelroNiaSupGoodsReceiveRecordMID);
            command.Parameters.AddWithValue("@AcDYMPurchaseOrderMID", newDItem.AcDYMPurchaseOrderMID);
            command.Parameters.AddWithValue("@SupplierDONumber", newDItem.SupplierDONumber);
            command.Parameters.AddWithValue("@ItemTotalPriceWithGST", newDItem.ItemTotalPriceWithGST);
            command.Parameters.AddWithValue("@ItemCurrencyRate", newDItem.ItemCurrencyRate);
            command.Parameters.AddWithValue("@ItemLocalTotalPriceWithGST", newDItem.ItemLocalTotalPriceWithGST);
            command.Parameters.AddWithValue("@ItemNo", newDItem.ItemNo);
            command.Parameters.AddWithValue("@AcDYMLocationID", newDItem.AcDYMLocationID);
            command.Parameters.AddWithValue("@IsMatch", newDItem.IsMatch);
            command.Parameters.AddWithValue("@MatchDocumentNo", newDItem.MatchDocumentNo);
            command.Parameters.AddWithValue("@MatchType", newDItem.MatchType);
            command.Parameters.AddWithValue("@CreatedOn", newDItem.CreatedOn);
            command.Parameters.AddWithValue("@CreatedBy", newDItem.CreatedBy);
            command.Parameters.AddWithValue("@SupplierInvoiceNumber", newDItem.SupplierInvoiceNumber);
            // A missing invoice date is sent as DBNull, so the column stores NULL.
            command.Parameters.AddWithValue("@SupplierInvoiceDate",
            newDItem.SupplierInvoiceDate.HasValue ? (object)newDItem.SupplierInvoiceDate.Value : DBNull.Value);
            command.CommandTimeout = 500;
            await command.ExecuteNonQueryAsync();
        }
    }
}
#endregion Command Handler
