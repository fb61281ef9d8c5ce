/*
 * Creates a customer credit note in a tenant's own SQL Server database and returns the stored
 * document. Handle looks up the tenant configuration through Entity Framework, opens a separate
 * SqlConnection with one SqlTransaction, and then runs ValidateRequest, CreateCreditNote,
 * PostDocument and GetCreatedOrder in that order. It passes the same connection and transaction to
 * each of them and to the DocumentHelper and EInvoiceMYSHelper calls. Each step reports failure as
 * a non-empty string rather than throwing, and Handle turns any such string into a BadRequest
 * envelope before the transaction is committed. CreateCreditNote stores the company ID in an
 * instance field that PostDocument later reads, and ValidateRequest keeps its auto-number lock
 * token in another field, so the steps must run in this order on one instance.
 */
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.CreditNote;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CollectionUtilities = JalreTro.Application.NullOrEmptyExtensions;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.CreditNote.Commands.CreateCreditNote
{
    /// <summary>
    /// Wraps every outcome in an Envelope: an Ok result carrying the saved credit note, or a
    /// BadRequest carrying an error text. Handle catches exceptions at two levels, so callers
    /// receive a result even when the database work throws.
    /// </summary>
    public class CreateCreditNoteCommandHandler : IRequestHandler<CreateCreditNoteCommand, Envelope<CreateCreditNoteResponse>>
    {
        /// <summary>
        /// Used only for the initial configuration lookup. Every credit note read and write goes
        /// through the SqlConnection built from that configuration instead.
        /// </summary>
        private readonly IApplicationDbContext _dbContext;
        private readonly DapperHelper _dapperHelper;
        /// <summary>
        /// Created once per handler instance and shared by ValidateRequest and PostDocument for
        /// auto document number locking, lock-token cleanup and advancing the next document number.
        /// </summary>
        DocumentHelper documentHelper = new DocumentHelper();
        /// <summary>
        /// Set to a fresh GUID string inside ValidateRequest just before a lock is taken, then
        /// passed to the later lock-token checks and deletes. It stays empty when the document
        /// setup was already reported as locked.
        /// </summary>
        private string LockingToken = string.Empty;
        /// <summary>
        /// Filled by CreateCreditNote from the location's company and read by PostDocument when it
        /// advances the next document number, so PostDocument depends on CreateCreditNote having
        /// run first on the same instance. Because these fields carry per-request state, one
        /// instance must not serve two Handle calls at the same time.
        /// </summary>
        private string CompanyID = string.Empty;
        public CreateCreditNoteCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
        {
            _dbContext = dbContext;
            _dapperHelper = dapperHelper;
        }

        /// <summary>
        /// Runs the whole create-and-post flow inside one database transaction. Any non-empty error
        /// string from a step returns BadRequest at once. Only when validation, insertion, posting
        /// and the read-back all succeed is the transaction committed and Ok returned.
        /// </summary>
        public async Task<Envelope<CreateCreditNoteResponse>> Handle(CreateCreditNoteCommand request, CancellationToken cancellationToken)
        {
            
            // The outer try covers failures that happen before the transaction exists, such as the
            // configuration query, decoding the connection string or opening the connection.
            try
            {
                CreateCreditNoteResponse result = new CreateCreditNoteResponse();
                // Validate tenant and get current company
                
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                    .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() &&
                                  dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                    .FirstOrDefaultAsync(cancellationToken);

                // The query above compares both IDs after ToString().ToUpper() on each side, so a
                // request that differs only in letter case still finds the row. No match gives
                // this BadRequest before any tenant connection is opened. Only that query observes
                // cancellationToken; the later database work is not given it.
                if (galsaroConfig == null)
                {
                    return Envelope<CreateCreditNoteResponse>.Result.BadRequest("Invalid tenant or configuration ID");
                }

                // ImplicitDistributedTransactions is a static, process-wide switch of
                // System.Transactions, so setting it here affects every transaction in the
                // process, not just this handler. The guard means it is only touched when running
                // on Windows.
                if (OperatingSystem.IsWindows())
                System.Transactions.TransactionManager.ImplicitDistributedTransactions = true;
                // The configuration row holds the tenant database connection string in encoded
                // form, and it is passed through EncryptionService.DecodeFromBase64 before use.
                // The using block closes the connection on every return path, including the early
                // BadRequest returns.
                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // The connection is opened synchronously and the transaction is begun at once.
                    // Every later query, insert and stored procedure call on this connection must
                    // be given this transaction object, because SqlClient rejects commands on a
                    // connection with a pending local transaction when none is attached.
                    conn.Open();
                    // Disposing this SqlTransaction without CommitAsync rolls it back. That is
                    // what undoes partial work when one of the steps below returns an error string
                    // instead of throwing.
                    using (SqlTransaction transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            // Validate master data
                            string CreditNoteError = await ValidateRequest(conn, transaction, request);
                            // ValidateRequest returns null when everything checks out. Any text,
                            // including one joined list of several problems, stops the flow before
                            // any row is inserted.
                            if (!CollectionUtilities.IsNullOrEmpty(CreditNoteError))
                            {
                                return Envelope<CreateCreditNoteResponse>.Result.BadRequest(CreditNoteError);
                            }
                            // Insert master and detail records
                            string createCreditNoteError = await CreateCreditNote(conn, transaction, request);
                            // CreateCreditNote inserts the master row and then the detail rows, so
                            // when it returns an error some of those inserts may already have run.
                            // They are discarded when the transaction is disposed without a
                            // commit.
                            if (!CollectionUtilities.IsNullOrEmpty(createCreditNoteError))
                            {
                                return Envelope<CreateCreditNoteResponse>.Result.BadRequest(createCreditNoteError);
                            }
                            // Post the document (complex posting logic)
                            string postError = await PostDocument(conn, transaction, request.CreditNoteHeader.AcCusCreditNoteMID, request.DocumentAsID, request.DocumentDID, request.CreditNoteHeader.DocumentDate, request.IsDefault);
                            // The posting procedures see the rows inserted above because they run
                            // on the same connection and transaction. DocumentAsID, DocumentDID
                            // and IsDefault are used only for the next-document-number update at
                            // the end of PostDocument.
                            if (!CollectionUtilities.IsNullOrEmpty(postError))
                            {
                                return Envelope<CreateCreditNoteResponse>.Result.BadRequest(postError);
                            }

                            // The credit note is read back before the commit, through the same
                            // transaction, so the response reflects anything the posting
                            // procedures changed in the master and detail rows.
                            CreateCreditNote createCreditNote = await GetCreatedOrder(conn, transaction, request.CreditNoteHeader.AcCusCreditNoteMID);

                            // The returned Id is the document number the caller supplied, not a
                            // key generated here.
                            result.ApiResult.Id = request.CreditNoteHeader.AcCusCreditNoteMID;
                            result.ApiResult.SuccessMessage = "CreditNote created successfully!";
                            result.customerCreditNote = createCreditNote;
                            // The commit comes last, so a failure in any earlier step, including
                            // the read-back, leaves nothing persisted.
                            await transaction.CommitAsync();


                            return Envelope<CreateCreditNoteResponse>.Result.Ok(result);
                        }
                        catch (Exception ex)
                        {
                            // Exceptions that escape the steps, rather than being returned as
                            // strings, are rolled back explicitly here. The step methods catch
                            // their own exceptions in most paths, so this mainly sees failures
                            // from the read-back or the commit.
                            await transaction.RollbackAsync();
                            // The int 1 is concatenated as text, so a message Timeout becomes
                            // Timeout1. The outer catch appends 2 instead, and that digit is the
                            // only thing in the returned text that tells the two failure points
                            // apart.
                            return Envelope<CreateCreditNoteResponse>.Result.BadRequest(ex.Message + 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CreateCreditNoteResponse result = new CreateCreditNoteResponse();
                // Reached for failures before the transaction began, or when the rollback itself
                // throws. The appended 2 marks this path in the message.
                return Envelope<CreateCreditNoteResponse>.Result.BadRequest(ex.Message + 2);
            }
        }

        /// <summary>
        /// Returns null when the request passes and one error text otherwise. Checks that only add
        /// to the errors list let later checks still run, so several problems are reported
        /// together, joined by semicolons. A failure reported by DocumentHelper returns immediately
        /// and drops whatever was collected. The lock rows created and deleted here are part of the
        /// handler's transaction, so they roll back with everything else if a later step fails.
        /// </summary>
        private async Task<string> ValidateRequest(SqlConnection connection, SqlTransaction transaction, CreateCreditNoteCommand request)
        {
            List<string> errors = new List<string>();
            // Names the check in progress, so the catch can say where an exception occurred. It is
            // updated before each group of queries.
            string step = String.Empty;
            try
            {
                // Check if credit note already exists
                step = "Check if CreditNote already exists";
                // QueryFirstOrDefaultAsync<int?> yields null when no row matches, so HasValue is
                // true exactly when a master row with this document number already exists.
                var existingOrder = await connection.QueryFirstOrDefaultAsync<int?>(
                    "SELECT 1 FROM AcCusCreditNoteM WHERE AcCusCreditNoteMID = @AcCusCreditNoteMID",
                    new { request.CreditNoteHeader.AcCusCreditNoteMID }, transaction);

                // A duplicate number is recorded but not returned yet, so the auto-number handling
                // and the remaining existence checks still run.
                if (existingOrder.HasValue)
                {
                    errors.Add($"Record already exists. CreditNote Number: {request.CreditNoteHeader.AcCusCreditNoteMID}");
                }

                // Runs the auto document number check for the document setup in DocumentAsID. An
                // ErrorMessage ends validation at once. A true Result adds an error and skips the
                // whole locking branch, leaving LockingToken empty.
                var trueFalseResponse = await documentHelper.DoAutoDocumentNumberCheckIsLock(connection, request.DocumentAsID, transaction);

                if (!CollectionUtilities.IsNullOrEmpty(trueFalseResponse.ErrorMessage))
                {
                    return trueFalseResponse.ErrorMessage;
                }

                if (trueFalseResponse.Result == true)
                {
                    errors.Add($"Record already exists. Invoice Number: {request.CreditNoteHeader.AcCusCreditNoteMID}");
                }
                else
                {
                    // A new token per request identifies the lock row this call creates, so the
                    // later checks and the delete act only on this request's lock.
                    LockingToken = Guid.NewGuid().ToString();
                    // The lock is taken in the name of the document's creator. Every branch below
                    // that does not return an error ends by deleting the token again, so no lock
                    // row remains after validation finishes without an error from the helper.
                    var doAutoDocumentNumberLok = await documentHelper.DoAutoDocumentNumberLock(connection, request.CreditNoteHeader.CreateBy, request.DocumentAsID, transaction, LockingToken);
                    if (!CollectionUtilities.IsNullOrEmpty(doAutoDocumentNumberLok.ErrorMessage))
                    {
                        return doAutoDocumentNumberLok.ErrorMessage;
                    }
                    // A false Result means no lock was reported. The token checks are then
                    // skipped, and control goes straight to the delete in the outer else.
                    if (doAutoDocumentNumberLok.Result == true)
                    {
                        // Confirms that a lock row carrying this token is present before relying
                        // on it. When it is not found, the code just deletes the token and
                        // continues with the existence checks.
                        var isAutoNumberLockTokenFound = await documentHelper.IsAutoNumberLockTokenFound(connection, transaction, LockingToken);
                        if (!CollectionUtilities.IsNullOrEmpty(isAutoNumberLockTokenFound.ErrorMessage))
                        {
                            return isAutoNumberLockTokenFound.ErrorMessage;
                        }
                        if (isAutoNumberLockTokenFound.Result == true)
                        {


                            // Checks the document number against ObjectTarget. Only when it
                            // already exists is the next auto number advanced under the lock,
                            // using the document date, before the token is deleted. When it does
                            // not exist, the token is simply deleted.
                            var isDocumentNumberExists = await documentHelper.IsDocumentNumberExists(connection, request.CreditNoteHeader.AcCusCreditNoteMID, request.ObjectTarget, transaction);
                            if (!CollectionUtilities.IsNullOrEmpty(isDocumentNumberExists.ErrorMessage))
                            {
                                return isDocumentNumberExists.ErrorMessage;
                            }
                            if (isDocumentNumberExists.Result == true)
                            {
                                // An error text from the update is returned before the delete
                                // runs. The token row then stays until Handle disposes the
                                // transaction without committing it.
                                var doUpdateNextAutoNumberByLock = await documentHelper.DoUpdateNextAutoNumberByLock(connection, LockingToken, request.CreditNoteHeader.DocumentDate, transaction);
                                if (!CollectionUtilities.IsNullOrEmpty(doUpdateNextAutoNumberByLock))
                                {
                                    return doUpdateNextAutoNumberByLock;
                                }
                                // Each delete result is checked the same way in every branch: a
                                // non-empty string aborts validation and becomes the BadRequest
                                // text.
                                var responseDelete = await documentHelper.DoDeleteAutoNumberLockToken(connection, LockingToken, transaction);

                                if (!CollectionUtilities.IsNullOrEmpty(responseDelete))
                                {
                                    return responseDelete;
                                }
                            }
                            else
                            {
                                var responseDelete = await documentHelper.DoDeleteAutoNumberLockToken(connection, LockingToken, transaction);

                                if (!CollectionUtilities.IsNullOrEmpty(responseDelete))
                                {
                                    return responseDelete;
                                }
                            }
                        }
                        else
                        {
                            var responseDelete = await documentHelper.DoDeleteAutoNumberLockToken(connection, LockingToken, transaction);

                            if (!CollectionUtilities.IsNullOrEmpty(responseDelete))
                            {
                                return responseDelete;
                            }
                        }
                    }
                    else
                    {
                        var responseDelete = await documentHelper.DoDeleteAutoNumberLockToken(connection, LockingToken, transaction);

                        if (!CollectionUtilities.IsNullOrEmpty(responseDelete))
                        {
                            return responseDelete;
                        }
                    }
                }

                // Check if location exists
                step = "Check if location exists";
                // The location, customer and salesman checks use the same SELECT 1 pattern. A
                // missing row adds a message but does not stop the remaining checks.
                var locationExists = await connection.QueryFirstOrDefaultAsync<int?>(
                    "SELECT 1 FROM AcLocation WHERE AcLocationID = @AcLocationID",
                    new { request.CreditNoteHeader.AcLocationID }, transaction);

                if (!locationExists.HasValue)
                {
                    errors.Add($"Location not exists. Location ID: {request.CreditNoteHeader.AcLocationID}");
                }

                // Check if customer exists
                step = "Check if customer exists";
                // A missing customer is collected here as an error. That error stops Handle before
                // CreateCreditNote runs, which is what keeps the later customer-based defaults
                // from working with an absent customer row.
                var customerExists = await connection.QueryFirstOrDefaultAsync<int?>(
                    "SELECT 1 FROM AcCustomer WHERE AcCustomerID = @AcCustomerID",
                    new { request.CreditNoteHeader.AcCustomerID }, transaction);

                if (!customerExists.HasValue)
                {
                    errors.Add($"Customer not exists. Customer ID: {request.CreditNoteHeader.AcCustomerID}");
                }

                // Check salesman if provided
                step = "Check salesman if provided";
                // The salesman is optional. A null or empty value skips the lookup, and
                // PrepareMasterRecord later falls back to the customer's salesman.
                if (!string.IsNullOrEmpty(request.CreditNoteHeader.AcSalesmanID))
                {
                    var salesmanExists = await connection.QueryFirstOrDefaultAsync<int?>(
                        "SELECT 1 FROM AcSalesman WHERE AcSalesmanID = @AcSalesmanID",
                        new { request.CreditNoteHeader.AcSalesmanID }, transaction);

                    if (!salesmanExists.HasValue)
                    {
                        errors.Add($"Salesman not exists. Salesman ID: {request.CreditNoteHeader.AcSalesmanID}");
                    }
                }

                // Check stock items
                step = "Validate stock items";
                // Each detail line is checked against the company stock view by stock ID and UOM
                // together, so a valid stock with a wrong UOM still fails. A null
                // CreditNoteDetails list throws here and is reported through the catch with this
                // step name.
                foreach (CreditNoteDetail detail in request.CreditNoteDetails)
                {
                    // Lines that lack either the stock ID or the UOM are not checked here at all.
                    if (!string.IsNullOrEmpty(detail.AcStockID) && !string.IsNullOrEmpty(detail.AcStockUOMID))
                    {
                        var stockExists = await connection.QueryFirstOrDefaultAsync<int?>(
                            "SELECT 1 FROM Acvw_AcStockCompany WHERE AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID",
                            new { AcStockID = detail.AcStockID, AcStockUOMID = detail.AcStockUOMID }, transaction);

                        if (!stockExists.HasValue)
                        {
                            errors.Add($"Stock not exists. Stock ID: {detail.AcStockID}; UOM ID: {detail.AcStockUOMID}");
                        }
                    }
                }

                // For example, a missing location and a missing customer produce their two
                // messages as one string separated by a semicolon and a space.
                if (errors.Any())
                {
                    return string.Join("; ", errors);
                }

                // Null, not an empty string, signals success. Handle treats both the same way
                // through IsNullOrEmpty.
                return null;
            }
            catch (Exception ex)
            {
                // An exception from any query is turned into text naming the last step that was
                // set, so this method never lets the exception itself reach the caller.
                return $"Error while validating credit note at step {step}. DocumentNo : {request.CreditNoteHeader.AcCusCreditNoteMID} Error : {ex.Message}";
            }
        }

        /// <summary>
        /// Builds and inserts the master and detail rows inside the caller's transaction, returning
        /// null on success or an error text. Settings are read first, then the master record is
        /// prepared and inserted. Next, all detail records are prepared before any of them is
        /// inserted, so a detail validation error stops the work with only the master row written.
        /// Exceptions from the queries, the preparation and the inserts are caught and reported
        /// with the current step.
        /// </summary>
        private async Task<string> CreateCreditNote(SqlConnection connection, SqlTransaction transaction, CreateCreditNoteCommand request)
        {
            string step = String.Empty;
            try
            {
                // Get company ID from location
                step = "Get company ID from location";
                // The company comes from the location, not the request. ValidateRequest has
                // already confirmed the location exists.
                string companyId = await connection.QueryFirstOrDefaultAsync<string>(
                    "SELECT AcCompanyID FROM AcLocation WHERE AcLocationID = @AcLocationID",
                    new { request.CreditNoteHeader.AcLocationID }, transaction);

                // Get company system settings
                step = "Get company system settings";
                // The company settings supply the trade debtor, sales, sales return, tax, discount
                // and GST output account numbers, plus the default department and job used on both
                // master and detail rows.
                var companySettingsQuery = "\r\n                SELECT AcCompanyID, AccountNoTradeDebtorControl, AccountNoSales, AccountNoSalesReturn, \r\n                       AccountNoSalesTax, AccountNoSalesDiscount, AccountNoGSTOutputControl, AcAccountDepartmentID, AcAccountJobID \r\n                FROM AcCompanySystemSetting WHERE AcCompanyID = @AcCompanyID";

                // And for customer settings - add the generic type:
                var customerSettingsQuery = @"
        SELECT AcCustomerID as CustomerID,        -- Map AcCustomerID → CustomerID
               AcTermID as TermID,                -- Map AcTermID → TermID  
               AcSalesmanID,                      -- This matches already
               AcCurrencyID as CurrencyID         -- Map AcCurrencyID → CurrencyID
        FROM AcCustomer WHERE AcCustomerID = @AcCustomerID";



                var customerSettings = await connection.QueryFirstOrDefaultAsync<CustomerInfo>(
                    customerSettingsQuery, new { request.CreditNoteHeader.AcCustomerID }, transaction);

                // For company settings, add the generic type:
                step = "For company settings, add the generic type";
                // Both settings objects are read inside the transaction and passed unchanged to
                // PrepareMasterRecord. companySettings also feeds PrepareDetailRecords for the
                // account fallbacks.
                var companySettings = await connection.QueryFirstOrDefaultAsync<CompanySystemSetting>(companySettingsQuery, new { AcCompanyID = companyId }, transaction);

                // Prepare master record
                step = "Prepare master record";
                // PrepareMasterRecord returns either the AcCusCreditNoteM to insert or a string
                // explaining why it cannot be built. That is why the result is typed as object and
                // tested with a pattern match.
                var masterRecord = await PrepareMasterRecord(request.CreditNoteHeader, request.CreditNoteDetails, companySettings, customerSettings, companyId, connection, transaction);
                if (masterRecord is string prepareError)
                {
                    return prepareError;
                }


                // Insert master record
                step = "Insert master record";
                // CompanyID is stored on the instance here, before the insert, so PostDocument can
                // use it later when updating the next document number.
                CompanyID = companyId;
                // The master row must exist before the detail rows that reference its
                // AcCusCreditNoteMID are inserted.
                await InsertMasterRecord(connection, transaction, masterRecord);

                // Insert detail records
                step = "Prepare and insert detail records";
                // Detail preparation both validates the matching data and builds the rows. It
                // stops at the first failing line and returns that line's message in
                // ErrorInPreparationOfDetail.
                var detailResult = await PrepareDetailRecords(connection, transaction, request.CreditNoteDetails,request.CreditNoteHeader.AcCusCreditNoteMID, companyId, companySettings, request.CreditNoteHeader.CreateBy);

                if (!CollectionUtilities.IsNullOrEmpty(detailResult.ErrorInPreparationOfDetail))
                {
                    return detailResult.ErrorInPreparationOfDetail;
                }
                // Rows are inserted one at a time in list order, which is the ItemNo order
                // assigned during preparation.
                foreach (AcCusCreditNoteD record in detailResult.CusCreditNoteDetails)
                {
                    await InsertDetailRecord(connection, transaction, record);
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed insert rethrown by InsertMasterRecord or
                // InsertDetailRecord, becomes a message naming the step and document number.
                return $"Failed to create invoice at step {step}. Document Number: {request.CreditNoteHeader.AcCusCreditNoteMID}. Error: {ex.Message}";
            }
        }

        /// <summary>
        /// Builds the credit note master record from several sources: the request header, totals
        /// summed over the detail lines, company and customer settings, and e-invoice data read
        /// through EInvoiceMYSHelper. Returns the record, or an error string when a type 02
        /// document's lines refer to more than one matching document. Nothing is written to the
        /// database here.
        /// </summary>
        private async Task<object> PrepareMasterRecord(CreditNoteHeader docHeader, List<CreditNoteDetail> docDetails, CompanySystemSetting companySettings, CustomerInfo customerSettings, string companyId, SqlConnection conn, SqlTransaction transaction)
        {
            AcCusCreditNoteM recHeader = new AcCusCreditNoteM();
            var grossTotal = docDetails.Sum(x => x.ItemUnitPrice * x.ItemQuantity);
            var discountTotal = docDetails.Sum(x => x.ItemDiscountAmount);
            var totalPrice = docDetails.Sum(x => x.ItemTotalPrice);
            var cs = companySettings;
            var cust = customerSettings;

            // The helper is bound to this connection and transaction, so its reads see rows
            // written earlier in the same transaction.
            EInvoiceMYSHelper eInvoiceHelper = new EInvoiceMYSHelper(conn, transaction);
            // Whether Malaysian e-invoicing is enabled is decided for the document date and
            // company. The result is stored as a Y/N string through BooleanToStringYN, and it also
            // decides whether the consolidation dates below are filled.
            bool isEnableEInvoiceMYS = await eInvoiceHelper.IsEnableEInvoiceMYS(docHeader.DocumentDate.Date, companySettings.AcCompanyID);
            CompanySystemSetting CompanySetting = await eInvoiceHelper.GetCompanySystemSetting(companySettings.AcCompanyID);
            AcCompany AcCompany = await eInvoiceHelper.GetAcCompany(companySettings.AcCompanyID);
            AcCustomer AcCustomer = await eInvoiceHelper.GetAcCustomer(docHeader.AcCustomerID);
            bool isUseTransactionBuyerElement = docHeader.IsUseTransactionBuyerElement;

            recHeader.IsEnableEInvoiceMYS = eInvoiceHelper.BooleanToStringYN(isEnableEInvoiceMYS);

            // EInvoice Document Type & Flow ID
            recHeader.IsConsolidatedEInvoice = "N";
            recHeader.EInvoiceDocumentNumber_Consolidated = string.Empty;
            // An explicit flow value in the request wins. Open and Ready to Submit both give type
            // 02 with document tax type 06. Not Applicable gives NA with an empty tax type. Any
            // other value, including null, falls back to the customer's EInvoiceIsNotApplicable
            // flag.
            if (docHeader.AcEInvoiceDocumentFlowID == "Open")
            {
                recHeader.AcEInvoiceDocumentFlowID = "Open";
                recHeader.AcEInvoiceDocumentTypeID = "02";
                recHeader.AcEInvoiceItemTaxTypeID_Document = "06"; // GST Tax Type
            }
            else if (docHeader.AcEInvoiceDocumentFlowID == "Ready to Submit")
            {
                recHeader.AcEInvoiceDocumentFlowID = "Ready to Submit";
                recHeader.AcEInvoiceDocumentTypeID = "02";
                recHeader.AcEInvoiceItemTaxTypeID_Document = "06"; // GST Tax Type
            }
            else if (docHeader.AcEInvoiceDocumentFlowID == "Not Applicable")
            {
                recHeader.AcEInvoiceDocumentFlowID = "Not Applicable";
                recHeader.AcEInvoiceDocumentTypeID = "NA";
                recHeader.AcEInvoiceItemTaxTypeID_Document = string.Empty;
            }
            else
            {
                // In the fallback case, a customer flagged Y is marked Not Applicable, and any
                // other value makes the document Ready to Submit.
                if (AcCustomer.EInvoiceIsNotApplicable == "Y")
                {
                    // Not Applicable To E-Invoice
                    recHeader.AcEInvoiceDocumentFlowID = "Not Applicable";
                    recHeader.AcEInvoiceDocumentTypeID = "NA";
                    recHeader.AcEInvoiceItemTaxTypeID_Document = string.Empty;
                }
                else
                {
                    // Applicable To E-Invoice
                    recHeader.AcEInvoiceDocumentFlowID = "Ready to Submit";
                    recHeader.AcEInvoiceDocumentTypeID = "02";
                    recHeader.AcEInvoiceItemTaxTypeID_Document = "06"; // GST Tax Type
                }
            }

            // EInvoice Consolidate Date
            if (isEnableEInvoiceMYS)
            {
                // All three consolidation dates are derived from the date part of the document
                // date and from the company setting EInvoiceMYSConsolidateByDaysAfterMonth.
                DateTime dDocumentDate_CalcEInvoice = docHeader.DocumentDate.Date;
                // AddMonths(1) supplies both the year and the month, so a December document rolls
                // over to the first of January of the following year.
                DateTime dDocumentDate_FirstDayOfNextMonth = new DateTime(dDocumentDate_CalcEInvoice.AddMonths(1).Year, dDocumentDate_CalcEInvoice.AddMonths(1).Month, 1);
                DateTime dConsolidatedEInvoiceEligibleSubmitDateFrom = dDocumentDate_CalcEInvoice;
                // The eligible window runs from the document date to the 7th of the following
                // month. For a document dated the 20th of a month, the window ends on the 7th of
                // the next month.
                DateTime dConsolidatedEInvoiceEligibleSubmitDateTo = new DateTime(dDocumentDate_FirstDayOfNextMonth.Year, dDocumentDate_FirstDayOfNextMonth.Month, 7);
                // The scheduled date is counted from the first of next month. A setting of 5 gives
                // the 5th, a setting of 1 gives the 1st itself, and 0 gives the last day of the
                // document's own month.
                DateTime dConsolidatedEInvoiceScheduledSubmitDate = dDocumentDate_FirstDayOfNextMonth.AddDays(companySettings.EInvoiceMYSConsolidateByDaysAfterMonth - 1);

                recHeader.ConsolidatedEInvoiceEligibleSubmitDateFrom = dConsolidatedEInvoiceEligibleSubmitDateFrom;
                recHeader.ConsolidatedEInvoiceEligibleSubmitDateTo = dConsolidatedEInvoiceEligibleSubmitDateTo;
                recHeader.ConsolidatedEInvoiceScheduledSubmitDate = dConsolidatedEInvoiceScheduledSubmitDate;
            }

            // Supplier details
            recHeader.EInvoiceRegName_Supplier = AcCompany.EInvoiceRegName;
            // Supplier e-invoice fields are copied as they are from the company record. No
            // defaults are applied to them, unlike the buyer fields below.
            recHeader.EInvoiceRegTIN_Supplier = AcCompany.EInvoiceRegTIN;
            recHeader.EInvoiceRegNumber_Supplier = AcCompany.EInvoiceRegNumber;
            recHeader.EInvoiceSupplierIsMalaysian = AcCompany.EInvoiceIsMalaysian;
            recHeader.EInvoiceSupplierRegType = AcCompany.EInvoiceRegType;
            recHeader.EInvoiceSupplierRegNumber_NRIC = AcCompany.EInvoiceRegNumber_NRIC;
            recHeader.EInvoiceSupplierRegNumber_PASSPORT = AcCompany.EInvoiceRegNumber_PASSPORT;
            recHeader.EInvoiceSupplierRegNumber_BRN = AcCompany.EInvoiceRegNumber_BRN;
            recHeader.EInvoiceSupplierRegNumber_ARMY = AcCompany.EInvoiceRegNumber_ARMY;
            recHeader.EInvoiceRegSSTNumber_Supplier = AcCompany.EInvoiceRegSSTNumber;
            recHeader.EInvoiceRegTourismTaxRegNumber_Supplier = AcCompany.EInvoiceRegTourismTaxRegNumber;
            recHeader.EInvoiceRegEmail_Supplier = AcCompany.EInvoiceRegEmail;
            recHeader.AcEInvoiceSupplierMSICID_Supplier = AcCompany.AcEInvoiceSupplierMSICID;
            recHeader.EInvoiceRegBusinessActivityDescription_Supplier = AcCompany.EInvoiceRegBusinessActivityDescription;
            recHeader.EInvoiceAddressLine0_Supplier = AcCompany.EInvoiceAddressLine0;
            recHeader.EInvoiceAddressLine1_Supplier = AcCompany.EInvoiceAddressLine1;
            recHeader.EInvoiceAddressLine2_Supplier = AcCompany.EInvoiceAddressLine2;
            recHeader.EInvoiceAddressPostalZone_Supplier = AcCompany.EInvoiceAddressPostalZone;
            recHeader.EInvoiceAddressCityName_Supplier = AcCompany.EInvoiceAddressCityName;
            recHeader.AcEInvoiceAddressStateID_Supplier = AcCompany.AcEInvoiceAddressStateID;
            recHeader.AcEInvoiceAddressCountryID_Supplier = AcCompany.AcEInvoiceAddressCountryID;
            recHeader.EInvoiceRegContactNumber_Supplier = AcCompany.EInvoiceRegContactNumber;

            // Buyer details
            if (!isUseTransactionBuyerElement)
            {
                // Without transaction buyer data, every buyer field comes from the customer
                // record, and empty values are replaced by the fixed defaults noted below. Only
                // the registration number field matching the registration type is set. A type
                // other than NRIC, BRN, PASSPORT or ARMY leaves all four unset.
                recHeader.EInvoiceRegName_Buyer = AcCustomer.EInvoiceRegName;
                recHeader.EInvoiceRegTIN_Buyer = AcCustomer.EInvoiceRegTIN;
                // TIN Validation : if null fill with EI00000000010
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegTIN_Buyer)) { recHeader.EInvoiceRegTIN_Buyer = "EI00000000010"; }
                recHeader.EInvoiceRegNumber_Buyer = AcCustomer.EInvoiceRegNumber;
                recHeader.EInvoiceBuyerIsMalaysian = AcCustomer.EInvoiceIsMalaysian;
                recHeader.EInvoiceBuyerRegType = AcCustomer.EInvoiceRegType;
                // For the matching registration type, an empty type-specific number falls back to
                // the general registration number. For example, a customer with type BRN, no BRN
                // number and registration number R gets EInvoiceBuyerRegNumber_BRN set to R.
                if (recHeader.EInvoiceBuyerRegType == "NRIC")
                {
                    recHeader.EInvoiceBuyerRegNumber_NRIC = AcCustomer.EInvoiceRegNumber_NRIC;
                    // Buyer NRIC Value Validation : if null get from ERegNo then EInvoiceBuyerRegNumber_BRN
                    if (string.IsNullOrEmpty(recHeader.EInvoiceBuyerRegNumber_NRIC)) { recHeader.EInvoiceBuyerRegNumber_NRIC = recHeader.EInvoiceRegNumber_Buyer; }
                }
                else if (recHeader.EInvoiceBuyerRegType == "BRN")
                {
                    recHeader.EInvoiceBuyerRegNumber_BRN = AcCustomer.EInvoiceRegNumber_BRN;
                    // Buyer BRN Value Validation : if null get from ERegNo
                    if (string.IsNullOrEmpty(recHeader.EInvoiceBuyerRegNumber_BRN)) { recHeader.EInvoiceBuyerRegNumber_BRN = recHeader.EInvoiceRegNumber_Buyer; }
                }
                else if (recHeader.EInvoiceBuyerRegType == "PASSPORT")
                {
                    recHeader.EInvoiceBuyerRegNumber_PASSPORT = AcCustomer.EInvoiceRegNumber_PASSPORT;
                    // Buyer PASSPORT Value Validation : if null get from ERegNo
                    if (string.IsNullOrEmpty(recHeader.EInvoiceBuyerRegNumber_PASSPORT)) { recHeader.EInvoiceBuyerRegNumber_PASSPORT = recHeader.EInvoiceRegNumber_Buyer; }
                }
                else if (recHeader.EInvoiceBuyerRegType == "ARMY")
                {
                    recHeader.EInvoiceBuyerRegNumber_ARMY = AcCustomer.EInvoiceRegNumber_ARMY;
                    // Buyer ARMY Value Validation : if null get from ERegNo
                    if (string.IsNullOrEmpty(recHeader.EInvoiceBuyerRegNumber_ARMY)) { recHeader.EInvoiceBuyerRegNumber_ARMY = recHeader.EInvoiceRegNumber_Buyer; }
                }
                recHeader.EInvoiceRegSSTNumber_Buyer = AcCustomer.EInvoiceRegSSTNumber;
                // Buyer SST Number Validation : if null to fill in with 'NA'
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegSSTNumber_Buyer)) { recHeader.EInvoiceRegSSTNumber_Buyer = "NA"; }
                recHeader.EInvoiceRegEmail_Buyer = AcCustomer.EInvoiceRegEmail;
                // Buyer Email Validation : if null to fill in with 'NA'
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegEmail_Buyer)) { recHeader.EInvoiceRegEmail_Buyer = "NA"; }
                recHeader.EInvoiceAddressLine0_Buyer = AcCustomer.EInvoiceAddressLine0;
                recHeader.EInvoiceAddressLine1_Buyer = AcCustomer.EInvoiceAddressLine1;
                recHeader.EInvoiceAddressLine2_Buyer = AcCustomer.EInvoiceAddressLine2;
                recHeader.EInvoiceAddressPostalZone_Buyer = AcCustomer.EInvoiceAddressPostalZone;
                // Buyer Address Postal Zone Validation : if null fill in with 'NA'
                if (string.IsNullOrEmpty(recHeader.EInvoiceAddressPostalZone_Buyer)) { recHeader.EInvoiceAddressPostalZone_Buyer = "NA"; }
                recHeader.EInvoiceAddressCityName_Buyer = AcCustomer.EInvoiceAddressCityName;
                // Buyer Address City Name Validation : if null to fill in with 'NA'
                if (string.IsNullOrEmpty(recHeader.EInvoiceAddressCityName_Buyer)) { recHeader.EInvoiceAddressCityName_Buyer = "NA"; }
                recHeader.AcEInvoiceAddressStateID_Buyer = AcCustomer.AcEInvoiceAddressStateID;
                // Buyer Address State ID Validation : if null to fill in with 17 (jabatan meneri)
                if (string.IsNullOrEmpty(recHeader.AcEInvoiceAddressStateID_Buyer)) { recHeader.AcEInvoiceAddressStateID_Buyer = "17"; }
                recHeader.AcEInvoiceAddressCountryID_Buyer = AcCustomer.AcEInvoiceAddressCountryID;
                // Buyer Address Country Validation : if null to fill in with MYS (Malaysia)
                if (string.IsNullOrEmpty(recHeader.AcEInvoiceAddressCountryID_Buyer)) { recHeader.AcEInvoiceAddressCountryID_Buyer = "MYS"; }
                recHeader.EInvoiceRegContactNumber_Buyer = AcCustomer.EInvoiceRegContactNumber;
                // Buyer Contact Number Validation : if null to fill in with'NA'
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegContactNumber_Buyer)) { recHeader.EInvoiceRegContactNumber_Buyer = "NA"; }
            }
            else
            {
                // With transaction buyer data, each field takes the request header value when it
                // is not null and the customer value otherwise. An empty string in the request
                // counts as provided and is then replaced by the default where one exists. This
                // branch also defaults IsMalaysian to Y and the registration type to NRIC, which
                // the customer branch does not.
                if (docHeader.EInvoiceRegName_Buyer != null)
                {
                    recHeader.EInvoiceRegName_Buyer = docHeader.EInvoiceRegName_Buyer;
                }
                else
                {
                    recHeader.EInvoiceRegName_Buyer = AcCustomer.EInvoiceRegName;
                }
                if (docHeader.EInvoiceRegTIN_Buyer != null)
                {
                    recHeader.EInvoiceRegTIN_Buyer = docHeader.EInvoiceRegTIN_Buyer;
                }
                else
                {
                    recHeader.EInvoiceRegTIN_Buyer = AcCustomer.EInvoiceRegTIN;
                }
                // TIN Validation : if null fill with EI00000000010
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegTIN_Buyer)) { recHeader.EInvoiceRegTIN_Buyer = "EI00000000010"; }
                if (docHeader.EInvoiceRegNumber_Buyer != null)
                {
                    recHeader.EInvoiceRegNumber_Buyer = docHeader.EInvoiceRegNumber_Buyer;
                }
                else
                {
                    recHeader.EInvoiceRegNumber_Buyer = AcCustomer.EInvoiceRegNumber;
                }
                if (docHeader.EInvoiceBuyerIsMalaysian != null)
                {
                    recHeader.EInvoiceBuyerIsMalaysian = docHeader.EInvoiceBuyerIsMalaysian;
                }
                else
                {
                    recHeader.EInvoiceBuyerIsMalaysian = AcCustomer.EInvoiceIsMalaysian;
                }
                // Buyer Is Melaysian Validation : if null to fill in with Y(Yes)
                if (string.IsNullOrEmpty(recHeader.EInvoiceBuyerIsMalaysian)) { recHeader.EInvoiceBuyerIsMalaysian = "Y"; }
                if (docHeader.EInvoiceBuyerRegType != null)
                {
                    recHeader.EInvoiceBuyerRegType = docHeader.EInvoiceBuyerRegType;
                }
                else
                {
                    recHeader.EInvoiceBuyerRegType = AcCustomer.EInvoiceRegType;
                }
                // Buyer Reg Type Validation : if null to fill in with NRIC
                if (string.IsNullOrEmpty(recHeader.EInvoiceBuyerRegType)) { recHeader.EInvoiceBuyerRegType = "NRIC"; }
                // The type-specific number set below is always copied from this general
                // registration number, never from the customer's type-specific fields as in the
                // other branch.
                if (docHeader.EInvoiceRegNumber_Buyer != null)
                {
                    recHeader.EInvoiceRegNumber_Buyer = docHeader.EInvoiceRegNumber_Buyer;
                }
                else
                {
                    recHeader.EInvoiceRegNumber_Buyer = AcCustomer.EInvoiceRegNumber;
                }
                if (recHeader.EInvoiceBuyerRegType == "NRIC")
                {
                    recHeader.EInvoiceBuyerRegNumber_NRIC = recHeader.EInvoiceRegNumber_Buyer;
                }
                else if (recHeader.EInvoiceBuyerRegType == "BRN")
                {
                    recHeader.EInvoiceBuyerRegNumber_BRN = recHeader.EInvoiceRegNumber_Buyer;
                }
                else if (recHeader.EInvoiceBuyerRegType == "PASSPORT")
                {
                    recHeader.EInvoiceBuyerRegNumber_PASSPORT = recHeader.EInvoiceRegNumber_Buyer;
                }
                else if (recHeader.EInvoiceBuyerRegType == "ARMY")
                {
                    recHeader.EInvoiceBuyerRegNumber_ARMY = recHeader.EInvoiceRegNumber_Buyer;
                }

                if (docHeader.EInvoiceRegSSTNumber_Buyer != null)
                {
                    recHeader.EInvoiceRegSSTNumber_Buyer = docHeader.EInvoiceRegSSTNumber_Buyer;
                }
                else
                {
                    recHeader.EInvoiceRegSSTNumber_Buyer = AcCustomer.EInvoiceRegSSTNumber;
                }
                // Buyer SST Number Validation : if null to fill in with 'NA'
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegSSTNumber_Buyer)) { recHeader.EInvoiceRegSSTNumber_Buyer = "NA"; }
                if (docHeader.EInvoiceRegEmail_Buyer != null)
                {
                    recHeader.EInvoiceRegEmail_Buyer = docHeader.EInvoiceRegEmail_Buyer;
                }
                else
                {
                    recHeader.EInvoiceRegEmail_Buyer = AcCustomer.EInvoiceRegEmail;
                }
                // Buyer Email Validation : if null to fill in with 'NA'
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegEmail_Buyer)) { recHeader.EInvoiceRegEmail_Buyer = "NA"; }

                if (docHeader.EInvoiceAddressLine0_Buyer != null)
                {
                    recHeader.EInvoiceAddressLine0_Buyer = docHeader.EInvoiceAddressLine0_Buyer;
                    recHeader.EInvoiceAddressLine1_Buyer = docHeader.EInvoiceAddressLine1_Buyer;
                    recHeader.EInvoiceAddressLine2_Buyer = docHeader.EInvoiceAddressLine2_Buyer;
                }
                else
                {
                    recHeader.EInvoiceAddressLine0_Buyer = AcCustomer.EInvoiceAddressLine0;
                    recHeader.EInvoiceAddressLine1_Buyer = AcCustomer.EInvoiceAddressLine1;
                    recHeader.EInvoiceAddressLine2_Buyer = AcCustomer.EInvoiceAddressLine2;
                }
                if (docHeader.EInvoiceAddressPostalZone_Buyer != null)
                {
                    recHeader.EInvoiceAddressPostalZone_Buyer = docHeader.EInvoiceAddressPostalZone_Buyer;
                }
                else
                {
                    recHeader.EInvoiceAddressPostalZone_Buyer = AcCustomer.EInvoiceAddressPostalZone;

                }
                // Buyer Address Postal Zone Validation : if null fill in with 'NA'
                if (string.IsNullOrEmpty(recHeader.EInvoiceAddressPostalZone_Buyer)) { recHeader.EInvoiceAddressPostalZone_Buyer = "NA"; }
                if (docHeader.EInvoiceAddressCityName_Buyer != null)
                {
                    recHeader.EInvoiceAddressCityName_Buyer = docHeader.EInvoiceAddressCityName_Buyer;
                }
                else
                {
                    recHeader.EInvoiceAddressCityName_Buyer = AcCustomer.EInvoiceAddressCityName;
                }
                // Buyer Address City Name Validation : if null to fill in with 'NA'
                if (string.IsNullOrEmpty(recHeader.EInvoiceAddressCityName_Buyer)) { recHeader.EInvoiceAddressCityName_Buyer = "NA"; }
                if (docHeader.AcEInvoiceAddressStateID_Buyer != null)
                {
                    recHeader.AcEInvoiceAddressStateID_Buyer = docHeader.AcEInvoiceAddressStateID_Buyer;
                }
                else
                {
                    recHeader.AcEInvoiceAddressStateID_Buyer = AcCustomer.AcEInvoiceAddressStateID;
                }
                // Buyer Address State ID Validation : if null to fill in with 17 (jabatan meneri)
                if (string.IsNullOrEmpty(recHeader.AcEInvoiceAddressStateID_Buyer)) { recHeader.AcEInvoiceAddressStateID_Buyer = "17"; }
                if (docHeader.AcEInvoiceAddressCountryID_Buyer != null)
                {
                    recHeader.AcEInvoiceAddressCountryID_Buyer = docHeader.AcEInvoiceAddressCountryID_Buyer;
                }
                else
                {
                    recHeader.AcEInvoiceAddressCountryID_Buyer = AcCustomer.AcEInvoiceAddressCountryID;
                }
                // Buyer Address Country Validation : if null to fill in with MYS (Malaysia)
                if (string.IsNullOrEmpty(recHeader.AcEInvoiceAddressCountryID_Buyer)) { recHeader.AcEInvoiceAddressCountryID_Buyer = "MYS"; }
                if (docHeader.EInvoiceRegContactNumber_Buyer != null)
                {
                    recHeader.EInvoiceRegContactNumber_Buyer = docHeader.EInvoiceRegContactNumber_Buyer;
                }
                else
                {
                    recHeader.EInvoiceRegContactNumber_Buyer = AcCustomer.EInvoiceRegContactNumber;
                }
                // Buyer Contact Number Validation : if null to fill in with 'NA'
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegContactNumber_Buyer)) { recHeader.EInvoiceRegContactNumber_Buyer = "NA"; }
            }

            // EInvoice Fields
            string EInvoiceVersion = await eInvoiceHelper.InitEInvoiceData(companySettings.AcCompanyID);
            // A null version from InitEInvoiceData falls back to 1.0.
            if (EInvoiceVersion != null)
            {
                recHeader.EInvoiceVersion = EInvoiceVersion;
            }
            else
            {
                recHeader.EInvoiceVersion = "1.0";
            }

            // The e-invoice document number is the credit note number itself.
            recHeader.EInvoiceDocumentNumber = docHeader.AcCusCreditNoteMID;
            recHeader.EInvoiceValidationUUID_Original = string.Empty;
            recHeader.EInvoiceCancelReason = string.Empty;
            recHeader.EInvoiceDate = docHeader.DocumentDate.Date;
            // The time of day comes from DateTime.Now, the server's local clock, while CreateDate
            // and EditDate use UTC plus eight hours. The two can differ when the server runs at
            // another offset.
            recHeader.EInvoiceDateTime = docHeader.DocumentDate.Date.Add(System.DateTime.Now.TimeOfDay);
            recHeader.EInvoiceIssuerDigitalSignature = string.Empty;
            // The e-invoice currency is the customer's currency at rate 1. It does not depend on
            // the document's own AcCurrencyID and CurrencyRate, which are set further down.
            recHeader.AcEInvoiceCurrencyID = AcCustomer.AcCurrencyID;
            recHeader.EInvoiceCurrencyRate = 1;
            recHeader.AcEInvoiceBillingFrequencyID = null;
            recHeader.EInvoiceBillingPeriodStartDate = null;
            recHeader.EInvoiceBillingPeriodEndDate = null;
            recHeader.AcEInvoiceItemTaxTypeID_Document ??= string.Empty;
            recHeader.EInvoiceDocumentTaxAmountPerTaxType = 0;
            recHeader.EInvoiceDocumentTotalTaxableAmountPerTaxType = 0;
            recHeader.EInvoiceDocumentTaxExemptionDetails = null;
            recHeader.EInvoiceDocumentAmountExemptedFromTax = 0;
            // Total discount adds the two discount sums. Two lines with ItemDiscountAmount 3 and 2
            // and ItemDiscountAmountWithoutGST 2.7 and 1.8 give 5 + 4.5 = 9.5.
            recHeader.EInvoiceTotalDiscountValue = docDetails.Sum(x => x.ItemDiscountAmountWithoutGST) + docDetails.Sum(x => x.ItemDiscountAmount);
            recHeader.EInvoiceRoundingAmount = docHeader.DocumentCentBalance;
            recHeader.EInvoiceTotalFeeChargeAmount = 0;
            // Tax, net, including-tax and payable totals are plain sums of the line values the
            // caller supplied. Nothing is recomputed from prices or tax rates here.
            recHeader.EInvoiceTotalTaxAmount = docDetails.Sum(x => x.ItemGSTAmount);
            recHeader.EInvoiceTotalNetAmount = docDetails.Sum(x => x.ItemTotalPrice);
            // The excluding-tax total subtracts line discounts from the without-GST line totals.
            // Line totals 100 and 50 with discounts 10 and 5 give 150 - 15 = 135.
            recHeader.EInvoiceTotalExcludingTax = docDetails.Sum(x => x.ItemTotalPriceWithoutGST) - docDetails.Sum(x => x.ItemDiscountAmount);
            recHeader.EInvoiceTotalIncludingTax = docDetails.Sum(x => x.ItemTotalPrice);
            recHeader.EInvoiceTotalPayableAmount = docDetails.Sum(x => x.ItemTotalPrice);
            recHeader.AcEInvoicePaymentModeID = null;
            recHeader.EInvoiceSupplierBankAccountNumber = null;
            recHeader.EInvoicePaymentTerms = null;
            recHeader.EInvoicePrePaymentAmount = 0.0m;
            recHeader.EInvoicePrePaymentDate = null;
            recHeader.EInvoicePrePaymentDateTime = null;
            recHeader.EInvoicePrePaymentReferenceNumber = null;
            recHeader.EInvoiceBillReferenceNumber = null;
            recHeader.EInvoiceIsShippingRecipientApplicable = "N";
            recHeader.EInvoiceIsBillingSameAsShipping = "Y";
            recHeader.EInvoiceShippingRecipientName = null;
            recHeader.EInvoiceShippingRecipientAddressLine0 = null;
            recHeader.EInvoiceShippingRecipientAddressLine1 = null;
            recHeader.EInvoiceShippingRecipientAddressLine2 = null;
            recHeader.EInvoiceShippingRecipientAddressPostalZone = null;
            recHeader.EInvoiceShippingRecipientAddressCityName = null;
            recHeader.AcEInvoiceAddressStateID_ShippingRecipient = null;
            recHeader.AcEInvoiceAddressCountryID_ShippingRecipient = null;
            recHeader.EInvoiceShippingRecipientTIN = null;
            recHeader.EInvoiceShippingRecipientRegNumber = null;
            recHeader.EInvoiceShippingRecipientIsMalaysian = "Y";
            recHeader.EInvoiceShippingRecipientRegType = "BRN";
            recHeader.EInvoiceShippingRecipientRegNumber_NRIC = null;
            recHeader.EInvoiceShippingRecipientRegNumber_PASSPORT = null;
            recHeader.EInvoiceShippingRecipientRegNumber_BRN = null;
            recHeader.EInvoiceShippingRecipientRegNumber_ARMY = null;
            recHeader.EInvoiceCustomsFormReferenceNumber = null;
            recHeader.EInvoiceIncoterms = null;
            recHeader.EInvoiceFreeTradeAgreement = null;
            recHeader.EInvoiceAuthorisationNumberForCertifiedExporter = null;
            recHeader.EInvoiceCustomsFormNo2ReferenceNumber = null;
            recHeader.EInvoiceAdditionalDiscountAmount = 0.0m;
            recHeader.EInvoiceAdditionalFeeAmount = 0.0m;
            recHeader.EInvoiceOtherChargesIsEnabled = "N";
            recHeader.EInvoiceOtherChargesAmount = 0.0m;
            recHeader.EInvoiceOtherChargesReason = null;

            // E-Invoice CreditNote
            if (recHeader.AcEInvoiceDocumentTypeID == "02")
            {
                // This applies only to type 02 documents. Every line must carry the same
                // MatchDocumentNo as the first line, otherwise the error string is returned and
                // nothing is inserted. An empty detail list makes docDetails[0] throw, and
                // CreateCreditNote reports that at the Prepare master record step.
                if (docDetails.Where(d => d.MatchDocumentNo != docDetails[0].MatchDocumentNo).Any())
                {
                    return "E-Invoice Credit Note document only allowed 1 matching document";
                }
                recHeader.EInvoiceMatchType = docDetails[0].MatchType;
                recHeader.EInvoiceMatchDocumentNo = docDetails[0].MatchDocumentNo;
                recHeader.EInvoiceMatchReferenceNumber = docDetails[0].MatchDocumentNo;
                // This replaces the empty EInvoiceValidationUUID_Original set earlier, using the
                // first line's match type and number. For other document types it stays empty.
                recHeader.EInvoiceValidationUUID_Original = await eInvoiceHelper.GetEInvoiceValidationUUID_ByDocumentNumber(docDetails[0].MatchType, docDetails[0].MatchDocumentNo);
            }

            recHeader.AcAccountDepartmentID = cs.AcAccountDepartmentID;
            recHeader.AcAccountJobID = cs.AcAccountJobID;
            recHeader.AcCompanyID = companyId;
            recHeader.AccountNoDiscount = cs.AccountNoSalesDiscount;
            recHeader.AccountNoTax = cs.AccountNoSalesTax;
            recHeader.AccountNoTrade = cs.AccountNoTradeDebtorControl;
            recHeader.AcCountryID = "";
            // Currency and Term
            recHeader.AcCurrencyID = docHeader.AcCurrencyID ?? cust.CurrencyInfo.CurrencyID;
            recHeader.AcCusCreditNoteMID = docHeader.AcCusCreditNoteMID;
            recHeader.AcCustomerID = docHeader.AcCustomerID;
            recHeader.AcLocationID = docHeader.AcLocationID;
            recHeader.AcSalesmanID = !string.IsNullOrEmpty(docHeader.AcSalesmanID) ? docHeader.AcSalesmanID : cust.AcSalesmanID;
            recHeader.AcTermID = docHeader.AcTermID ?? cust.TermInfo.ID;
            recHeader.CreateBy = docHeader.CreateBy;
            // CreateDate and EditDate are UTC shifted by a fixed eight hours, not the server's
            // local time.
            recHeader.CreateDate = (DateTime.UtcNow).AddHours(8);
            recHeader.CurrencyRate = docHeader.CurrencyRate;

            // Financial amounts - using calculated totals
            recHeader.DocumentItemGrossTotal = docDetails.Sum(x => x.ItemGrossTotal);
            // Net, item total and final amounts are all the same sum of ItemTotalPrice. Only the
            // cent balances come from the header rather than from the lines.
            recHeader.DocumentItemDiscountTotal = docDetails.Sum(x => x.ItemDiscountAmount);
            recHeader.DocumentItemTotalPrice = docDetails.Sum(x => x.ItemTotalPrice);
            recHeader.DocumentNetAmount = docDetails.Sum(x => x.ItemTotalPrice);
            recHeader.DocumentCentBalance = docHeader.DocumentCentBalance;
            recHeader.DocumentFinalAmount = docDetails.Sum(x => x.ItemTotalPrice);
            recHeader.DocumentDate = docHeader.DocumentDate.Date;

            // GST and discount amounts
            recHeader.DocumentDiscountAmount = docDetails.Sum(x => x.ItemDiscountAmount);
            recHeader.DocumentDiscountType = docDetails.Sum(x => x.ItemDiscountAmount);

            // GST amounts
            recHeader.DocumentItemDiscountAmountWithGST = docDetails.Sum(x => x.ItemDiscountAmountWithGST);
            recHeader.DocumentItemDiscountAmountWithoutGST = docDetails.Sum(x => x.ItemDiscountAmountWithoutGST);
            recHeader.DocumentItemGrossTotalWithGST = docDetails.Sum(x => x.ItemGrossTotalWithGST);
            recHeader.DocumentItemGrossTotalWithoutGST = docDetails.Sum(x => x.ItemGrossTotalWithoutGST);
            recHeader.DocumentItemGSTAmount = docDetails.Sum(x => x.ItemGSTAmount);
            recHeader.DocumentItemLocalGSTAmount = docDetails.Sum(x => x.ItemLocalGSTAmount);
            recHeader.DocumentItemTotalPriceWithGST = docDetails.Sum(x => x.ItemTotalPriceWithGST);
            recHeader.DocumentItemTotalPriceWithoutGST = docDetails.Sum(x => x.ItemTotalPriceWithoutGST);

            // Local amounts
            recHeader.DocumentLocalCentBalance = docHeader.DocumentLocalCentBalance;
            // Local-currency totals mirror the foreign ones using the lines' local amounts. Both
            // the final and the net local amount equal the sum of ItemLocalTotalPrice.
            recHeader.DocumentLocalDiscountAmount = docDetails.Sum(x => x.ItemLocalDiscountAmount);
            recHeader.DocumentLocalFinalAmount = docDetails.Sum(x => x.ItemLocalTotalPrice);
            recHeader.DocumentLocalItemDiscountTotalWithGST = docDetails.Sum(x => x.ItemLocalDiscountAmountWithGST);
            recHeader.DocumentLocalItemDiscountTotalWithoutGST = docDetails.Sum(x => x.ItemLocalDiscountAmountWithoutGST);
            recHeader.DocumentLocalItemGrossTotal = docDetails.Sum(x => x.ItemLocalGrossTotal);
            recHeader.DocumentLocalItemGrossTotalWithGST = docDetails.Sum(x => x.ItemLocalGrossTotalWithGST);
            recHeader.DocumentLocalItemGrossTotalWithoutGST = docDetails.Sum(x => x.ItemLocalGrossTotalWithoutGST);
            recHeader.DocumentLocalItemTotalPrice = docDetails.Sum(x => x.ItemLocalTotalPrice);
            recHeader.DocumentLocalNetAmount = docDetails.Sum(x => x.ItemLocalTotalPrice);

            // Remarks and other fields
            recHeader.DocumentNote = "";
            // Optional text fields are turned from null into empty strings before insertion.
            recHeader.DocumentRemark = docHeader.DocumentRemark ?? "";
            recHeader.DocumentYourReference = docHeader.DocumentYourReference ?? "";
            recHeader.EditBy = docHeader.CreateBy;
            recHeader.EditDate = (DateTime.UtcNow).AddHours(8);
            recHeader.ExportDeclarationNumber = "";
            recHeader.ExtraRemark1 = "";
            recHeader.ExtraRemark2 = "";
            recHeader.ExtraRemark3 = "";
            recHeader.ExtraRemark4 = "";
            recHeader.IsCancel = "N";
            recHeader.IsEnableGST = docHeader.IsEnableGST;
            recHeader.IsEnableSLT = docHeader.IsEnableSLT;
            recHeader.IsEnableSVT = docHeader.IsEnableSVT;
            recHeader.IsRoundCent = docHeader.IsRoundCent;
            recHeader.RefDocumentNo = docHeader.RefDocumentNo ?? "";

            // Address information
            recHeader.ShipToAddress1 = docHeader.AddressInfo?.ShipToAddress1 ?? "";
            // AddressInfo may be null. The null-conditional access then gives empty strings for
            // every ship-to field.
            recHeader.ShipToAddress2 = docHeader.AddressInfo?.ShipToAddress2 ?? "";
            recHeader.ShipToAddress3 = docHeader.AddressInfo?.ShipToAddress3 ?? "";
            recHeader.ShipToAddress4 = docHeader.AddressInfo?.ShipToAddress4 ?? "";
            recHeader.ShipToAttention = docHeader.AddressInfo?.ShipToAttention ?? "";
            recHeader.ShipToContact1 = docHeader.AddressInfo?.ShipToContact1 ?? "";
            recHeader.ShipToContact2 = docHeader.AddressInfo?.ShipToContact2 ?? "";
            recHeader.ShipToFax = docHeader.AddressInfo?.ShipToFax ?? "";
            recHeader.ShipToPhone1 = docHeader.AddressInfo?.ShipToPhone1 ?? "";
            recHeader.ShipToPhone2 = docHeader.AddressInfo?.ShipToPhone2 ?? "";
            recHeader.ShipToRemark = "";
            recHeader.ShipToShipVia = "";
            recHeader.SSTExemptionCertNumber = "";
            recHeader.Stamp = 0;
            // The record is returned as object. CreateCreditNote passes it straight to
            // InsertMasterRecord, where Dapper fills the parameters from its properties by name.
            return recHeader;
        }

        /// <summary>
        /// Inserts the master row with Dapper, binding each @ parameter to the property of the same
        /// name on masterRecord. The column list and the VALUES list must stay in the same order,
        /// and every parameter needs a matching property. The catch only rethrows, so failures
        /// reach CreateCreditNote's catch, which adds the step name.
        /// </summary>
        private async Task InsertMasterRecord(SqlConnection connection, SqlTransaction transaction, object masterRecord)
        {
            try
            {
                string sql = @"
            INSERT INTO AcCusCreditNoteM (
                AcAccountDepartmentID, AcAccountJobID, AcCompanyID, AccountNoDiscount, AccountNoTax, AccountNoTrade,
                AcCountryID, AcCurrencyID, AcCusCreditNoteMID, AcCustomerID, AcLocationID, AcSalesmanID, AcTermID,
                CreateBy, CreateDate, CurrencyRate, DocumentItemGrossTotal, DocumentItemDiscountTotal, DocumentItemTotalPrice,
                DocumentNetAmount, DocumentCentBalance, DocumentFinalAmount, DocumentDate, DocumentDiscountAmount,
                DocumentDiscountType, DocumentItemDiscountAmountWithGST, DocumentItemDiscountAmountWithoutGST,
                DocumentItemGrossTotalWithGST, DocumentItemGrossTotalWithoutGST, DocumentItemGSTAmount, DocumentItemLocalGSTAmount,
                DocumentItemTotalPriceWithGST, DocumentItemTotalPriceWithoutGST, DocumentLocalCentBalance, DocumentLocalDiscountAmount,
                DocumentLocalFinalAmount, DocumentLocalItemDiscountTotalWithGST, DocumentLocalItemDiscountTotalWithoutGST,
                DocumentLocalItemGrossTotal, DocumentLocalItemGrossTotalWithGST, DocumentLocalItemGrossTotalWithoutGST,
                DocumentLocalItemTotalPrice, DocumentLocalNetAmount, DocumentNote, DocumentRemark, DocumentYourReference,
                EditBy, EditDate, ExportDeclarationNumber, ExtraRemark1, ExtraRemark2, ExtraRemark3, ExtraRemark4,
                IsCancel, IsEnableGST, IsEnableSLT, IsEnableSVT, IsRoundCent, RefDocumentNo,
                ShipToAddress1, ShipToAddress2, ShipToAddress3, ShipToAddress4, ShipToAttention, ShipToContact1,
                ShipToContact2, ShipToFax, ShipToPhone1, ShipToPhone2, ShipToRemark, ShipToShipVia, SSTExemptionCertNumber,EInvoiceRegName_Buyer,
                EInvoiceRegTIN_Buyer, EInvoiceBuyerIsMalaysian, EInvoiceBuyerRegType, AcEInvoiceDocumentFlowID,
                EInvoiceRegNumber_Buyer, EInvoiceBuyerRegNumber_NRIC, EInvoiceBuyerRegNumber_BRN, EInvoiceBuyerRegNumber_PASSPORT,
                EInvoiceBuyerRegNumber_ARMY, EInvoiceRegSSTNumber_Buyer, EInvoiceRegEmail_Buyer, EInvoiceAddressLine0_Buyer, EInvoiceAddressLine1_Buyer,
                EInvoiceAddressLine2_Buyer, EInvoiceAddressPostalZone_Buyer, EInvoiceAddressCityName_Buyer, AcEInvoiceAddressStateID_Buyer, 
                AcEInvoiceAddressCountryID_Buyer, EInvoiceRegContactNumber_Buyer, EInvoiceVersion, EInvoiceDocumentNumber, EInvoiceValidationUUID_Original, 
                EInvoiceCancelReason, EInvoiceDate, EInvoiceDateTime, EInvoiceIssuerDigitalSignature, AcEInvoiceCurrencyID,
                EInvoiceCurrencyRate, AcEInvoiceBillingFrequencyID, EInvoiceBillingPeriodStartDate, EInvoiceBillingPeriodEndDate,
                AcEInvoiceItemTaxTypeID_Document, EInvoiceDocumentTaxAmountPerTaxType, EInvoiceDocumentTotalTaxableAmountPerTaxType, EInvoiceDocumentTaxExemptionDetails,
                EInvoiceDocumentAmountExemptedFromTax, EInvoiceTotalDiscountValue, EInvoiceRoundingAmount, EInvoiceTotalFeeChargeAmount, EInvoiceTotalTaxAmount,
                EInvoiceTotalNetAmount, EInvoiceTotalExcludingTax, EInvoiceTotalIncludingTax, EInvoiceTotalPayableAmount, AcEInvoicePaymentModeID,
                EInvoiceSupplierBankAccountNumber, EInvoicePaymentTerms, EInvoicePrePaymentAmount, EInvoicePrePaymentDate, EInvoicePrePaymentDateTime,
                EInvoicePrePaymentReferenceNumber, EInvoiceBillReferenceNumber, EInvoiceIsShippingRecipientApplicable, EInvoiceIsBillingSameAsShipping,
                EInvoiceShippingRecipientName, EInvoiceShippingRecipientAddressLine0, EInvoiceShippingRecipientAddressLine1, EInvoiceShippingRecipientAddressLine2,
                EInvoiceShippingRecipientAddressPostalZone, EInvoiceShippingRecipientAddressCityName, AcEInvoiceAddressStateID_ShippingRecipient, AcEInvoiceAddressCountryID_ShippingRecipient,
                EInvoiceShippingRecipientTIN, EInvoiceShippingRecipientRegNumber, EInvoiceShippingRecipientIsMalaysian, EInvoiceShippingRecipientRegType,
                EInvoiceShippingRecipientRegNumber_NRIC, EInvoiceShippingRecipientRegNumber_PASSPORT, EInvoiceShippingRecipientRegNumber_BRN,
                EInvoiceShippingRecipientRegNumber_ARMY, EInvoiceCustomsFormReferenceNumber, EInvoiceIncoterms, EInvoiceFreeTradeAgreement,
                EInvoiceAuthorisationNumberForCertifiedExporter, EInvoiceCustomsFormNo2ReferenceNumber, EInvoiceAdditionalDiscountAmount, 
                AcEInvoiceDocumentTypeID,
                EInvoiceAdditionalFeeAmount, EInvoiceOtherChargesIsEnabled, EInvoiceOtherChargesAmount, EInvoiceOtherChargesReason, Stamp
            ) VALUES (
                @AcAccountDepartmentID, @AcAccountJobID, @AcCompanyID, @AccountNoDiscount, @AccountNoTax, @AccountNoTrade,
                @AcCountryID, @AcCurrencyID, @AcCusCreditNoteMID, @AcCustomerID, @AcLocationID, @AcSalesmanID, @AcTermID,
                @CreateBy, @CreateDate, @CurrencyRate, @DocumentItemGrossTotal, @DocumentItemDiscountTotal, @DocumentItemTotalPrice,
                @DocumentNetAmount, @DocumentCentBalance, @DocumentFinalAmount, @DocumentDate, @DocumentDiscountAmount,
                @DocumentDiscountType, @DocumentItemDiscountAmountWithGST, @DocumentItemDiscountAmountWithoutGST,
                @DocumentItemGrossTotalWithGST, @DocumentItemGrossTotalWithoutGST, @DocumentItemGSTAmount, @DocumentItemLocalGSTAmount,
                @DocumentItemTotalPriceWithGST, @DocumentItemTotalPriceWithoutGST, @DocumentLocalCentBalance, @DocumentLocalDiscountAmount,
                @DocumentLocalFinalAmount, @DocumentLocalItemDiscountTotalWithGST, @DocumentLocalItemDiscountTotalWithoutGST,
                @DocumentLocalItemGrossTotal, @DocumentLocalItemGrossTotalWithGST, @DocumentLocalItemGrossTotalWithoutGST,
                @DocumentLocalItemTotalPrice, @DocumentLocalNetAmount, @DocumentNote, @DocumentRemark, @DocumentYourReference,
                @EditBy, @EditDate, @ExportDeclarationNumber, @ExtraRemark1, @ExtraRemark2, @ExtraRemark3, @ExtraRemark4,
                @IsCancel, @IsEnableGST, @IsEnableSLT, @IsEnableSVT, @IsRoundCent, @RefDocumentNo,
                @ShipToAddress1, @ShipToAddress2, @ShipToAddress3, @ShipToAddress4, @ShipToAttention, @ShipToContact1,
                @ShipToContact2, @ShipToFax, @ShipToPhone1, @ShipToPhone2, @ShipToRemark, @ShipToShipVia, @SSTExemptionCertNumber, @EInvoiceRegName_Buyer,
                @EInvoiceRegTIN_Buyer, @EInvoiceBuyerIsMalaysian, @EInvoiceBuyerRegType, @AcEInvoiceDocumentFlowID,
                @EInvoiceRegNumber_Buyer, @EInvoiceBuyerRegNumber_NRIC, @EInvoiceBuyerRegNumber_BRN, @EInvoiceBuyerRegNumber_PASSPORT,
                @EInvoiceBuyerRegNumber_ARMY, @EInvoiceRegSSTNumber_Buyer, @EInvoiceRegEmail_Buyer, @EInvoiceAddressLine0_Buyer, @EInvoiceAddressLine1_Buyer,
                @EInvoiceAddressLine2_Buyer, @EInvoiceAddressPostalZone_Buyer, @EInvoiceAddressCityName_Buyer, @AcEInvoiceAddressStateID_Buyer, 
                @AcEInvoiceAddressCountryID_Buyer, @EInvoiceRegContactNumber_Buyer, @EInvoiceVersion, @EInvoiceDocumentNumber, @EInvoiceValidationUUID_Original, 
                @EInvoiceCancelReason, @EInvoiceDate, @EInvoiceDateTime, @EInvoiceIssuerDigitalSignature, @AcEInvoiceCurrencyID,
                @EInvoiceCurrencyRate, @AcEInvoiceBillingFrequencyID, @EInvoiceBillingPeriodStartDate, @EInvoiceBillingPeriodEndDate,
                @AcEInvoiceItemTaxTypeID_Document, @EInvoiceDocumentTaxAmountPerTaxType, @EInvoiceDocumentTotalTaxableAmountPerTaxType, @EInvoiceDocumentTaxExemptionDetails,
                @EInvoiceDocumentAmountExemptedFromTax, @EInvoiceTotalDiscountValue, @EInvoiceRoundingAmount, @EInvoiceTotalFeeChargeAmount, @EInvoiceTotalTaxAmount,
                @EInvoiceTotalNetAmount, @EInvoiceTotalExcludingTax, @EInvoiceTotalIncludingTax, @EInvoiceTotalPayableAmount, @AcEInvoicePaymentModeID,
                @EInvoiceSupplierBankAccountNumber, @EInvoicePaymentTerms, @EInvoicePrePaymentAmount, @EInvoicePrePaymentDate, @EInvoicePrePaymentDateTime,
                @EInvoicePrePaymentReferenceNumber, @EInvoiceBillReferenceNumber, @EInvoiceIsShippingRecipientApplicable, @EInvoiceIsBillingSameAsShipping,
                @EInvoiceShippingRecipientName, @EInvoiceShippingRecipientAddressLine0, @EInvoiceShippingRecipientAddressLine1, @EInvoiceShippingRecipientAddressLine2,
                @EInvoiceShippingRecipientAddressPostalZone, @EInvoiceShippingRecipientAddressCityName, @AcEInvoiceAddressStateID_ShippingRecipient, @AcEInvoiceAddressCountryID_ShippingRecipient,
                @EInvoiceShippingRecipientTIN, @EInvoiceShippingRecipientRegNumber, @EInvoiceShippingRecipientIsMalaysian, @EInvoiceShippingRecipientRegType,
                @EInvoiceShippingRecipientRegNumber_NRIC, @EInvoiceShippingRecipientRegNumber_PASSPORT, @EInvoiceShippingRecipientRegNumber_BRN,
                @EInvoiceShippingRecipientRegNumber_ARMY, @EInvoiceCustomsFormReferenceNumber, @EInvoiceIncoterms, @EInvoiceFreeTradeAgreement,
                @EInvoiceAuthorisationNumberForCertifiedExporter, @EInvoiceCustomsFormNo2ReferenceNumber, @EInvoiceAdditionalDiscountAmount, 
                @AcEInvoiceDocumentTypeID,
                @EInvoiceAdditionalFeeAmount, @EInvoiceOtherChargesIsEnabled, @EInvoiceOtherChargesAmount, @EInvoiceOtherChargesReason, @Stamp
            )";

                // The insert runs within the handler's transaction, so the row is undone if any
                // later step fails.
                await connection.ExecuteAsync(sql, masterRecord, transaction);
            }
            catch (Exception)
            {

                throw;
            }
        }


        /// <summary>
        /// Builds one AcCusCreditNoteD per request line, in request order, after validating
        /// matching data. It returns at the first invalid line with ErrorInPreparationOfDetail set,
        /// so no detail row is inserted when any line fails. It also sets null remark and matching
        /// fields on the request lines themselves.
        /// </summary>
        private async Task<PrepareDetailRecords> PrepareDetailRecords(SqlConnection connection, SqlTransaction transaction, List<CreditNoteDetail> docDetails, string CreditNoteId, string companyId, CompanySystemSetting companySettings, string CreateBy)
        {
            PrepareDetailRecords prepareDetail = new PrepareDetailRecords();
            prepareDetail.CusCreditNoteDetails=new List<AcCusCreditNoteD>();  
            // Item numbers start at 1 and go up by one per line in request order.
            int itemNo = 1;

            // The stock view lookup is per line and per company. NULLIF turns blank account
            // numbers into NULL, so the fallback picks the company account for both null and blank
            // stock accounts. A quantity of zero or more picks the sales account, and a negative
            // one picks the sales return account. For example, quantity -2 with a blank stock
            // return account gives the company AccountNoSalesReturn. A line's own AccountNo, when
            // not null, overrides both.
            foreach (var detail in docDetails)
            {
                // Get stock details for account information
                var stockInfo = await connection.QueryFirstOrDefaultAsync(
                    "SELECT AcStockID, AcStockUOMID, StockBarcode, NULLIF(AccountNoSales,'') AS AccountNoSales, NULLIF(AccountNoSalesReturn,'') AS AccountNoSalesReturn, AcEInvoiceItemTaxTypeID, " +
                    "AcEInvoiceItemClassificationID FROM Acvw_AcStockCompany WHERE AcCompanyID = @AcCompanyID " +
                    "AND AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID",
                    new { AcCompanyID = companyId, AcStockID = detail.AcStockID, AcStockUOMID = detail.AcStockUOMID }, transaction);

                // Determine account numbers based on quantity
                var accountNoItem = detail.ItemQuantity >= 0
                    ? stockInfo?.AccountNoSales ?? companySettings.AccountNoSales
                    : stockInfo?.AccountNoSalesReturn ?? companySettings.AccountNoSalesReturn;

                //Null calues fix
                if (CollectionUtilities.IsNullOrEmpty(detail.ItemRemark1))
                {
                    detail.ItemRemark1 = "";
                }
                // Null matching fields become N and empty strings on the caller's detail objects.
                // As a result, the matching check below skips validation only when MatchIsActive
                // was sent as an empty string.
                if (detail.MatchIsActive == null) { detail.MatchIsActive = "N"; }

                if (detail.MatchType == null) { detail.MatchType = ""; }
                if (detail.MatchDocumentNo == null) { detail.MatchDocumentNo = ""; }


                // Matching validation
                if (!string.IsNullOrEmpty(detail.MatchIsActive))
                {
                    // Any value other than Y or N, such as a lowercase y, fails the whole
                    // preparation and reports the line's stock and UOM.
                    if (detail.MatchIsActive != "Y" && detail.MatchIsActive != "N")
                    {
                      prepareDetail.ErrorInPreparationOfDetail=  $"MatchIsActive value provided must be Y/N. Stock ID: {detail.AcStockID}; UOM ID {detail.AcStockUOMID}";
                        return prepareDetail;
                    }

                    // For active matching, the stored procedure returns the matching data for the
                    // referenced document line. No rows at all means the match document does not
                    // exist. Rows that include none with the same document number, stock, UOM and
                    // item number raise no error, and the line is accepted.
                    if (detail.MatchIsActive == "Y")
                    {
                        // Validate matching quantity
                        var docStockMatchInfo = await connection.QueryAsync<DocumentStockMatchInfo>(
                            @"EXEC dbo.pfGetDocumentStockMatchInfo @MatchType, @MatchDocumentNo, @MatchItemNo",
                            new { detail.MatchType, detail.MatchDocumentNo, detail.MatchItemNo }, transaction);

                        if (docStockMatchInfo.Any())
                        {
                            var docStockMatchDetail = docStockMatchInfo
                                .Where(d => d.DocumentNo == detail.MatchDocumentNo &&
                                           d.AcStockID == detail.AcStockID &&
                                           d.AcStockUOMID == detail.AcStockUOMID &&
                                           d.ItemNo == detail.MatchItemNo)
                                .FirstOrDefault();

                            if (docStockMatchDetail != null)
                            {
                                // Overmatch check: with 3 available and a requested quantity of 5,
                                // the line fails, while a quantity equal to the balance is
                                // allowed. Both quantities in the message are formatted with four
                                // decimals.
                                if (docStockMatchDetail.ItemBalanceQuantity < detail.ItemQuantity)
                                {
                                    prepareDetail.ErrorInPreparationOfDetail = $"Quantity overmatched. Stock ID: {detail.AcStockID}; UOM ID {detail.AcStockUOMID}. " +
                                        $"Quantity: {detail.ItemQuantity:n4}; Quantity Available for Matching: {docStockMatchDetail.ItemBalanceQuantity:n4}";
                                    return prepareDetail;
                                }
                            }
                        }
                        else
                        {
                            // This branch returns at once, so the lines after this one are neither
                            // checked nor built.
                            prepareDetail.ErrorInPreparationOfDetail = $"Match document not exists. Stock ID: {detail.AcStockID}; UOM ID {detail.AcStockUOMID}. " +
                                $"Quantity: {detail.ItemQuantity:n4}. Match Document Type: {detail.MatchType}; Match Document Number {detail.MatchDocumentNo}";
                            return prepareDetail;
                        }
                    }
                }

                // Each detail row gets a new GUID as its ID, and the header ID links it to the
                // master row inserted earlier. All unit price variants receive the same
                // ItemUnitPrice, and the e-invoice tax rate and amount are fixed at zero. The
                // description keeps at most 300 characters of ItemRemark1, and the measurement
                // keeps at most 5 characters of the UOM. Tax type and classification prefer the
                // stock view, then the line, then fixed defaults. For example, the subtotal for
                // price 12.50 and quantity 4 is 50.
                var detailRecord = new AcCusCreditNoteD
                {
                    // Identification
                    AcCusCreditNoteDID = Guid.NewGuid().ToString(),
                    AcCusCreditNoteMID = CreditNoteId,
                    ItemNo = itemNo++,
                    ItemDisplaySeq = itemNo,  
                    AcCompanyID = companyId,

                    // Item Details (Legacy Fields)
                    AcStockID = detail.AcStockID,
                    AcStockUOMID = detail.AcStockUOMID,
                    ItemUnitPrice = detail.ItemUnitPrice,
                    ItemQuantity = detail.ItemQuantity,
                    ItemGrossTotal = detail.ItemGrossTotal,
                    ItemDiscountType = detail.ItemDiscountType,
                    ItemDiscountAmount = detail.ItemDiscountAmount,
                    ItemTotalPrice = detail.ItemTotalPrice,
                    ItemCurrencyRate = detail.ItemCurrencyRate,
                    ItemLocalGrossTotal = detail.ItemLocalGrossTotal,
                    ItemLocalDiscountAmount = detail.ItemLocalDiscountAmount,
                    ItemLocalTotalPrice = detail.ItemLocalTotalPrice,

                    // Descriptions and Remarks
                    ItemRemark1 = detail.ItemRemark1 ?? "",
                    ItemRemark2 = "",

                    // Stock Matching
                    MatchIsActive = detail.MatchIsActive ?? "N",
                    MatchType = detail.MatchType,
                    MatchDocumentNo = detail.MatchDocumentNo,
                    MatchItemNo = detail.MatchItemNo,

                    // Audit
                    CreateBy = CreateBy,
                    CreateDate =(DateTime.UtcNow).AddHours(8),
                    EditBy = CreateBy,
                    EditDate = (DateTime.UtcNow).AddHours(8),
                    Stamp = 0,

                    // GST/Tax Fields
                    AcTaxID = detail.AcTaxID,
                    ItemIsGSTInclusive = detail.ItemIsGSTInclusive,
                    ItemIsCapitalGoods = "N",
                    ItemGSTPercent = (decimal)detail.TaxPercent,


                    // New GST Fields
                    ItemUnitPriceInput = detail.ItemUnitPrice,
                    ItemUnitPriceWithGST = detail.ItemUnitPrice,
                    ItemUnitPriceWithoutGST = detail.ItemUnitPrice,
                    ItemGrossTotalWithGST = detail.ItemGrossTotalWithGST,
                    ItemGrossTotalWithoutGST = detail.ItemGrossTotalWithoutGST,
                    ItemDiscountAmountWithGST = detail.ItemDiscountAmountWithGST,
                    ItemDiscountAmountWithoutGST = detail.ItemDiscountAmountWithoutGST,
                    ItemTotalPriceWithGST = detail.ItemTotalPriceWithGST,
                    ItemTotalPriceWithoutGST = detail.ItemTotalPriceWithoutGST,
                    ItemGSTAmount = detail.ItemGSTAmount,
                    ItemLocalGSTAmount = detail.ItemLocalGSTAmount,
                    ItemLocalGrossTotalWithGST = detail.ItemLocalGrossTotalWithGST,
                    ItemLocalGrossTotalWithoutGST = detail.ItemLocalGrossTotalWithoutGST,
                    ItemLocalDiscountAmountWithGST = detail.ItemLocalDiscountAmountWithGST,
                    ItemLocalDiscountAmountWithoutGST = detail.ItemLocalDiscountAmountWithoutGST,
                    ItemLocalTotalPriceWithGST = detail.ItemLocalTotalPriceWithGST,
                    ItemLocalTotalPriceWithoutGST = detail.ItemLocalTotalPriceWithoutGST,

                    // Account Information
                    AccountNoItem = detail.AccountNo ?? (string)accountNoItem,
                    AccountNoGST = companySettings.AccountNoGSTOutputControl,
                    AcAccountDepartmentID = companySettings.AcAccountDepartmentID,
                    AcAccountJobID = companySettings.AcAccountJobID,
                    AcTariffID = "",

                    // Additional Fields
                    StockBarcode = detail.StockBarcode ?? stockInfo?.StockBarcode ?? "",
                    ItemRemark3 = "",

                    // E-Invoice Detail Fields - Using available calculated values and stock defaults
                    EInvoiceItemDescription = detail.ItemRemark1.Length <= 300 ? detail.ItemRemark1 : detail.ItemRemark1.Substring(0, 300),
                    EInvoiceItemUnitPrice = detail.ItemUnitPrice,
                    EInvoiceItemTaxRate = 0.0m,
                    EInvoiceItemTaxAmount = 0.0m,
                    EInvoiceItemSubTotal = detail.ItemUnitPrice * detail.ItemQuantity,
                    EInvoiceItemTotalExcludingTax = detail.ItemTotalPrice,
                    EInvoiceItemQuantity = detail.ItemQuantity,
                    EInvoiceItemMeasurement = detail.AcStockUOMID.Length <= 5 ? detail.AcStockUOMID : detail.AcStockUOMID.Substring(0, 5),
                    EInvoiceItemDiscountAmount = detail.ItemDiscountAmount,
                    AcEInvoiceItemTaxTypeID = stockInfo?.AcEInvoiceItemTaxTypeID ?? detail?.AcEInvoiceItemTaxTypeID ?? "06",
                    AcEInvoiceItemClassificationID = stockInfo?.AcEInvoiceItemClassificationID ?? detail?.AcEInvoiceItemClassificationID ?? "022",
                };
                prepareDetail.CusCreditNoteDetails.Add(detailRecord);

                
            }
            // Rows are only collected here, so the caller inserts them after every line has
            // passed.
            return prepareDetail;
        }


        /// <summary>
        /// Inserts one detail row with Dapper, binding parameters by property name as
        /// InsertMasterRecord does. The rethrow lets CreateCreditNote report the failure with its
        /// current step.
        /// </summary>
        private async Task InsertDetailRecord(SqlConnection connection, SqlTransaction transaction, object detailRecord)
        {
            try
            {
                string sql = @"
            INSERT INTO AcCusCreditNoteD (
                AcCusCreditNoteDID, AcCusCreditNoteMID, ItemNo, ItemDisplaySeq, AcCompanyID, AcStockID, AcStockUOMID,
                ItemUnitPrice, ItemQuantity, ItemGrossTotal, ItemDiscountType, ItemDiscountAmount, ItemTotalPrice,
                ItemCurrencyRate, ItemLocalGrossTotal, ItemLocalDiscountAmount, ItemLocalTotalPrice, ItemRemark1, ItemRemark2,
                MatchIsActive, MatchType, MatchDocumentNo, MatchItemNo, CreateBy, CreateDate, EditBy, EditDate, Stamp,
                AcTaxID, ItemIsGSTInclusive, ItemIsCapitalGoods, ItemGSTPercent, ItemUnitPriceInput, ItemUnitPriceWithGST,
                ItemUnitPriceWithoutGST, ItemGrossTotalWithGST, ItemGrossTotalWithoutGST, ItemDiscountAmountWithGST,
                ItemDiscountAmountWithoutGST, ItemTotalPriceWithGST, ItemTotalPriceWithoutGST, ItemGSTAmount, ItemLocalGSTAmount,
                ItemLocalGrossTotalWithGST, ItemLocalGrossTotalWithoutGST, ItemLocalDiscountAmountWithGST,
                ItemLocalDiscountAmountWithoutGST, ItemLocalTotalPriceWithGST, ItemLocalTotalPriceWithoutGST,
                AccountNoItem, AccountNoGST, AcAccountDepartmentID, AcAccountJobID, AcTariffID,
                StockBarcode, ItemRemark3, EInvoiceItemDescription, EInvoiceItemUnitPrice, EInvoiceItemTaxRate, 
                EInvoiceItemTaxAmount, EInvoiceItemSubTotal, EInvoiceItemTotalExcludingTax, EInvoiceItemQuantity, 
                EInvoiceItemMeasurement, EInvoiceItemDiscountAmount, AcEInvoiceItemTaxTypeID, AcEInvoiceItemClassificationID
            ) VALUES (
                @AcCusCreditNoteDID, @AcCusCreditNoteMID, @ItemNo, @ItemDisplaySeq, @AcCompanyID, @AcStockID, @AcStockUOMID,
                @ItemUnitPrice, @ItemQuantity, @ItemGrossTotal, @ItemDiscountType, @ItemDiscountAmount, @ItemTotalPrice,
                @ItemCurrencyRate, @ItemLocalGrossTotal, @ItemLocalDiscountAmount, @ItemLocalTotalPrice, @ItemRemark1, @ItemRemark2,
                @MatchIsActive, @MatchType, @MatchDocumentNo, @MatchItemNo, @CreateBy, @CreateDate, @EditBy, @EditDate, @Stamp,
                @AcTaxID, @ItemIsGSTInclusive, @ItemIsCapitalGoods, @ItemGSTPercent, @ItemUnitPriceInput, @ItemUnitPriceWithGST,
                @ItemUnitPriceWithoutGST, @ItemGrossTotalWithGST, @ItemGrossTotalWithoutGST, @ItemDiscountAmountWithGST,
                @ItemDiscountAmountWithoutGST, @ItemTotalPriceWithGST, @ItemTotalPriceWithoutGST, @ItemGSTAmount, @ItemLocalGSTAmount,
                @ItemLocalGrossTotalWithGST, @ItemLocalGrossTotalWithoutGST, @ItemLocalDiscountAmountWithGST,
                @ItemLocalDiscountAmountWithoutGST, @ItemLocalTotalPriceWithGST, @ItemLocalTotalPriceWithoutGST,
                @AccountNoItem, @AccountNoGST, @AcAccountDepartmentID, @AcAccountJobID, @AcTariffID,
                @StockBarcode, @ItemRemark3, @EInvoiceItemDescription, @EInvoiceItemUnitPrice, @EInvoiceItemTaxRate, 
                @EInvoiceItemTaxAmount, @EInvoiceItemSubTotal, @EInvoiceItemTotalExcludingTax, @EInvoiceItemQuantity, 
                @EInvoiceItemMeasurement, @EInvoiceItemDiscountAmount, @AcEInvoiceItemTaxTypeID, @AcEInvoiceItemClassificationID
            )";

                await connection.ExecuteAsync(sql, detailRecord, transaction);

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Posts the inserted credit note by calling the posting stored procedures one after
        /// another within the handler's transaction, each with a 600-second command timeout.
        /// strPostingSteps records the current procedure so that a failure message names it. Any
        /// exception stops the sequence and returns that message. When isDefault is true, the next
        /// document number is updated last, using the CompanyID field that CreateCreditNote set.
        /// </summary>
        private async Task<string> PostDocument(SqlConnection connection, SqlTransaction transaction, string documentNumber, string documentAsID, string documentDID, DateTime documentDate, bool isDefault)
        {
            string strPostingSteps = "";
            try
            {
                // Call the existing CreditNote Posting stored procedure
                strPostingSteps = "Posting State";
                // The posting state is reset first, with the fixed argument RESET. Matching,
                // statement, e-invoice, GST, account, member point, stock and stock auto BOM
                // postings then run in that order.
                await connection.ExecuteAsync("EXEC dbo.pfPostCusCreditNotePostingState @DocumentNumber, 'RESET'",
                    new { DocumentNumber = documentNumber }, transaction, commandTimeout: 600);

                strPostingSteps = "Posting Matching";
                await connection.ExecuteAsync("EXEC dbo.pfPostCusCreditNoteMatching @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction, commandTimeout: 600);

                strPostingSteps = "Posting Statement";
                await connection.ExecuteAsync("EXEC dbo.pfPostCusCreditNoteToStatement @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction, commandTimeout: 600);

                strPostingSteps = "Posting EInvoice";
                await connection.ExecuteAsync("EXEC dbo.pfPostCusCreditNoteEInvoice @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction, commandTimeout: 600);

                strPostingSteps = "Posting GST";
                await connection.ExecuteAsync("EXEC dbo.pfPostCusCreditNoteGST @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction, commandTimeout: 600);

                strPostingSteps = "Posting Account";
                await connection.ExecuteAsync("EXEC dbo.pfPostCusCreditNoteAccount @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction, commandTimeout: 600);

                strPostingSteps = "Posting Member Point";
                await connection.ExecuteAsync("EXEC dbo.pfPostCusCreditNoteMemberPoint @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction, commandTimeout: 600);

                strPostingSteps = "Posting Stock";
                await connection.ExecuteAsync("EXEC dbo.pfPostCusCreditNoteStock @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction, commandTimeout: 600);

                strPostingSteps = "Posting Stock AUTO BOM";
                await connection.ExecuteAsync("EXEC dbo.pfPostCusCreditNoteStockAutoBOM @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction, commandTimeout: 600);

                // When isDefault is false, the document number setup is left unchanged. A failure
                // text from the update is passed back in the same way as a posting error.
                if (isDefault)
                {
                    var failResponse = await documentHelper.UpdateNextDocumentNumber(connection, documentAsID, documentDID, CompanyID, transaction, documentDate);
                    if (!CollectionUtilities.IsNullOrEmpty(failResponse))
                    {
                        return failResponse;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                // For example, an exception in the GST procedure returns a message naming the
                // Posting GST step, the document number and the exception text.
                return $"Document failed to post at step {strPostingSteps}. Document Number: {documentNumber}. Error: {ex.Message}";
            }
        }

        /// <summary>
        /// Reads back the master row and its detail rows inside the same transaction, so it sees
        /// the uncommitted rows just inserted and posted. SELECT * columns are mapped by name onto
        /// CreditNoteHeader and CreditNoteDetail, and Dapper ignores columns without a matching
        /// property. Details are ordered by ItemNo. The result object is always created, with a
        /// null header if the master row is missing.
        /// </summary>
        private async Task<CreateCreditNote?> GetCreatedOrder(SqlConnection connection, SqlTransaction transaction, string CreditNoteId)
        {
            // Get created order
            string queryMaster = "SELECT * FROM AcCusCreditNoteM WHERE AcCusCreditNoteMID = @AcCusCreditNoteMID";
            var masterRecord = await connection.QueryFirstOrDefaultAsync<CreditNoteHeader>(queryMaster, new { AcCusCreditNoteMID = CreditNoteId }, transaction);

            // Get order details
            string queryDetail = "SELECT * FROM AcCusCreditNoteD WHERE AcCusCreditNoteMID = @AcCusCreditNoteMID ORDER BY ItemNo";
            var detailRecords = await connection.QueryAsync<CreditNoteDetail>(queryDetail, new { AcCusCreditNoteMID = CreditNoteId }, transaction);

            return new CreateCreditNote
            {
                DocumentHeader = masterRecord,
                DocumentDetails = detailRecords.ToList()
            };
        }

    }
}
