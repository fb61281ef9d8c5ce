/*
 * Takes a batch of supplier purchase requisitions, each a master with its lines, checks them
 * against reference tables, and writes each one into the AcWelroNiaSupPurchaseReqM and
 * AcWelroNiaSupPurchaseReqD tables before calling the WelroNia_SyncSupPurchaseReqList stored
 * procedure. Handle runs in two passes. The first is a validation pass that rejects the whole
 * batch at the first unknown ID or zero-quantity document. The second handles each document in its
 * own TransactionScope, inserting, replacing, skipping or rejecting it according to what
 * CheckExistingDocumentWithTotals finds. Writes are kept only when the procedure's first returned
 * row reports success. Per-document outcomes are gathered in a list and tallied into new, update
 * and error counts for the reply.
 */
using System.Data;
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

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
  

    /// <summary>
    /// MediatR request for one batch; ConnectionID and TerminalID go to CheckWelroNiaSetup and are
    /// also stored on every master row this handler inserts.
    /// </summary>
    public class CreateSupPurchaseReqListCommand : IRequest<Envelope<SyncResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string TerminalID { get; set; }
        /// <summary>
        /// Processed in list order; a document's index in this list is what CurrentItem records for
        /// its outcome.
        /// </summary>
        public List<CreateSupPurchaseReq> SupPurchaseReqList { get; set; }
    }

    /// <summary>
    /// One requisition document. DocumentMID becomes the master row's key and the prefix of each
    /// line's ID, and DocumentDate may not fall on a later day than DeliveryDate.
    /// </summary>
    public class CreateSupPurchaseReq
    {
        public string DocumentMID { get; set; }
        public DateTime DocumentDate { get; set; }
        public DateTime DeliveryDate { get; set; }
        public string SupPORequestorID { get; set; }
        /// <summary>
        /// Used when the caller sends no value; it is still looked up in AcDYMStockDepartment like
        /// the other IDs.
        /// </summary>
        public string StockDepartmentID { get; set; } = "NA_LEVEL2";
        public string LocationID { get; set; }
        public int Status { get; set; }
        public string Remark { get; set; }
        public DateTime CreatedOn { get; set; }
        public int TotalItem { get; set; } = 0;
        /// <summary>
        /// An empty list sums to zero quantity, so the validation pass rejects a document that has
        /// no lines.
        /// </summary>
        public List<CreateSupPurchaseReqD> SupPurchaseReqDList { get; set; } = new List<CreateSupPurchaseReqD>();

    }

    /// <summary>
    /// One line of a document; StockID and UnitID must be found in AcDYMStock and AcDYMUOM before
    /// anything is written.
    /// </summary>
    public class CreateSupPurchaseReqD
    {
        public string DocumentDID { get; set; }
        public string StockID { get; set; }
        public string UnitID { get; set; }
        public string StockBarcode { get; set; }
        public decimal Quantity { get; set; } = 0;
        /// <summary>
        /// Taken as sent, stored on the line row and quoted in validation messages; nothing here
        /// checks it for order or uniqueness.
        /// </summary>
        public int ItemNo { get; set; } = 0;
        public string Remark { get; set; }
        public DateTime CreateOn { get; set; }
    }

    
    /// <summary>
    /// Holds no per-request state, so all counters and results live in locals of Handle.
    /// </summary>
    public class CreateSupPurchaseReqListHandler : IRequestHandler<CreateSupPurchaseReqListCommand, Envelope<SyncResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IConfiguration _configuration;
        private readonly ExceptionLogService _exceptionLogService;
        public CreateSupPurchaseReqListHandler(IHttpContextAccessor httpContextAccessor,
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
        /// Setup and reference failures return an error envelope before anything is written. After
        /// that, a failed document does not stop the batch: its outcome is recorded and the loop
        /// moves on, and the reply is an error only when no document was added or updated. An
        /// exception outside the per-document try, for example from opening a connection or from
        /// CheckExistingDocumentWithTotals, ends the whole call in the outer catch, and documents
        /// committed before it stay committed.
        /// </summary>
        public async Task<Envelope<SyncResponseWelroNia>> Handle(CreateSupPurchaseReqListCommand request, CancellationToken cancellationToken)
        {
            // Variable Declaration
            string functionAction = "SENDING PURCHASE REQ TO GALSARO";
            // These two strings serve only as labels on the exception log entry written in the
            // outer catch.
            string deviceName = "CREATE SUP PURCHASE REQ LIST HANDLER";
            CheckWelroNiaSetupResponse welroNiaSetting;

            try
            {
                ///Get WelroNia Config Setting
                welroNiaSetting = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID, TerminalID = request.TerminalID });

                ///The Connection ID Not Exists in GalsaRo
                if (welroNiaSetting == null || welroNiaSetting.CurrentConnection == null)
                {
                    // A null setting or a null CurrentConnection means the ConnectionID is
                    // unknown. The three setup checks run in order, so the first missing piece
                    // decides the message.
                    return Envelope<SyncResponseWelroNia>.Error("Connection not exists.");
                }

                ///The Connection ID Exists in GalsaRo, but Terminal ID Not Exists in GalsaRo
                if (string.IsNullOrEmpty(welroNiaSetting.TerminalID))
                {
                    return Envelope<SyncResponseWelroNia>.Error("Terminal not exists.");
                }

                ///The Connection ID Exists in GalsaRo, but ERP-IT Config Not Set Up Yet
                if (string.IsNullOrEmpty(welroNiaSetting.GalsaRoConnectionString))
                {
                    // Only the presence of GalsaRoConnectionString is checked; every connection
                    // opened below uses ConnectionString.
                    return Envelope<SyncResponseWelroNia>.Error("ERP-IT Config not set up. Please contact the administrator.");
                }

                // Response initialization
                var syncResult = new SyncResponseWelroNia('S');

                // Counted before processing, so the summary's Total includes documents that are
                // later skipped or fail.
                var totalDocuments = request.SupPurchaseReqList.Count;


                // Validation Items 
                using (var validateConnection = new SqlConnection(welroNiaSetting.ConnectionString))
                {
                    // A single connection serves every existence check in the validation pass and
                    // is closed before the write pass opens its own per-document connections.
                    await validateConnection.OpenAsync(cancellationToken);
                    
                    // Per document, the checks run in this order: each line's UOM, each line's
                    // stock, then location, stock department, requestor and total quantity. The
                    // first failure returns at once, so later documents go unchecked and nothing
                    // in the batch is written.
                    foreach (var purchase in request.SupPurchaseReqList)
                    {
                        ///Validate Unit Id
                        foreach (var pDetail in purchase.SupPurchaseReqDList)
                        {

                            // An empty UnitID fails without a lookup. The message gives the line's
                            // ItemNo and the document's DocumentMID so the caller can find the
                            // row.
                            if (pDetail.UnitID == "")
                            {
                                return Envelope<SyncResponseWelroNia>.Error($"UnitID(UOM) cannot be empty. Current Document Line No is {pDetail.ItemNo} from doc no {purchase.DocumentMID}" );
                            }

                            // A false result from CheckIDExistsAsync for the AcDYMUOM table
                            // rejects the whole batch.
                            bool unitExists = await _welroNiaService.CheckIDExistsAsync(validateConnection, "AcDYMUOM", pDetail.UnitID);
                            if (!unitExists)
                            {
                                return Envelope<SyncResponseWelroNia>.Error($"The UOM {pDetail.UnitID} does not exist in the GalsaRo. Current Document Line No is {pDetail.ItemNo} from doc no {purchase.DocumentMID}");
                            }
                        }

                        ///Validate Stock Id
                        foreach (var pDetail in purchase.SupPurchaseReqDList)
                        {

                            if (pDetail.StockID == "")
                            {
                                return Envelope<SyncResponseWelroNia>.Error($"StockID cannot be empty. Current Document Line No is {pDetail.ItemNo} from doc no {purchase.DocumentMID}");
                            }

                            bool stockCodeExists = await _welroNiaService.CheckIDExistsAsync(validateConnection, "AcDYMStock", pDetail.StockID);
                            if (!stockCodeExists)
                            {
                                return Envelope<SyncResponseWelroNia>.Error($"The Stock Code {pDetail.StockID} does not exist in the Appication. Current Document Line No is {pDetail.ItemNo} from doc no {purchase.DocumentMID}");
                            }
                        }

                        ///Validate Location Id
                        if (purchase.LocationID == "")
                        {
                            return Envelope<SyncResponseWelroNia>.Error($"LocationID cannot be empty from doc no {purchase.DocumentMID}");
                        }

                        // LocationID is checked once per document, only after all of its lines
                        // have passed.
                        bool locationExists = await _welroNiaService.CheckIDExistsAsync(validateConnection, "AcDYMLocation", purchase.LocationID);
                        if (!locationExists)
                        {
                            return Envelope<SyncResponseWelroNia>.Error($"The Location {purchase.LocationID} from doc no {purchase.DocumentMID} does not exist in the Application");
                        }

           
                        ///Validate Stock Department Id
                        bool stockDepartmentIDExists = await _welroNiaService.CheckIDExistsAsync(validateConnection, "AcDYMStockDepartment", purchase.StockDepartmentID); 
                        // The department, which is NA_LEVEL2 when the caller sent none, must be
                        // found in AcDYMStockDepartment.
                        if (!stockDepartmentIDExists)
                        {
                            return Envelope<SyncResponseWelroNia>.Error($"The Stock Department ID {purchase.StockDepartmentID} from doc no{purchase.DocumentMID} does not exist in the Appication");
                        }

                        ///Validate SupPOR ID
                        if (purchase.SupPORequestorID == "")
                        {
                            return Envelope<SyncResponseWelroNia>.Error($"SupPO Requestor ID cannot be empty from doc no {purchase.DocumentMID}");
                        }

                        // The requestor must be non-empty and found in AcDYMSupPORequestor.
                        bool supPORIDExists = await _welroNiaService.CheckIDExistsAsync(validateConnection, "AcDYMSupPORequestor", purchase.SupPORequestorID);
                        if (!supPORIDExists)
                        {
                            return Envelope<SyncResponseWelroNia>.Error($"The SupPO Requestor ID {purchase.SupPORequestorID} from doc no {purchase.DocumentMID} does not exist in the Application");
                        }

                        /// Check for zero amount in SupPurchaseReqDList                        
                        decimal totalQuantity = purchase.SupPurchaseReqDList.Sum(d => d.Quantity);
                        // The sum over all lines must be positive, not each line. Quantities 5 and
                        // -1 sum to 4 and pass, 3 and -3 sum to 0 and fail, and a document with no
                        // lines sums to 0 and fails.
                        if (totalQuantity <= 0)
                        {
                            return Envelope<SyncResponseWelroNia>.Error($"The quantity of items cannot be 0 from doc no {purchase.DocumentMID}");
                        }
     
                    }
                }
                //End loop list 
                

                //Transaction

                var transactionResults = new List<(
                        bool IsNew, 
                        bool IsUpdate, 
                        int CurrentItem, 
                        bool ValidationFailed, 
                        ExecResponseWelroNia ValidationError
                        )>();
  
                // Second pass. Each outcome is added to transactionResults instead of ending the
                // call. In each tuple, IsNew and IsUpdate mark the two kinds of success and
                // ValidationFailed marks failures. A row with all three false is a skip or
                // rejection, and the tally below counts every non-success row as an error.
                for (int currentItem = 0; currentItem < request.SupPurchaseReqList.Count; currentItem++)
                {
                    // The scope opened next uses Required, ReadCommitted and
                    // TransactionScopeAsyncFlowOption.Enabled. The async flow option lets the
                    // ambient transaction follow the awaits below, so the connection opened inside
                    // it can enlist. Leaving the block without Complete, by any continue or
                    // exception, rolls back this document's deletes and inserts.
                    var purchase = request.SupPurchaseReqList[currentItem];

                    // *** START NEW TRANSACTION SCOPE FOR EACH DOCUMENT ***
                    using (var transactionScope = new System.Transactions.TransactionScope(
                        System.Transactions.TransactionScopeOption.Required,
                        new System.Transactions.TransactionOptions
                        {
                            IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                            Timeout = System.TimeSpan.FromMinutes(10) // Per document timeout
                        },
                        System.Transactions.TransactionScopeAsyncFlowOption.Enabled))
                    {
                        var documentResponses = new List<ExecResponseWelroNia>();
                        
                        // A fresh connection per document, opened inside the scope. It is disposed
                        // with the scope at the end of each iteration, including on continue.
                        using (var connection = new SqlConnection(welroNiaSetting.ConnectionString))
                        {
                            await connection.OpenAsync(cancellationToken);

                            // *** CALCULATIONS FOR THIS DOCUMENT ***
                            decimal mTotalItems = 0;
                            decimal dTotalQuantity = 0;

                            // Leaves mTotalItems as the line count and dTotalQuantity as the
                            // quantity sum. For example, lines with quantities 2 and 3.5 give 2
                            // and 5.5. These derived totals, not the request's own TotalItem, are
                            // what the existence check compares and what the master row stores.
                            foreach (var item in purchase.SupPurchaseReqDList)
                            {
                                mTotalItems = purchase.SupPurchaseReqDList.Count();
                                dTotalQuantity = purchase.SupPurchaseReqDList.Sum(d => d.Quantity);
                            }

                            // CHECK EXISTING WITH ACTUAL TOTALS
                            var checkResult = await CheckExistingDocumentWithTotals(
                                connection,
                                purchase.DocumentMID,
                                mTotalItems,
                                dTotalQuantity);

                            // VALIDATION: Empty DocumentMID closes immediately (no response)
                            if (string.IsNullOrWhiteSpace(purchase.DocumentMID))
                            {
                                // A blank or whitespace DocumentMID is recorded as a failure
                                // carrying an empty DocumentMID, and nothing is written.
                                transactionResults.Add((false, false, currentItem, true, new ExecResponseWelroNia 
                                { 
                                    DocumentMID = "", // EMPTY - no response will be sent
                                    IsSuccess = false,
                                    Message = "Validation failed: Document ID (DocumentMID) cannot be empty."
                                }));
                                // transactionScope will dispose automatically (closes without responding)
                                continue;
                            }

                            // DELIVERY DATE VALIDATION
                            var documentDate = purchase.DocumentDate.Date;
                            // Only calendar days are compared. A delivery earlier on the same day
                            // as the document passes, while a delivery dated one day before the
                            // document fails.
                            var deliveryDate = purchase.DeliveryDate.Date;
                            if (documentDate > deliveryDate)
                            {
                                transactionResults.Add((false, false, currentItem, true, new ExecResponseWelroNia 
                                { 
                                    DocumentMID = purchase.DocumentMID,
                                    IsSuccess = false,
                                    Message = $"Validation failed: Delivery Date ({deliveryDate:yyyy-MM-dd}) cannot be earlier than Document Date ({documentDate:yyyy-MM-dd})."
                                }));
                                // transactionScope will dispose automatically (closes without responding)
                                continue;
                            }

                            // action stays NEW when no stored master has this DocumentMID. reason
                            // becomes the prefix of the success message.
                            string action = "NEW";
                            string reason = "New Sup Purchase Requisition";

                            // *** WHEN SAME DOCUMENT ID ***
                            if (checkResult.DocumentExists)
                            {
                                // Outcomes by stored state: same totals and an empty PostMID is
                                // skipped; same totals and a PostMID is skipped; different totals
                                // and an empty PostMID becomes UPDATE_UNPOSTED; different totals
                                // and a PostMID is rejected. Matching compares only line count and
                                // quantity sum, so a resent document with changed stock IDs but
                                // equal totals counts as the same data.
                                if (checkResult.IsMatching)
                                {
                                    // An empty PostMID, which is also what a NULL column reads as,
                                    // marks the stored copy as not yet posted. Skips are recorded
                                    // with ValidationFailed false, so they land in the tally's
                                    // else branch and count as errors.
                                    if (checkResult.PostMID == "")
                                    {
                                        action = "SKIP_UNPOSTED";
                                        reason = $"Sup Purchase Requisition {purchase.DocumentMID} already exists with SAME data and not yet post to GalsaRo";
                                        
                                        transactionResults.Add((false, false, currentItem, false, new ExecResponseWelroNia 
                                        { 
                                            DocumentMID = purchase.DocumentMID,
                                            IsSuccess = false,
                                            Message = $"Sup Purchase Requisition with ID {purchase.DocumentMID} already exists with same data, and not yet post to GalsaRo. Please use the Compare function to perform data comparison."
                                        }));
                                        // transactionScope will dispose automatically (closes without responding)
                                        continue;
                                    }
                                    else
                                    {
                                        action = "SKIP_POSTED";
                                        reason = $"Sup Purchase Requisition {purchase.DocumentMID} already exists with SAME data and already posted to GalsaRo";
                                        
                                        transactionResults.Add((false, false, currentItem, false, new ExecResponseWelroNia 
                                        { 
                                            DocumentMID = purchase.DocumentMID,
                                            IsSuccess = false,
                                            Message = $"Sup Purchase Requisition with ID {purchase.DocumentMID} already exists with same data, and already posted to GalsaRo. Please contact administrator for assistance."
                                        }));
                                        // transactionScope will dispose automatically (closes without responding)
                                        continue;
                                    }
                                }
                                else
                                {
                                    // When totals differ, an unposted copy is replaced below. A
                                    // posted one is left untouched, and the message shows both the
                                    // stored and the incoming totals.
                                    if (checkResult.PostMID == "")
                                    {
                                        action = "UPDATE_UNPOSTED";
                                        reason = $"Sup Purchase Requisition {purchase.DocumentMID} exists but data doesn't match";
                                    }
                                    else
                                    {
                                        action = "REJECT_POSTED";
                                        reason = $"Sup Purchase Requisition {purchase.DocumentMID} already exists with DIFFERENT data and already posted to GalsaRo";
                                        
                                        transactionResults.Add((false, false, currentItem, false, new ExecResponseWelroNia 
                                        { 
                                            DocumentMID = purchase.DocumentMID,
                                            IsSuccess = false,
                                            Message = $"Sup Purchase Requisition {purchase.DocumentMID} already exists. Existing: TotalItems: {checkResult.ExistingTotalItems}, TotalQuantity: {checkResult.ExistingTotalQuantity}. Expected: TotalItems: {mTotalItems}, TotalQuantity: {dTotalQuantity}. Please use different Document ID or update the existing document manually in GalsaRo."
                                        }));
                                        // transactionScope will dispose automatically (closes without responding)
                                        continue;
                                    }
                                }
                            }

                            // EXECUTE BUSINESS LOGIC (within transaction scope)
                            try
                            {
                                // DATABASE OPERATIONS
                                if (action == "NEW" || action == "UPDATE_UNPOSTED")
                                {
                                    // A replacement deletes the master row and then every line row
                                    // keyed by the same DocumentMID. It then falls through to the
                                    // same insert path as a new document, and both deletes roll
                                    // back with the scope if anything later fails.
                                    if (action == "UPDATE_UNPOSTED")
                                    {
                                        // Delete existing records for update
                                        string deleteMasterTable = "DELETE FROM AcWelroNiaSupPurchaseReqM ";
                                        deleteMasterTable += "WHERE AcWelroNiaSupPurchaseReqMID = @DocumentMID";
                                        
                                        using (var deleteCmd = new SqlCommand(deleteMasterTable, connection))
                                        {
                                            deleteCmd.Parameters.AddWithValue("@DocumentMID", purchase.DocumentMID);
                                            await deleteCmd.ExecuteNonQueryAsync(cancellationToken);
                                        }

                                        string deleteDetailTable = "DELETE FROM AcWelroNiaSupPurchaseReqD ";
                                        deleteDetailTable += "WHERE AcWelroNiaSupPurchaseReqMID = @DocumentMID";
                                        
                                        using (var deleteCmd = new SqlCommand(deleteDetailTable, connection))
                                        {
                                            deleteCmd.Parameters.AddWithValue("@DocumentMID", purchase.DocumentMID);
                                            await deleteCmd.ExecuteNonQueryAsync(cancellationToken);
                                        }
                                    }

                                    // Insert Sup Purchase Req Master
                                    DateTime currentTime = DateTime.Now;
                                    // The master keeps the request's Status, Remark and IDs, takes
                                    // AcDYMCompanyID from the setup's GalsaroConfigurationID, and
                                    // starts with an empty PostMID. The same currentTime is
                                    // stamped on the master and on every line.
                                    var newMItem = new AcWelroNiaSupPurchaseReqM
                                    {
                                        AcWelroNiaSupPurchaseReqMID = purchase.DocumentMID,
                                        DocumentDate = purchase.DocumentDate,
                                        DeliveryDate = purchase.DeliveryDate,
                                        Status = purchase.Status,
                                        AcDYMCompanyID = welroNiaSetting.GalsaroConfigurationID,
                                        AcWelroNiaConnectionID = request.ConnectionID,
                                        AcWelroNiaTerminalID = request.TerminalID,
                                        AcDYMLocationID = purchase.LocationID,
                                        AcDYMSupPORequestorID = purchase.SupPORequestorID,
                                        AcDYMStockDepartmentID = purchase.StockDepartmentID,
                                        Remark = purchase.Remark,
                                        TotalItem = Convert.ToInt32(mTotalItems),
                                        PostMID = "", // Reset for re-posting
                                        CreatedOn = currentTime,
                                        ModifiedOn = null,
                                        CreatedBy = "SYNC_SERVICE",
                                        ModifiedBy = null
                                    };

                                    // The transaction argument is null; any transaction here comes
                                    // from the ambient scope in which the connection was opened.
                                    await InsertSupPurchaseReqMaster(connection, null, newMItem);

                                    // Insert Sup Purchase Req Detail Items
                                    foreach (var pDetail in purchase.SupPurchaseReqDList)
                                    {
                                        // Each line ID is the DocumentMID, a hyphen and a new
                                        // GUID, so the lines of a replaced document get new IDs
                                        // rather than reusing the old ones.
                                        var newDItem = new AcWelroNiaSupPurchaseReqD
                                        {
                                            AcWelroNiaSupPurchaseReqDID = purchase.DocumentMID + "-" + Guid.NewGuid().ToString(),
                                            AcWelroNiaSupPurchaseReqMID = purchase.DocumentMID,
                                            AcDYMStockID = pDetail.StockID,
                                            AcDYMUOMID = pDetail.UnitID,
                                            StockBarcode = pDetail.StockBarcode,
                                            Quantity = pDetail.Quantity,
                                            ItemNo = pDetail.ItemNo,
                                            Remark = pDetail.Remark,
                                            CreatedOn = currentTime,
                                            ModifiedOn = null,
                                            CreatedBy = "SYNC_SERVICE",
                                            ModifiedBy = null
                                        };

                                        await InsertSupPurchaseReqDetail(connection, null, newDItem);
                                    }
                                }

                                // SP SYNC (Within Transaction Scope)
                                var spResponse = await SyncSupPurchaseReqToGalsaRo(connection, welroNiaSetting.GalsaroConfigurationID);

                                // The procedure's reply is judged by its first row only. On
                                // failure the loop continues without Complete, so this document's
                                // deletes and inserts roll back. On success the scope is
                                // completed, and the commit happens when the scope is disposed at
                                // the end of the iteration.
                                if (spResponse == null || spResponse[0].IsSuccess == false)
                                {
                                    transactionResults.Add((false, false, currentItem, true, new ExecResponseWelroNia 
                                    { 
                                        DocumentMID = purchase.DocumentMID,
                                        IsSuccess = false,
                                        Message = $"Error sending purchase request {purchase.DocumentMID} to GalsaRo - {spResponse?[0].Message ?? "Unknown error"}"
                                    }));
                                    // transactionScope will dispose automatically (closes without responding)
                                    continue;
                                }

                                // SP SUCCESS - Commit transaction
                                transactionScope.Complete();

                                // SUCCESS RESULT (Transaction committed)
                                transactionResults.Add((
                                    action == "NEW",
                                    action == "UPDATE_UNPOSTED",
                                    currentItem,
                                    false,
                                    new ExecResponseWelroNia 
                                    { 
                                        DocumentMID = purchase.DocumentMID,
                                        IsSuccess = true,
                                        Message = $"{reason} - Document ID {purchase.DocumentMID} sent to GalsaRo successfully"
                                    }));
                            }
                            catch (Exception procEx)
                            {
                                // An exception from the deletes, inserts or procedure call is
                                // recorded with its message. The scope then rolls back on
                                // disposal, and the batch goes on with the next document.
                                transactionResults.Add((
                                    false,
                                    false,
                                    currentItem,
                                    true,
                                    new ExecResponseWelroNia { 
                                        DocumentMID = purchase.DocumentMID,
                                        IsSuccess = false,
                                        Message = $"Business operation failed for document ID {purchase.DocumentMID}: {procEx.Message}"
                                    }));
                                // transactionScope will dispose automatically (closes without responding)
                                continue;
                            }
                        }
                    }
                }

                // PROCESS RESULTS
                foreach (var result in transactionResults)
                {
                    // Tally example: with one new, one updated, one skipped and one whose
                    // procedure call failed, the counts come to New 1, Update 1 and Error 2.
                    if (result.ValidationFailed)
                    {
                        syncResult.TotalError++;
                        continue;
                    }

                    if (result.IsNew)
                    {
                        syncResult.TotalNew++;
                    }
                    else if (result.IsUpdate)
                    {
                        syncResult.TotalUpdate++;
                    }
                    else
                    {
                        // Errors and Skips count as errors but don't stop processing
                        syncResult.TotalError++;
                    }
                }

                int totalSync = syncResult.TotalNew + syncResult.TotalUpdate;

                // TotalPending is not changed in this method, so it shows whatever value
                // SyncResponseWelroNia was constructed with.
                string totalResponse = $" (Total: {totalDocuments}, " +
                        $"New: {syncResult.TotalNew}, " +
                        $"Update: {syncResult.TotalUpdate}, " +
                        $"Pending: {syncResult.TotalPending}, " +
                        $"Error: {syncResult.TotalError})";
                                          
                // Final response
                if (syncResult.TotalNew == 0 && syncResult.TotalUpdate == 0)
                {
                    // The reply is an error only when nothing was added or updated, so a single
                    // success among many failures still gives Ok. The per-document messages
                    // gathered in transactionResults are not copied into the reply.
                    return Envelope<SyncResponseWelroNia>.Result.Error("No any purchase request sync to GalsaRo?." + totalResponse);
                }

                return Envelope<SyncResponseWelroNia>.Result.Ok(syncResult, $"Request synced to GalsaRo successfully." + totalResponse + ".");
                
            }
            catch (Exception ex)
            {
                // Any exception that escapes per-document handling, including one rethrown from
                // CheckExistingDocumentWithTotals, is logged with both labels and the full
                // exception text. The caller receives only a generic message.
                await _exceptionLogService.InsertLogAsync(
                    deviceName,
                    functionAction,
                    ex.Message,
                    ex.StackTrace,
                    ex.ToString());

                return Envelope<SyncResponseWelroNia>.Error("Internal Error. Please refer to Exception Log.");
            }
        }

        /// <summary>
        /// Looks up a stored master by DocumentMID. When no row is found it returns DocumentExists
        /// false, with zeros and an empty PostMID. IsMatching requires both the stored TotalItem
        /// and the summed line quantity to equal the expected values. With 2 items and 5.5
        /// expected, a stored 2 and 5.5 matches, while 2 and 5 does not.
        /// </summary>
        private async Task<(bool DocumentExists, bool IsMatching, decimal ExistingTotalItems, decimal ExistingTotalQuantity, string PostMID)>
                CheckExistingDocumentWithTotals(
             SqlConnection connection, 
             string documentMID, 
             decimal expectedTotalItems, 
             decimal expectedTotalQuantity)
        {
            try
            {
                // The LEFT JOIN keeps a master that has no lines, and ISNULL makes its quantity
                // read as 0. The stored item count comes from the master's TotalItem column, not
                // from counting line rows.
                var commandText = @"
                SELECT M.TotalItem, ISNULL(SUM(d.Quantity), 0) as TotalQuantity, M.PostMID
                FROM AcWelroNiaSupPurchaseReqM M
                LEFT JOIN AcWelroNiaSupPurchaseReqD D ON M.AcWelroNiaSupPurchaseReqMID = D.AcWelroNiaSupPurchaseReqMID
                WHERE M.AcWelroNiaSupPurchaseReqMID = @DocumentMID
                GROUP BY M.TotalItem, M.PostMID";

                using (var command = new SqlCommand(commandText, connection))
                {
                    command.Parameters.AddWithValue("@DocumentMID", documentMID);

                    // No cancellation token is passed, so a cancelled request does not cut this
                    // lookup short.
                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        // Only the first row is read. A DocumentMID with no master row yields no
                        // rows and reaches the not-found result.
                        if (await reader.ReadAsync())
                        {
                            decimal existingTotalItems = reader.IsDBNull("TotalItem") ? 0 : Convert.ToDecimal(reader["TotalItem"]);
                            decimal existingTotalQuantity = reader.IsDBNull("TotalQuantity") ? 0 : Convert.ToDecimal(reader["TotalQuantity"]);
                            // A NULL PostMID reads as empty, which the caller treats as not yet
                            // posted.
                            string postMID = reader.IsDBNull("PostMID") ? "" : reader.GetString("PostMID");
                            
                            bool isMatching = (expectedTotalItems == existingTotalItems) && 
                                            (expectedTotalQuantity == existingTotalQuantity);
                            return (true, isMatching, existingTotalItems, existingTotalQuantity, postMID);
                        }
                    }
                }

                return (false, false, 0, 0, "");
            }
            catch
            {
                // A failed lookup is passed on, so the caller does not go on as if the document
                // were new.
                throw;
            }
        }

        private async Task<List<ExecResponseWelroNia>?> SyncSupPurchaseReqToGalsaRo(SqlConnection connection, string connectionID)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@ConnectionID", connectionID, DbType.String);
            parameters.Add("@SelectedDocumentMID", "", DbType.String);
            List<ExecResponseWelroNia>? spResponse = new List<ExecResponseWelroNia>();

            try
            {
                // Dapper's commandTimeout is in seconds, so the procedure gets up to 500 seconds.
                // Returned columns map by name onto ExecResponseWelroNia.
                spResponse = (await connection
                        .QueryAsync<ExecResponseWelroNia>(
                            "WelroNia_SyncSupPurchaseReqList",
                            parameters,
                            commandTimeout: 500,
                            commandType: CommandType.StoredProcedure)).ToList();

                // An empty result set becomes one failure row, so the caller's first-row check
                // always has a row to read.
                if (spResponse == null || spResponse.Count == 0)
                    spResponse = new List<ExecResponseWelroNia>
                {
                    new ExecResponseWelroNia
                    {
                        DocumentMID= "Connection ID : " + connectionID,
                        IsSuccess = false,
                        Message = "No any Purchase Requisition synced to GalsaRo"
                    }
                };

                return spResponse;
            }
            catch (SqlException sqlEx)
            {
                // A SqlException, such as a timeout or an error raised inside the procedure,
                // becomes a failure row instead of propagating, so the handler's per-document
                // catch never sees it.
                return new List<ExecResponseWelroNia>
                {
                    new ExecResponseWelroNia
                    {
                        DocumentMID= "Connection ID : " + connectionID,
                        IsSuccess = false,
                        Message = $"Database operation failed: {sqlEx.Message}"
                    }
                };
            }
            catch (Exception ex)
            {
                // Any other exception becomes a failure row in the same way, with its message
                // kept.
                return new List<ExecResponseWelroNia>
                {
                    new ExecResponseWelroNia
                    {
                        DocumentMID= "Connection ID : " + connectionID,
                        IsSuccess = false,
                        Message = $"Database operation failed: {ex.Message}"
                    }
                };
                
            }
        }

        private async Task InsertSupPurchaseReqMaster(SqlConnection connection, SqlTransaction transaction, AcWelroNiaSupPurchaseReqM newMItem)
        {
            using (var command = new SqlCommand(@"INSERT INTO AcWelroNiaSupPurchaseReqM (AcWelroNiaSupPurchaseReqMID, DocumentDate, DeliveryDate, Status, AcDYMCompanyID, AcWelroNiaConnectionID, AcWelroNiaTerminalID, AcDYMLocationID, AcDYMSupPORequestorID, AcDYMStockDepartmentID, Remark, TotalItem, PostMID, CreatedOn, CreatedBy ) 
        VALUES (@DocumentMID, @DocumentDate, @DeliveryDate, @Status, @CompanyID, @ConnectionID, @TerminalID, @LocationID, @SupPORequestorID, @StockDepartmentID, @Remark, @TotalItem, @PostDocumentNo, @CreatedOn, @CreatedBy )", connection, transaction))
            {
                command.Parameters.AddWithValue("@DocumentMID", newMItem.AcWelroNiaSupPurchaseReqMID);
                command.Parameters.AddWithValue("@DocumentDate", newMItem.DocumentDate);
                command.Parameters.AddWithValue("@DeliveryDate", newMItem.DeliveryDate);
                command.Parameters.AddWithValue("@Status", newMItem.Status);
                command.Parameters.AddWithValue("@CompanyID", newMItem.AcDYMCompanyID);
                command.Parameters.AddWithValue("@ConnectionID", newMItem.AcWelroNiaConnectionID);
                command.Parameters.AddWithValue("@TerminalID", newMItem.AcWelroNiaTerminalID);
                command.Parameters.AddWithValue("@LocationID", newMItem.AcDYMLocationID);
                command.Parameters.AddWithValue("@SupPORequestorID", newMItem.AcDYMSupPORequestorID);
                command.Parameters.AddWithValue("@StockDepartmentID", newMItem.AcDYMStockDepartmentID);
                // A null Remark is sent as DBNull so that the column receives NULL.
                command.Parameters.AddWithValue("@Remark", (object?)newMItem.Remark ?? DBNull.Value);
                command.Parameters.AddWithValue("@TotalItem", newMItem.TotalItem);
                command.Parameters.AddWithValue("@PostDocumentNo", newMItem.PostMID);
                command.Parameters.AddWithValue("@CreatedOn", newMItem.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newMItem.CreatedBy);
                // Allows up to 500 seconds, the same limit as the procedure call.
                command.CommandTimeout = 500;

                await command.ExecuteNonQueryAsync();
            }
            
        }

        /// <summary>
        /// Inserts one line row in the same way as the master, with a null Remark sent as DBNull
        /// and a null transaction passed by the handler.
        /// </summary>
        private async Task InsertSupPurchaseReqDetail(SqlConnection connection, SqlTransaction transaction, AcWelroNiaSupPurchaseReqD newDItem)
        {

            using (var command = new SqlCommand(@"INSERT INTO AcWelroNiaSupPurchaseReqD (AcWelroNiaSupPurchaseReqDID, AcWelroNiaSupPurchaseReqMID, AcDYMStockID, AcDYMUOMID, StockBarcode, Quantity, ItemNo, Remark, CreatedOn, CreatedBy) 
        VALUES (@DocumentDID, @DocumentMID, @StockID, @UnitID, @StockBarcode, @Quantity, @ItemNo, @Remark, @CreatedOn, @CreatedBy)", connection, transaction))
            {
                command.Parameters.AddWithValue("@DocumentDID", newDItem.AcWelroNiaSupPurchaseReqDID);
                command.Parameters.AddWithValue("@DocumentMID", newDItem.AcWelroNiaSupPurchaseReqMID);
                command.Parameters.AddWithValue("@StockID", newDItem.AcDYMStockID);
                command.Parameters.AddWithValue("@UnitID", newDItem.AcDYMUOMID);
                command.Parameters.AddWithValue("@StockBarcode", newDItem.StockBarcode);
                command.Parameters.AddWithValue("@Quantity", newDItem.Quantity);
                command.Parameters.AddWithValue("@ItemNo", newDItem.ItemNo);
                command.Parameters.AddWithValue("@Remark", (object?)newDItem.Remark ?? DBNull.Value);
                command.Parameters.AddWithValue("@CreatedOn", newDItem.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newDItem.CreatedBy);
                command.CommandTimeout = 500;

                await command.ExecuteNonQueryAsync();
            }
        }
  
    }
    
}
