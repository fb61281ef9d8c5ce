/*
 * Creates a customer sales invoice in a tenant SQL Server database and posts it, all inside one
 * local transaction that is committed only after every step has succeeded. Handle finds the
 * tenant's configuration row through the EF context, opens a SqlConnection from the connection
 * string stored there, and then calls ValidateRequest, CreateInvoice, PostDocument and
 * GetCreatedOrder in that order, passing the same connection and transaction to each. Each step
 * reports failure as a message string, with null or empty meaning success, and Handle turns any
 * message or exception into a BadRequest envelope. CreateInvoice builds the header through
 * PrepareMasterRecord and the lines through PrepareDetailRecords, then inserts them with Dapper.
 * CreateInvoice writes the company ID into a field that PostDocument reads later, so the steps
 * depend on running in this order for one request.
 */
using Dapper;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Invoice;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Invoice.Commands.CreateInvoice
{
    /// <summary>
    /// Creates a customer sales invoice in the tenant database named by the request's
    /// configuration, and returns the saved header and lines. The handler keeps per-request state
    /// in its fields.
    /// </summary>
    public class CreateInvoiceCommandHandler : IRequestHandler<CreateInvoiceCommand, Envelope<CreateInvoiceResponse>>
    {
        /// <summary>
        /// Used only in Handle, to find the tenant configuration row. Every other query in this
        /// handler goes through the SqlConnection opened from that row's connection string, not
        /// through this context.
        /// </summary>
        private readonly IApplicationDbContext _dbContext;
        private readonly DapperHelper _dapperHelper;
        /// <summary>
        /// One DocumentHelper per handler instance, shared by the lock checks in ValidateRequest
        /// and the next-number update in PostDocument. Each of its calls receives the connection
        /// and transaction as arguments, so its reads and writes join the same uncommitted work.
        /// </summary>
        private DocumentHelper documentHelper = new DocumentHelper();
        /// <summary>
        /// Holds the GUID text created in ValidateRequest for the auto-number lock. The same value
        /// is passed to the lock call, the token lookup, the next-number update and the token
        /// delete, so all four act on one lock. It stays empty when the first lock check reports
        /// the number as already taken.
        /// </summary>
        private string LockingToken = string.Empty;
        /// <summary>
        /// Empty until CreateInvoice reads the company from the invoice location. PostDocument
        /// passes this value to UpdateNextDocumentNumber, so if posting were ever run without
        /// CreateInvoice first it would send an empty company ID.
        /// </summary>
        string CompanyID = string.Empty;


        /// <summary>
        /// Only stores the injected dependencies; no database work happens until Handle runs.
        /// </summary>
        public CreateInvoiceCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
        {
            _dbContext = dbContext;
            _dapperHelper = dapperHelper;
        }

        /// <summary>
        /// Runs the whole invoice in one transaction on the tenant database: validate, insert
        /// header and lines, post, read back, then commit. Any step that returns an error message
        /// makes this method return BadRequest before CommitAsync is reached. Disposing an
        /// uncommitted SqlTransaction rolls it back, so nothing from that request is kept,
        /// including lock rows written during validation.
        /// </summary>
        public async Task<Envelope<CreateInvoiceResponse>> Handle(CreateInvoiceCommand request, CancellationToken cancellationToken)
        {
            // This outer try covers the steps before a transaction exists: the configuration
            // lookup, the Base64 decode, opening the connection and BeginTransaction. An exception
            // in any of them becomes a BadRequest carrying the exception message.
            try
            {
                // The response is filled in only on the success path; every failure path returns a
                // new envelope without it.
                var response = new CreateInvoiceResponse();

                // The match compares tenant and configuration IDs as upper-cased text, so case is
                // ignored. The request must carry the same hyphenated GUID text that ToString
                // produces.
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                    .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                    .FirstOrDefaultAsync(cancellationToken);

                // Null when no single row matches both IDs. A valid tenant with a configuration ID
                // from another tenant is rejected here.
                if (galsaroConfig == null)
                {
                    // Nothing has been opened yet at this point, so there is nothing to roll back.
                    return Envelope<CreateInvoiceResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
                }

                // This is a process-wide static setting. Assigning it here affects every
                // System.Transactions transaction in the process, not only this request.
                if (OperatingSystem.IsWindows())
                System.Transactions.TransactionManager.ImplicitDistributedTransactions = true;
                // The connection string is stored Base64-encoded in the configuration row and is
                // decoded on every request.
                using (var conn = new Microsoft.Data.SqlClient.SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // Open is synchronous. Leaving the using block disposes the connection, which
                    // also closes it on every return path below.
                    conn.Open();
                    // The transaction object is passed to every query in this handler. SqlClient
                    // requires a command on a connection with a pending local transaction to carry
                    // that transaction, or it throws InvalidOperationException.
                    using (var transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            // Validation runs before any insert, so a duplicate number or a
                            // missing location, customer, salesman or stock item is caught before
                            // the header is built. It also runs the auto-number lock sequence
                            // through DocumentHelper.
                            var errorValidate = await ValidateRequest(conn, transaction, request);

                            // Validation errors come back as one string joined with "; ". Null or
                            // empty means the request passed.
                            if (!errorValidate.IsNullOrEmpty())
                            {
                                // This return skips CreateInvoice, PostDocument and the read-back,
                                // and the joined validation messages go to the caller unchanged.
                                return Envelope<CreateInvoiceResponse>.Result.BadRequest(errorValidate, false);
                            }


                            // CreateInvoice returns null on success; otherwise its message names
                            // the step that failed, or carries a line error from detail
                            // preparation.
                            var errorCreate = await CreateInvoice(conn, transaction, request);
                            if (!errorCreate.IsNullOrEmpty())
                            {
                                return Envelope<CreateInvoiceResponse>.Result.BadRequest(errorCreate, false);
                            }

                            // The invoice number doubles as the document number for every posting
                            // procedure. DocumentAsID, DocumentDID, the document date and
                            // IsDefault are used only when advancing the next document number at
                            // the end of posting.
                            string errorPost = await PostDocument(conn, transaction, request.InvoiceHeader.AcCusInvoiceMID, request.DocumentAsID, request.DocumentDID,
                                                                    request.InvoiceHeader.DocumentDate, request.IsDefault);

                            // A posting failure leaves the header and lines inserted but
                            // uncommitted, so returning here discards them together with any
                            // partial posting.
                            if (!errorPost.IsNullOrEmpty())
                            {
                                return Envelope<CreateInvoiceResponse>.Result.BadRequest(errorPost, false);
                            }

                            // The read-back runs on the same connection and transaction, so it
                            // sees the rows inserted and posted above before they are committed.
                            var createdOrder = await GetCreatedOrder(conn, transaction, request.InvoiceHeader.AcCusInvoiceMID);
                            // The Id returned is the invoice number sent in the request, which is
                            // also the key used for the insert and the read-back.
                            response.ApiResult.Id = request.InvoiceHeader.AcCusInvoiceMID;
                            response.ApiResult.SuccessMessage = "Invoice created successfully!";
                            // The invoice returned is what the database holds after posting, not
                            // the request data, so values changed by posting procedures show up
                            // here.
                            response.customerInvoice = createdOrder;

                            // Commit happens only after posting and read-back have both succeeded.
                            await transaction.CommitAsync();

                            // Ok is reached only after CommitAsync completes; an exception from
                            // the commit itself lands in the catch below.
                            return Envelope<CreateInvoiceResponse>.Result.Ok(response);

                        }
                        catch (Exception ex)
                        {
                            // Exceptions from any step inside the transaction undo all of its
                            // work. The exception message is returned to the caller as a
                            // BadRequest.
                            await transaction.RollbackAsync();
                            // If RollbackAsync itself throws, for example because the connection
                            // has already failed, that exception leaves this catch and is handled
                            // by the outer catch, which also returns BadRequest.
                            return Envelope<CreateInvoiceResponse>.Result.BadRequest(ex.Message, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Nothing is added to this response; only the exception message reaches the
                // caller.
                var response = new CreateInvoiceResponse();

                // Reached for failures before the transaction starts or for an exception thrown
                // while rolling back.
                return Envelope<CreateInvoiceResponse>.Result.BadRequest(ex.Message, false);
            }
        }

        /// <summary>
        /// Collects data problems into one list so the caller sees all of them in a single
        /// response. Failures from the document-number lock helpers return at once and skip the
        /// checks that come after them. An exception is turned into a message that names the step
        /// that was running.
        /// </summary>
        private async Task<string> ValidateRequest(Microsoft.Data.SqlClient.SqlConnection connection, Microsoft.Data.SqlClient.SqlTransaction transaction, CreateInvoiceCommand request)
        {
            // Data problems accumulate here and are joined at the end. Lock-helper failures do not
            // use this list; they return on their own.
            var errors = new List<string>();
            // Updated before each group of queries so that the catch below can say where an
            // exception happened. The lock sequence does not change it, so an exception there is
            // reported under the first step's label.
            string step = string.Empty;

            try
            {
                // Check if invoice already exists
                step = "Check if Invoice already exists";
                // Dapper returns null for no rows and 1 for a match, so HasValue is the existence
                // test. The query runs inside the transaction and therefore also sees rows this
                // connection has not yet committed.
                var existingOrder = await connection.QueryFirstOrDefaultAsync<int?>(
                "SELECT 1 FROM AcCusInvoiceM WHERE AcCusInvoiceMID = @AcCusInvoiceMID",
                new { AcCusInvoiceMID = request.InvoiceHeader.AcCusInvoiceMID }, transaction);

                // A duplicate invoice number is recorded but does not stop validation. The
                // location, customer, salesman and stock checks still run, so every error is
                // reported together.
                if (existingOrder.HasValue)
                {
                    errors.Add($"Record already exists. Invoice Number: {request.InvoiceHeader.AcCusInvoiceMID}");
                }

                // Checks the auto-number lock for the document type given by DocumentAsID. A
                // helper error here is returned on its own, so a duplicate-number message already
                // collected above is dropped from the response.
                var response = await documentHelper.DoAutoDocumentNumberCheckIsLock(connection, request.DocumentAsID, transaction);

                // A non-empty ErrorMessage means the helper itself failed, as distinct from a
                // false Result.
                if (!response.ErrorMessage.IsNullOrEmpty())
                {
                    return response.ErrorMessage;
                }

                // When this check reports true, the request is rejected with the same duplicate
                // message as an existing invoice.
                if (response.Result)
                {
                    // Both duplicate paths add the same text, so a request that hits both gets
                    // that message twice in the joined string.
                    errors.Add($"Record already exists. Invoice Number: {request.InvoiceHeader.AcCusInvoiceMID}");
                }


                else
                {
                    // Every path through this block ends by deleting the auto-number lock token
                    // before validation continues. Only one path also updates the next auto number
                    // first.
                    LockingToken = Guid.NewGuid().ToString();
                    // The lock is taken in the name of CreateBy for the document type in
                    // DocumentAsID, tagged with the token just created. Any lock row it writes is
                    // part of this transaction.
                    var response1 = await documentHelper.DoAutoDocumentNumberLock(connection, request.InvoiceHeader.CreateBy, request.DocumentAsID, transaction, LockingToken);
                    // A lock failure ends validation at once, skipping the location, customer,
                    // salesman and stock checks.
                    if (!response1.ErrorMessage.IsNullOrEmpty())
                    {
                        return response1.ErrorMessage;
                    }

                    // Only a true Result continues to the token lookup; a false Result goes to the
                    // outer else, which only deletes the token.
                    if (response1.Result)
                    {
                        // Looks the token up again on the same transaction, so it finds a row
                        // written by the lock call above.
                        var response2 = await documentHelper.IsAutoNumberLockTokenFound(connection, transaction, LockingToken);

                        if (!response2.ErrorMessage.IsNullOrEmpty())
                        {
                            return response2.ErrorMessage;
                        }

                        // When the token is not found, the else branch below still deletes it
                        // before validation continues.
                        if (response2.Result)
                        {
                            // Checks the invoice number against ObjectTarget from the request. The
                            // same helper result decides whether the next auto number is updated
                            // before the token is released.
                            var response3 = await documentHelper.IsDocumentNumberExists(connection, request.InvoiceHeader.AcCusInvoiceMID, request.ObjectTarget, transaction);

                            if (!response3.ErrorMessage.IsNullOrEmpty())
                            {
                                return response3.ErrorMessage;
                            }

                            // Only this path updates the next auto number, using the document date
                            // from the header.
                            if (response3.Result)
                            {
                                string updateLastDocumentDateFailResult = await documentHelper.DoUpdateNextAutoNumberByLock(connection, LockingToken, request.InvoiceHeader.DocumentDate, transaction);

                                // A failed update returns its message before the token is deleted;
                                // the lock row is then discarded with the rolled-back transaction.
                                if (!updateLastDocumentDateFailResult.IsNullOrEmpty())
                                {
                                    return updateLastDocumentDateFailResult;
                                }


                                // The lock token is released after the number update, so the
                                // update runs while the lock is still held.
                                var result2 = await documentHelper.DoDeleteAutoNumberLockToken(connection, LockingToken, transaction);
                                if (!result2.IsNullOrEmpty())
                                {
                                    // A failed token delete also stops validation and is returned
                                    // as the whole result.
                                    return result2;
                                }
                            }
                            else
                            {
                                // No number update on this path; the token is only released.
                                var result2 = await documentHelper.DoDeleteAutoNumberLockToken(connection, LockingToken, transaction);
                                if (!result2.IsNullOrEmpty())
                                {
                                    return result2;
                                }
                            }
                        }
                        else
                        {
                            // Token not found: release it and carry on to the data checks.
                            var result2 = await documentHelper.DoDeleteAutoNumberLockToken(connection, LockingToken, transaction);
                            if (!result2.IsNullOrEmpty())
                            {
                                return result2;
                            }
                        }
                    }
                    else
                    {
                        // Lock not obtained: release the token and carry on to the data checks.
                        var result2 = await documentHelper.DoDeleteAutoNumberLockToken(connection, LockingToken, transaction);
                        if (!result2.IsNullOrEmpty())
                        {
                            return result2;
                        }
                    }
                }

                // Check if location exists
                step = "Check if location exists";
                // Location, customer and salesman are checked by ID only, with no company filter.
                var locationExists = await connection.QueryFirstOrDefaultAsync<int?>(
                    "SELECT 1 FROM AcLocation WHERE AcLocationID = @AcLocationID",
                    new { AcLocationID = request.InvoiceHeader.AcLocationID }, transaction);

                // CreateInvoice later reads the company from this location, so this check guards
                // that lookup.
                if (!locationExists.HasValue)
                {
                    errors.Add($"Location not exists. Location ID: {request.InvoiceHeader.AcLocationID}");
                }

                // Check if customer exists
                step = "Check if customer exists";
                // The customer row found here is later read again for terms, currency and salesman
                // defaults, and for e-invoice buyer data.
                var customerExists = await connection.QueryFirstOrDefaultAsync<int?>(
                    "SELECT 1 FROM AcCustomer WHERE AcCustomerID = @AcCustomerID",
                    new { AcCustomerID = request.InvoiceHeader.AcCustomerID }, transaction);

                if (!customerExists.HasValue)
                {
                    errors.Add($"Customer not exists. Customer ID: {request.InvoiceHeader.AcCustomerID}");
                }

                // Check salesman if provided
                step = "Check salesman if provided";

                // Salesman is optional. When it is empty nothing is checked, and the customer's
                // salesman is used when the header is built.
                if (!string.IsNullOrEmpty(request.InvoiceHeader.AcSalesmanID))
                {
                    // Runs only when a salesman ID was sent; an empty string skips it just as null
                    // does.
                    var salesmanExists = await connection.QueryFirstOrDefaultAsync<int?>(
                        "SELECT 1 FROM AcSalesman WHERE AcSalesmanID = @AcSalesmanID",
                        new { AcSalesmanID = request.InvoiceHeader.AcSalesmanID }, transaction);

                    if (!salesmanExists.HasValue)
                    {
                        // The message repeats the ID as sent, so an unknown salesman can be traced
                        // in the response.
                        errors.Add($"Salesman not exists. Salesman ID: {request.InvoiceHeader.AcSalesmanID}");
                    }
                }


                // Validate stock items
                step = "Validate stock items";
                // An empty detail list passes this loop with no checks. A null list throws, and
                // the catch below reports it under this step.
                foreach (var detail in request.InvoiceDetails)
                {
                    // Lines without a stock ID or UOM are not checked here.
                    if (!string.IsNullOrEmpty(detail.AcStockID) && !string.IsNullOrEmpty(detail.AcStockUOMID))
                    {
                        // This check matches stock and UOM in any company. The company filter is
                        // applied later, when stock details are read for each line.
                        var stockExists = await connection.QueryFirstOrDefaultAsync<int?>(
                            "SELECT 1 FROM Acvw_AcStockCompany WHERE AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID",
                            new { AcStockID = detail.AcStockID, AcStockUOMID = detail.AcStockUOMID }, transaction);

                        // Each line is checked on its own, so two bad lines add two messages.
                        if (!stockExists.HasValue)
                        {
                            // The message carries both IDs, because one stock ID can be valid with
                            // one UOM and invalid with another.
                            errors.Add($"Stock not exists. Stock ID: {detail.AcStockID}; UOM ID: {detail.AcStockUOMID}");
                        }
                    }
                }

                // For example, a missing location and a missing customer give "Location not
                // exists. Location ID: X; Customer not exists. Customer ID: Y".
                if (errors.Any())
                {
                    return string.Join("; ", errors);
                }

                // Handle treats both null and an empty string as a pass, so returning null here
                // means the request is accepted.
                return null; // No errors
            }
            catch (Exception ex)
            {
                // Exceptions are turned into messages rather than rethrown, so the caller handles
                // them through the same BadRequest path as data errors.
                return $"Error while validating invoice at step {step}. DocumentNo : {request.InvoiceHeader.AcCusInvoiceMID} Error : {ex.Message}";
            }
        }



        /// <summary>
        /// Builds and inserts the header and then the lines, in that order, inside the caller's
        /// transaction. The first failure returns a message naming the step. Nothing is rolled back
        /// here; the caller does that.
        /// </summary>
        private async Task<string> CreateInvoice(Microsoft.Data.SqlClient.SqlConnection connection, Microsoft.Data.SqlClient.SqlTransaction transaction, CreateInvoiceCommand request)
        {
            // Set before each stage so that the catch below names the stage that threw.
            string step = string.Empty;

            // Exceptions from the queries, from PrepareMasterRecord and from the inserts are all
            // caught here and returned as text; Handle then rolls back.
            try
            {
                // Get company ID from location
                step = "Get company ID from location";
                // The company is taken from the invoice location, so the location check in
                // validation must pass before this runs.
                var companyId = await connection.QueryFirstOrDefaultAsync<string>(
                    "SELECT AcCompanyID FROM AcLocation WHERE AcLocationID = @AcLocationID",
                    new { AcLocationID = request.InvoiceHeader.AcLocationID }, transaction);

                // Get company settings
                step = "Get company system settings 1";
                // Dapper maps these columns onto CompanySystemSetting by name; properties without
                // a selected column keep their default values.
                var companySettingsQuery = @"
                SELECT AcCompanyID, AccountNoTradeDebtorControl, AccountNoSales, AccountNoSalesReturn, 
                       AccountNoSalesTax, AccountNoSalesDiscount, AccountNoGSTOutputControl, AcAccountDepartmentID, AcAccountJobID 
                FROM AcCompanySystemSetting WHERE AcCompanyID = @AcCompanyID";

                // Get customer settings 
                step = "Get company system settings 2";
                // The aliases change the column names that Dapper sees when it maps the row onto
                // CustomerInfo.
                var customerSettingsQuery = @"
        SELECT AcCustomerID as CustomerID,        -- Map AcCustomerID → CustomerID
               AcTermID as TermID,                -- Map AcTermID → TermID  
               AcSalesmanID,                      -- This matches already
               AcCurrencyID as CurrencyID         -- Map AcCurrencyID → CurrencyID
        FROM AcCustomer WHERE AcCustomerID = @AcCustomerID";


                // CreateInvoice runs only after validation passed, so location and customer rows
                // were found earlier in this transaction.
                var customerSettings = await connection.QueryFirstOrDefaultAsync<CustomerInfo>(customerSettingsQuery,
                new { AcCustomerID = request.InvoiceHeader.AcCustomerID }, transaction);


                step = "For company settings, add the generic type";
                // The company settings are looked up with the company ID read from the location.
                // If no row matches, companySettings is null and the first use of it below throws,
                // which the catch reports with this method's current step.
                var companySettings = await connection.QueryFirstOrDefaultAsync<CompanySystemSetting>(
                          companySettingsQuery, new { AcCompanyID = companyId }, transaction);

                // Prepare master record
                step = "Prepare master record";
                // PrepareMasterRecord also runs its own reads through EInvoiceMYSHelper on this
                // connection and transaction, and returns the header entity typed as object for
                // the insert.
                object masterRecord = await PrepareMasterRecord(
                    request.InvoiceHeader, request.InvoiceDetails, companySettings,
                    customerSettings, companyId, connection, transaction);


                // Insert master record
                step = "Insert master record";
                // PostDocument reads this field when it advances the next document number, so it
                // must be set here, before posting. Because the handler keeps per-request state in
                // fields, one instance must not serve two requests at once.
                CompanyID = companyId;
                // The header is inserted before the lines are even prepared, so a later detail
                // error leaves a header row that only the caller's rollback removes.
                await InsertMasterRecord(connection, transaction, masterRecord);

                // Prepare detail records
                step = "Prepare detail records";
                // Preparation stops at the first bad line and returns that line's message; none of
                // the lines is inserted in that case.
                var detailRecords = await PrepareDetailRecords(
                    connection, transaction, request.InvoiceDetails,
                    request.InvoiceHeader.AcCusInvoiceMID, companyId, companySettings,
                    request.InvoiceHeader.CreateBy);

                // A detail error is returned before any line is inserted. The header row inserted
                // above is undone when the caller rolls back.
                if (detailRecords.ErrorInPreparationOfDetail != null)
                {
                    // Returned as the whole error text, without the step prefix used for
                    // exceptions.
                    return detailRecords.ErrorInPreparationOfDetail;
                }

                // Insert detail records
                step = "Insert detail records";
                // Each line is a separate INSERT command. An exception partway through is caught
                // below with step "Insert detail records", and the lines already inserted are
                // undone with the rest of the transaction.
                foreach (var detail in detailRecords.CusInvoiceDetails)
                {
                    await InsertDetailRecord(connection, transaction, detail);
                }
                // Null tells Handle to carry on to posting.
                return null; // success  

            }
            catch (Exception ex)
            {
                // The message names the stage, the invoice number and the exception text, for
                // example "Failed to create invoice at step Insert master record. Document Number:
                // INV1. Error: ...".
                return $"Failed to create invoice at step {step}. Document Number: {request.InvoiceHeader.AcCusInvoiceMID}. Error: {ex.Message}";
            }
        }

        /// <summary>
        /// Returns an AcCusInvoiceM typed as object. Its property names must match the parameter
        /// names in InsertMasterRecord's SQL, because Dapper binds by name.
        /// </summary>
        private async Task<object> PrepareMasterRecord(InvoiceHeader docHeader, List<InvoiceDetail> docDetails,
                                       CompanySystemSetting companySettings, CustomerInfo customerSettings,
                                       string companyId, Microsoft.Data.SqlClient.SqlConnection conn, Microsoft.Data.SqlClient.SqlTransaction transaction)
        {
            decimal grossTotal = docDetails.Sum(x => x.ItemUnitPrice * x.ItemQuantity);
            decimal discountTotal = docDetails.Sum(x => x.ItemDiscountAmount);
            decimal totalPrice = docDetails.Sum(x => x.ItemTotalPrice);

            // Every column the insert needs is set on this entity explicitly; values not assigned
            // here keep the entity's defaults.
            AcCusInvoiceM recHeader = new AcCusInvoiceM();
            CompanySystemSetting cs = companySettings;
            CustomerInfo cust = customerSettings;

            // The helper is bound to this connection and transaction, so its reads see rows
            // written earlier in the same request.
            var eInvoiceHelper = new EInvoiceMYSHelper(conn, transaction);
            // Whether e-invoicing is enabled depends on the document date as well as the company.
            bool isEnableEInvoiceMYS = await eInvoiceHelper.IsEnableEInvoiceMYS(docHeader.DocumentDate.Date, companySettings.AcCompanyID);
            CompanySystemSetting CompanySetting = await eInvoiceHelper.GetCompanySystemSetting(companySettings.AcCompanyID);
            // AcCompany and AcCustomer are used below without null checks. If either helper call
            // returns null, the first property read throws, and CreateInvoice reports it at step
            // "Prepare master record".
            AcCompany AcCompany = await eInvoiceHelper.GetAcCompany(companySettings.AcCompanyID);
            AcCustomer AcCustomer = await eInvoiceHelper.GetAcCustomer(docHeader.AcCustomerID);
            // True takes the buyer data from the request with fallbacks to the customer; false
            // takes it from the customer record alone.
            bool isUseTransactionBuyerElement = docHeader.IsUseTransactionBuyerElement;

            // Stores the enable flag as the helper's text form of the boolean; the same boolean
            // decides below whether consolidation dates are set.
            recHeader.IsEnableEInvoiceMYS = eInvoiceHelper.BooleanToStringYN(isEnableEInvoiceMYS);
            // An invoice made here is never marked as consolidated, and its consolidated document
            // number is empty.
            recHeader.IsConsolidatedEInvoice = "N";
            recHeader.EInvoiceDocumentNumber_Consolidated = string.Empty;

            // Check if sales invoice is able to convert to eInvoice 
            if (docHeader.AcEInvoiceDocumentFlowID == "Open")
            {
                // The comparisons are exact and case-sensitive. A request value such as "open" or
                // an empty string falls through to the last else and is decided by the customer's
                // flag.
                recHeader.AcEInvoiceDocumentFlowID = "Open";
                recHeader.AcEInvoiceDocumentTypeID = "01";
                recHeader.AcEInvoiceItemTaxTypeID_Document = "06";
            }
            else if (docHeader.AcEInvoiceDocumentFlowID == "Ready to Submit")
            {
                recHeader.AcEInvoiceDocumentFlowID = "Ready to Submit";
                recHeader.AcEInvoiceDocumentTypeID = "01";
                recHeader.AcEInvoiceItemTaxTypeID_Document = "06";
            }
            else if (docHeader.AcEInvoiceDocumentFlowID == "Not Applicable")
            {
                // Not applicable gets type "NA" and an empty document tax type, unlike the other
                // two flows.
                recHeader.AcEInvoiceDocumentFlowID = "Not Applicable";
                recHeader.AcEInvoiceDocumentTypeID = "NA";
                recHeader.AcEInvoiceItemTaxTypeID_Document = string.Empty;
            }
            else
            {
                // Only the exact value "Y" on the customer makes the invoice not applicable; null,
                // "N" or any other value gives Ready to Submit.
                if (AcCustomer.EInvoiceIsNotApplicable == "Y")
                {
                    recHeader.AcEInvoiceDocumentFlowID = "Not Applicable";
                    recHeader.AcEInvoiceDocumentTypeID = "NA";
                    recHeader.AcEInvoiceItemTaxTypeID_Document = string.Empty;
                }
                else
                {
                    // This default matches the explicit "Ready to Submit" branch above.
                    recHeader.AcEInvoiceDocumentFlowID = "Ready to Submit";
                    recHeader.AcEInvoiceDocumentTypeID = "01";
                    recHeader.AcEInvoiceItemTaxTypeID_Document = "06";
                }
            }

            // Calculate eInvoice consolidation dates (only for Y)
            if (isEnableEInvoiceMYS)
            {
                // Example: a document on the 15th of a month gives From = that day, To = the 7th
                // of the next month, and Scheduled = the first of the next month plus (days
                // setting - 1); a setting of 7 gives the 7th. For a December document,
                // AddMonths(1) moves the year on. When e-invoicing is not enabled these three
                // fields are not assigned.
                DateTime dDocumentDate_CalcEInvoice = docHeader.DocumentDate.Date;
                DateTime dDocumentDate_FirstDayOfNextMonth = new DateTime(
                    (dDocumentDate_CalcEInvoice.AddMonths(1).Year),
                    dDocumentDate_CalcEInvoice.AddMonths(1).Month,
                    1
                );
                // The time of day is already removed by Date, so From is midnight of the document
                // date.
                DateTime dConsolidatedEInvoiceEligibleSubmitDateFrom = dDocumentDate_CalcEInvoice;
                // The upper bound is fixed at day 7 of the following month, independent of the
                // company setting used for the scheduled date.
                DateTime dConsolidatedEInvoiceEligibleSubmitDateTo = new DateTime(dDocumentDate_FirstDayOfNextMonth.Year, dDocumentDate_FirstDayOfNextMonth.Month, 7);
                // The setting is counted from day 1: a value of 1 gives the first of the next
                // month, and a value of 0 gives the last day of the document's own month.
                DateTime dConsolidatedEInvoiceScheduledSubmitDate = dDocumentDate_FirstDayOfNextMonth.AddDays((double)(companySettings.EInvoiceMYSConsolidateByDaysAfterMonth - 1));

                recHeader.ConsolidatedEInvoiceEligibleSubmitDateFrom = dConsolidatedEInvoiceEligibleSubmitDateFrom;
                recHeader.ConsolidatedEInvoiceEligibleSubmitDateTo = dConsolidatedEInvoiceEligibleSubmitDateTo;
                recHeader.ConsolidatedEInvoiceScheduledSubmitDate = dConsolidatedEInvoiceScheduledSubmitDate;
            }

            // Get company info
            recHeader.EInvoiceRegName_Supplier = AcCompany.EInvoiceRegName;
            // Supplier data is copied from the company record as is, with none of the placeholder
            // fallbacks applied to buyer data.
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

            // Get address and contact
            recHeader.EInvoiceAddressLine0_Supplier = AcCompany.EInvoiceAddressLine0;
            // Supplier address and contact also come straight from the company record, empty or
            // not.
            recHeader.EInvoiceAddressLine1_Supplier = AcCompany.EInvoiceAddressLine1;
            recHeader.EInvoiceAddressLine2_Supplier = AcCompany.EInvoiceAddressLine2;
            recHeader.EInvoiceAddressPostalZone_Supplier = AcCompany.EInvoiceAddressPostalZone;
            recHeader.EInvoiceAddressCityName_Supplier = AcCompany.EInvoiceAddressCityName;
            recHeader.AcEInvoiceAddressStateID_Supplier = AcCompany.AcEInvoiceAddressStateID;
            recHeader.AcEInvoiceAddressCountryID_Supplier = AcCompany.AcEInvoiceAddressCountryID;
            recHeader.EInvoiceRegContactNumber_Supplier = AcCompany.EInvoiceRegContactNumber;

            // Get billing info
            if (!isUseTransactionBuyerElement)
            {
                // Name and the general registration number have no fallback in this branch, so an
                // empty value on the customer is stored empty.
                recHeader.EInvoiceRegName_Buyer = AcCustomer.EInvoiceRegName;
                recHeader.EInvoiceRegTIN_Buyer = AcCustomer.EInvoiceRegTIN;
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegTIN_Buyer))
                {
                    // An empty TIN is replaced with this fixed placeholder, the same one the
                    // request branch uses.
                    recHeader.EInvoiceRegTIN_Buyer = "EI00000000010";
                }
                // This general number is also the fallback for the type-specific number below.
                recHeader.EInvoiceRegNumber_Buyer = AcCustomer.EInvoiceRegNumber;
                // Copied unchanged here; only the request branch below defaults an empty value to
                // "Y".
                recHeader.EInvoiceBuyerIsMalaysian = AcCustomer.EInvoiceIsMalaysian;
                // The type is copied unchanged; an empty type matches none of the four branches
                // below and leaves all type-specific numbers unset.
                recHeader.EInvoiceBuyerRegType = AcCustomer.EInvoiceRegType;

                // Only the field that matches the buyer's registration type is filled. When the
                // customer's field for that type is empty, the general registration number is used
                // instead. Any other type leaves all four fields unset.
                if (recHeader.EInvoiceBuyerRegType == "NRIC")
                {
                    // Example: a type of "NRIC" with an empty NRIC field but a general number "X1"
                    // stores "X1" in the NRIC column.
                    recHeader.EInvoiceBuyerRegNumber_NRIC = AcCustomer.EInvoiceRegNumber_NRIC;
                    if (string.IsNullOrEmpty(recHeader.EInvoiceBuyerRegNumber_NRIC))
                    {
                        recHeader.EInvoiceBuyerRegNumber_NRIC = recHeader.EInvoiceRegNumber_Buyer;
                    }
                }
                else if (recHeader.EInvoiceBuyerRegType == "BRN")
                {
                    recHeader.EInvoiceBuyerRegNumber_BRN = AcCustomer.EInvoiceRegNumber_BRN;
                    if (string.IsNullOrEmpty(recHeader.EInvoiceBuyerRegNumber_BRN))
                    {
                        recHeader.EInvoiceBuyerRegNumber_BRN = recHeader.EInvoiceRegNumber_Buyer;
                    }
                }
                else if (recHeader.EInvoiceBuyerRegType == "PASSPORT")
                {
                    recHeader.EInvoiceBuyerRegNumber_PASSPORT = AcCustomer.EInvoiceRegNumber_PASSPORT;
                    if (string.IsNullOrEmpty(recHeader.EInvoiceBuyerRegNumber_PASSPORT))
                    {
                        recHeader.EInvoiceBuyerRegNumber_PASSPORT = recHeader.EInvoiceRegNumber_Buyer;
                    }
                }
                else if (recHeader.EInvoiceBuyerRegType == "ARMY")
                {
                    recHeader.EInvoiceBuyerRegNumber_ARMY = AcCustomer.EInvoiceRegNumber_ARMY;
                    if (string.IsNullOrEmpty(recHeader.EInvoiceBuyerRegNumber_ARMY))
                    {
                        recHeader.EInvoiceBuyerRegNumber_ARMY = recHeader.EInvoiceRegNumber_Buyer;
                    }
                }
                // SST number, email, postal zone, city and contact fall back to "NA" when empty;
                // state and country fall back to fixed codes.
                recHeader.EInvoiceRegSSTNumber_Buyer = AcCustomer.EInvoiceRegSSTNumber;
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegSSTNumber_Buyer))
                {
                    recHeader.EInvoiceRegSSTNumber_Buyer = "NA";
                }
                recHeader.EInvoiceRegEmail_Buyer = AcCustomer.EInvoiceRegEmail;
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegEmail_Buyer))
                {
                    recHeader.EInvoiceRegEmail_Buyer = "NA";
                }

                recHeader.EInvoiceAddressLine0_Buyer = AcCustomer.EInvoiceAddressLine0;
                recHeader.EInvoiceAddressLine1_Buyer = AcCustomer.EInvoiceAddressLine1;
                recHeader.EInvoiceAddressLine2_Buyer = AcCustomer.EInvoiceAddressLine2;
                recHeader.EInvoiceAddressPostalZone_Buyer = AcCustomer.EInvoiceAddressPostalZone;
                if (string.IsNullOrEmpty(recHeader.EInvoiceAddressPostalZone_Buyer))
                {
                    recHeader.EInvoiceAddressPostalZone_Buyer = "NA";
                }
                recHeader.EInvoiceAddressCityName_Buyer = AcCustomer.EInvoiceAddressCityName;
                if (string.IsNullOrEmpty(recHeader.EInvoiceAddressCityName_Buyer))
                {
                    recHeader.EInvoiceAddressCityName_Buyer = "NA";
                }
                recHeader.AcEInvoiceAddressStateID_Buyer = AcCustomer.AcEInvoiceAddressStateID;
                if (string.IsNullOrEmpty(recHeader.AcEInvoiceAddressStateID_Buyer))
                {
                    // A fixed state code is used whenever the customer has none.
                    recHeader.AcEInvoiceAddressStateID_Buyer = "17";
                }
                recHeader.AcEInvoiceAddressCountryID_Buyer = AcCustomer.AcEInvoiceAddressCountryID;
                if (string.IsNullOrEmpty(recHeader.AcEInvoiceAddressCountryID_Buyer))
                {
                    // A fixed country code is used whenever the customer has none.
                    recHeader.AcEInvoiceAddressCountryID_Buyer = "MYS";
                }
                recHeader.EInvoiceRegContactNumber_Buyer = AcCustomer.EInvoiceRegContactNumber;
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegContactNumber_Buyer))
                {
                    // Same "NA" fallback as the other text fields in this branch.
                    recHeader.EInvoiceRegContactNumber_Buyer = "NA";
                }
            }
            else
            {
                // In this branch each request field overrides the customer master only when it is
                // not null. An empty string from the request is kept as is. For fields that have a
                // placeholder, the IsNullOrEmpty checks below then replace it.
                if (docHeader.EInvoiceRegName_Buyer != null)
                {
                    // The name has no placeholder afterwards, so an empty request name is stored
                    // empty.
                    recHeader.EInvoiceRegName_Buyer = docHeader.EInvoiceRegName_Buyer;
                }
                else
                {
                    recHeader.EInvoiceRegName_Buyer = AcCustomer.EInvoiceRegName;
                }

                // Example: a request TIN of null takes the customer's TIN; a request TIN of "" is
                // kept and then replaced by the placeholder below, even if the customer has a TIN.
                if (docHeader.EInvoiceRegTIN_Buyer != null)
                {
                    recHeader.EInvoiceRegTIN_Buyer = docHeader.EInvoiceRegTIN_Buyer;
                }
                else
                {
                    recHeader.EInvoiceRegTIN_Buyer = AcCustomer.EInvoiceRegTIN;
                }
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegTIN_Buyer))
                {
                    recHeader.EInvoiceRegTIN_Buyer = "EI00000000010";
                }

                // The general registration number has no placeholder, so an empty request value is
                // stored empty.
                if (docHeader.EInvoiceRegNumber_Buyer != null)
                {
                    recHeader.EInvoiceRegNumber_Buyer = docHeader.EInvoiceRegNumber_Buyer;
                }
                else
                {
                    recHeader.EInvoiceRegNumber_Buyer = AcCustomer.EInvoiceRegNumber;
                }

                // The same null-or-override rule, but unlike the customer-master branch an empty
                // result then becomes "Y".
                if (docHeader.EInvoiceBuyerIsMalaysian != null)
                {
                    recHeader.EInvoiceBuyerIsMalaysian = docHeader.EInvoiceBuyerIsMalaysian;
                }
                else
                {
                    recHeader.EInvoiceBuyerIsMalaysian = AcCustomer.EInvoiceIsMalaysian;
                }
                if (string.IsNullOrEmpty(recHeader.EInvoiceBuyerIsMalaysian))
                {
                    recHeader.EInvoiceBuyerIsMalaysian = "Y";
                }

                // An empty type here defaults to "NRIC", so a buyer with no type still gets a
                // type-specific number filled below.
                if (docHeader.EInvoiceBuyerRegType != null)
                {
                    recHeader.EInvoiceBuyerRegType = docHeader.EInvoiceBuyerRegType;
                }
                else
                {
                    recHeader.EInvoiceBuyerRegType = AcCustomer.EInvoiceRegType;
                }
                if (string.IsNullOrEmpty(recHeader.EInvoiceBuyerRegType))
                {
                    recHeader.EInvoiceBuyerRegType = "NRIC";
                }

                // The general registration number is resolved again by the same rule, and this
                // value is the one copied into the type-specific field below.
                if (docHeader.EInvoiceRegNumber_Buyer != null)
                {
                    recHeader.EInvoiceRegNumber_Buyer = docHeader.EInvoiceRegNumber_Buyer;
                }
                else
                {
                    recHeader.EInvoiceRegNumber_Buyer = AcCustomer.EInvoiceRegNumber;
                }

                // Here the number for the buyer's registration type is always copied from the
                // general registration number. The customer's per-type number fields are not read,
                // unlike the branch above. An unrecognised type fills none of the four fields.
                if (recHeader.EInvoiceBuyerRegType == "NRIC")
                {
                    // Example: type "NRIC" with a request number "X1" stores "X1" in both the
                    // general and the NRIC column, whatever the customer's own NRIC field holds.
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

                // SST number: request wins when not null, and an empty result becomes "NA".
                if (docHeader.EInvoiceRegSSTNumber_Buyer != null)
                {
                    recHeader.EInvoiceRegSSTNumber_Buyer = docHeader.EInvoiceRegSSTNumber_Buyer;
                }
                else
                {
                    recHeader.EInvoiceRegSSTNumber_Buyer = AcCustomer.EInvoiceRegSSTNumber;
                }
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegSSTNumber_Buyer))
                {
                    recHeader.EInvoiceRegSSTNumber_Buyer = "NA";
                }

                // Email: the same rule, with "NA" for an empty result.
                if (docHeader.EInvoiceRegEmail_Buyer != null)
                {
                    recHeader.EInvoiceRegEmail_Buyer = docHeader.EInvoiceRegEmail_Buyer;
                }
                else
                {
                    recHeader.EInvoiceRegEmail_Buyer = AcCustomer.EInvoiceRegEmail;
                }
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegEmail_Buyer))
                {
                    recHeader.EInvoiceRegEmail_Buyer = "NA";
                }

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

                // Postal zone: request wins when not null, and an empty result becomes "NA".
                if (docHeader.EInvoiceAddressPostalZone_Buyer != null)
                {
                    recHeader.EInvoiceAddressPostalZone_Buyer = docHeader.EInvoiceAddressPostalZone_Buyer;
                }
                else
                {
                    recHeader.EInvoiceAddressPostalZone_Buyer = AcCustomer.EInvoiceAddressPostalZone;
                }

                if (string.IsNullOrEmpty(recHeader.EInvoiceAddressPostalZone_Buyer))
                {
                    recHeader.EInvoiceAddressPostalZone_Buyer = "NA";
                }

                // City: the same rule as the postal zone.
                if (docHeader.EInvoiceAddressCityName_Buyer != null)
                {
                    recHeader.EInvoiceAddressCityName_Buyer = docHeader.EInvoiceAddressCityName_Buyer;
                }
                else
                {
                    recHeader.EInvoiceAddressCityName_Buyer = AcCustomer.EInvoiceAddressCityName;
                }

                if (string.IsNullOrEmpty(recHeader.EInvoiceAddressCityName_Buyer))
                {
                    recHeader.EInvoiceAddressCityName_Buyer = "NA";
                }

                // State: request wins when not null; an empty result takes the fixed state code.
                if (docHeader.AcEInvoiceAddressStateID_Buyer != null)
                {
                    recHeader.AcEInvoiceAddressStateID_Buyer = docHeader.AcEInvoiceAddressStateID_Buyer;
                }
                else
                {
                    recHeader.AcEInvoiceAddressStateID_Buyer = AcCustomer.AcEInvoiceAddressStateID;
                }
                if (string.IsNullOrEmpty(recHeader.AcEInvoiceAddressStateID_Buyer))
                {
                    recHeader.AcEInvoiceAddressStateID_Buyer = "17";
                }

                // Country: request wins when not null; an empty result takes the fixed country
                // code.
                if (docHeader.AcEInvoiceAddressCountryID_Buyer != null)
                {
                    recHeader.AcEInvoiceAddressCountryID_Buyer = docHeader.AcEInvoiceAddressCountryID_Buyer;
                }
                else
                {
                    recHeader.AcEInvoiceAddressCountryID_Buyer = AcCustomer.AcEInvoiceAddressCountryID;
                }
                if (string.IsNullOrEmpty(recHeader.AcEInvoiceAddressCountryID_Buyer))
                {
                    recHeader.AcEInvoiceAddressCountryID_Buyer = "MYS";
                }

                // Contact number: request wins when not null, and an empty result becomes "NA".
                if (docHeader.EInvoiceRegContactNumber_Buyer != null)
                {
                    recHeader.EInvoiceRegContactNumber_Buyer = docHeader.EInvoiceRegContactNumber_Buyer;
                }
                else
                {
                    recHeader.EInvoiceRegContactNumber_Buyer = AcCustomer.EInvoiceRegContactNumber;
                }
                if (string.IsNullOrEmpty(recHeader.EInvoiceRegContactNumber_Buyer))
                {
                    recHeader.EInvoiceRegContactNumber_Buyer = "NA";
                }
            }

            // When the helper returns null, version "1.0" is used.
            string EInvoiceVersion = await eInvoiceHelper.InitEInvoiceData(companySettings.AcCompanyID);
            // The helper takes the company ID, so the version can differ between companies in one
            // tenant database.
            if (EInvoiceVersion != null)
            {
                recHeader.EInvoiceVersion = EInvoiceVersion;
            }
            else
            {
                recHeader.EInvoiceVersion = "1.0";
            }
            // The e-invoice document number is the invoice number itself.
            recHeader.EInvoiceDocumentNumber = docHeader.AcCusInvoiceMID;
            recHeader.EInvoiceValidationUUID_Original = string.Empty;
            recHeader.EInvoiceCancelReason = string.Empty;

            // Only the date part is kept; the time portion of DocumentDate is dropped.
            recHeader.EInvoiceDate = docHeader.DocumentDate.Date;
            // The date part comes from the document date and the time of day from the server's
            // local clock. This is not the UTC+8 offset used for CreateDate.
            recHeader.EInvoiceDateTime = docHeader.DocumentDate.Date.Add(DateTime.Now.TimeOfDay);
            recHeader.EInvoiceIssuerDigitalSignature = string.Empty;
            // The e-invoice currency comes from the customer record, not from the invoice currency
            // chosen below.
            recHeader.AcEInvoiceCurrencyID = AcCustomer.AcCurrencyID;
            // The e-invoice rate is fixed at 1, whatever rate is stored on the invoice itself.
            recHeader.EInvoiceCurrencyRate = decimal.One;
            recHeader.AcEInvoiceBillingFrequencyID = null;
            recHeader.AcEInvoiceItemTaxTypeID_Document ??= string.Empty;
            recHeader.EInvoiceDocumentTaxAmountPerTaxType = decimal.Zero;
            recHeader.EInvoiceDocumentTotalTaxableAmountPerTaxType = decimal.Zero;
            recHeader.EInvoiceDocumentTaxExemptionDetails = null;
            recHeader.EInvoiceDocumentAmountExemptedFromTax = decimal.Zero;
            // Example: a line with ItemDiscountAmountWithoutGST 4 and ItemDiscountAmount 5
            // contributes 9 to this total.
            recHeader.EInvoiceTotalDiscountValue = (docDetails.Sum(x => x.ItemDiscountAmountWithoutGST) + docDetails.Sum(x => x.ItemDiscountAmount));
            // The rounding amount is the header's cent balance from the request, not a value
            // computed from the lines.
            recHeader.EInvoiceRoundingAmount = docHeader.DocumentCentBalance;
            recHeader.EInvoiceTotalFeeChargeAmount = decimal.Zero;
            // Total tax is the sum of line GST amounts; the document-level tax-type amounts above
            // stay zero.
            recHeader.EInvoiceTotalTaxAmount = docDetails.Sum(x => x.ItemGSTAmount);
            recHeader.EInvoiceTotalNetAmount = docDetails.Sum(x => x.ItemTotalPrice);
            // Example: lines with TotalPriceWithoutGST of 120 and 80 and discounts of 6 and 4 give
            // 200 - 10 = 190.
            recHeader.EInvoiceTotalExcludingTax = (docDetails.Sum(x => x.ItemTotalPriceWithoutGST) - docDetails.Sum(x => x.ItemDiscountAmount));
            // Including-tax and payable totals both equal the sum of ItemTotalPrice; the cent
            // balance is not added to either.
            recHeader.EInvoiceTotalIncludingTax = docDetails.Sum(x => x.ItemTotalPrice);
            recHeader.EInvoiceTotalPayableAmount = docDetails.Sum(x => x.ItemTotalPrice);
            recHeader.AcEInvoicePaymentModeID = null;
            recHeader.EInvoiceSupplierBankAccountNumber = null;
            recHeader.EInvoicePaymentTerms = null;
            recHeader.EInvoicePrePaymentAmount = decimal.Zero;
            recHeader.EInvoicePrePaymentReferenceNumber = null;
            recHeader.EInvoiceBillReferenceNumber = null;
            // Shipping recipient details are marked not applicable and billing as the same as
            // shipping, so every recipient field below is left null or a fixed default.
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
            // Additional discounts, fees and other charges are all zero with other charges
            // disabled, so these never change the totals above.
            recHeader.EInvoiceAdditionalDiscountAmount = decimal.Zero;
            recHeader.EInvoiceAdditionalFeeAmount = decimal.Zero;
            recHeader.EInvoiceOtherChargesIsEnabled = "N";
            recHeader.EInvoiceOtherChargesAmount = decimal.Zero;
            recHeader.EInvoiceOtherChargesReason = null;

            // Department, job and the discount, tax and trade accounts all come from the company
            // settings, not from the request.
            recHeader.AcAccountDepartmentID = cs.AcAccountDepartmentID;
            recHeader.AcAccountJobID = cs.AcAccountJobID;
            recHeader.AcCompanyID = companyId;
            recHeader.AccountNoDiscount = cs.AccountNoSalesDiscount;
            recHeader.AccountNoTax = cs.AccountNoSalesTax;
            recHeader.AccountNoTrade = cs.AccountNoTradeDebtorControl;
            // Country is stored as an empty string, not null.
            recHeader.AcCountryID = "";
            // A request currency or term wins over the customer's defaults.
            recHeader.AcCurrencyID = docHeader.AcCurrencyID ?? cust.CurrencyInfo.CurrencyID;
            recHeader.AcCusInvoiceMID = docHeader.AcCusInvoiceMID;
            recHeader.AcCustomerID = docHeader.AcCustomerID;
            recHeader.AcLocationID = docHeader.AcLocationID;
            // An empty salesman counts as not provided and falls back to the customer's salesman.
            // Currency and term fall back only when the request value is null, so an empty string
            // there is stored.
            recHeader.AcSalesmanID = !string.IsNullOrEmpty(docHeader.AcSalesmanID) ? docHeader.AcSalesmanID : cust.AcSalesmanID;
            // As with currency, a request term wins over the customer's term only when it is not
            // null.
            recHeader.AcTermID = docHeader.AcTermID ?? cust.TermInfo.ID;
            recHeader.CreateBy = docHeader.CreateBy;
            // Stores wall-clock time at a fixed UTC+8 offset with no daylight saving, whatever
            // time zone the server runs in. The same offset is used for EditDate and for the
            // detail rows.
            recHeader.CreateDate = DateTime.UtcNow.AddHours(8);
            // The currency rate is taken from the request unchanged and is not checked against the
            // currency chosen above.
            recHeader.CurrencyRate = docHeader.CurrencyRate;
            // Header totals are sums of the line values sent in the request; nothing is recomputed
            // from price and quantity. Net, final and item total price all equal the sum of
            // ItemTotalPrice, and the cent balance comes from the request unchanged. For example,
            // lines of 100.00 and 50.50 give 150.50 for each of the three.
            recHeader.DocumentItemGrossTotal = docDetails.Sum(x => x.ItemGrossTotal);
            // The header discount totals are straight sums of the line discount amounts sent in
            // the request.
            recHeader.DocumentItemDiscountTotal = docDetails.Sum(x => x.ItemDiscountAmount);
            recHeader.DocumentItemTotalPrice = docDetails.Sum(x => x.ItemTotalPrice);
            recHeader.DocumentNetAmount = docDetails.Sum(x => x.ItemTotalPrice);
            recHeader.DocumentCentBalance = docHeader.DocumentCentBalance;
            recHeader.DocumentFinalAmount = docDetails.Sum(x => x.ItemTotalPrice);
            recHeader.DocumentDate = docHeader.DocumentDate.Date;
            recHeader.DocumentDiscountAmount = docDetails.Sum(x => x.ItemDiscountAmount);
            recHeader.DocumentDiscountType = docDetails.Sum(x => x.ItemDiscountAmount);
            recHeader.DocumentItemDiscountAmountWithGST = docDetails.Sum(x => x.ItemDiscountAmountWithGST);
            recHeader.DocumentItemDiscountAmountWithoutGST = docDetails.Sum(x => x.ItemDiscountAmountWithoutGST);
            recHeader.DocumentItemGrossTotalWithGST = docDetails.Sum(x => x.ItemGrossTotalWithGST);
            recHeader.DocumentItemGrossTotalWithoutGST = docDetails.Sum(x => x.ItemGrossTotalWithoutGST);
            recHeader.DocumentItemGSTAmount = docDetails.Sum(x => x.ItemGSTAmount);
            recHeader.DocumentItemLocalGSTAmount = docDetails.Sum(x => x.ItemLocalGSTAmount);
            recHeader.DocumentItemTotalPriceWithGST = docDetails.Sum(x => x.ItemTotalPriceWithGST);
            recHeader.DocumentItemTotalPriceWithoutGST = docDetails.Sum(x => x.ItemTotalPriceWithoutGST);
            // The local cent balance comes from the request; the local totals below are sums of
            // the lines' local amounts.
            recHeader.DocumentLocalCentBalance = docHeader.DocumentLocalCentBalance;
            recHeader.DocumentLocalDiscountAmount = docDetails.Sum(x => x.ItemLocalDiscountAmount);
            // Local final, local total price and local net amount all equal the sum of
            // ItemLocalTotalPrice.
            recHeader.DocumentLocalFinalAmount = docDetails.Sum(x => x.ItemLocalTotalPrice);
            recHeader.DocumentLocalItemDiscountTotalWithGST = docDetails.Sum(x => x.ItemLocalDiscountAmountWithGST);
            recHeader.DocumentLocalItemDiscountTotalWithoutGST = docDetails.Sum(x => x.ItemLocalDiscountAmountWithoutGST);
            recHeader.DocumentLocalItemGrossTotal = docDetails.Sum(x => x.ItemLocalGrossTotal);
            recHeader.DocumentLocalItemGrossTotalWithGST = docDetails.Sum(x => x.ItemLocalGrossTotalWithGST);
            recHeader.DocumentLocalItemGrossTotalWithoutGST = docDetails.Sum(x => x.ItemLocalGrossTotalWithoutGST);
            recHeader.DocumentLocalItemTotalPrice = docDetails.Sum(x => x.ItemLocalTotalPrice);
            recHeader.DocumentLocalNetAmount = docDetails.Sum(x => x.ItemLocalTotalPrice);
            // The note is always empty; remark, your-reference and reference number below default
            // to empty when null.
            recHeader.DocumentNote = "";
            recHeader.DocumentRemark = docHeader.DocumentRemark ?? "";
            recHeader.DocumentYourReference = docHeader.DocumentYourReference ?? "";
            // A new invoice records its creator as the editor, with the same UTC+8 clock for
            // EditDate.
            recHeader.EditBy = docHeader.CreateBy;
            recHeader.EditDate = DateTime.UtcNow.AddHours(8);
            recHeader.ExportDeclarationNumber = "";
            recHeader.ExtraRemark1 = "";
            recHeader.ExtraRemark2 = "";
            recHeader.ExtraRemark3 = "";
            recHeader.ExtraRemark4 = "";
            // A new invoice is never cancelled and never a deposit transaction.
            recHeader.IsCancel = "N";
            recHeader.IsDepositTransaction = "N";
            // The GST, SLT, SVT and cent-rounding flags are taken from the request as sent.
            recHeader.IsEnableGST = docHeader.IsEnableGST;
            recHeader.IsEnableSLT = docHeader.IsEnableSLT;
            recHeader.IsEnableSVT = docHeader.IsEnableSVT;
            recHeader.IsRoundCent = docHeader.IsRoundCent;
            // A null reference number is stored as an empty string.
            recHeader.RefDocumentNo = docHeader.RefDocumentNo ?? "";
            // A missing AddressInfo block gives empty ship-to fields rather than nulls.
            recHeader.ShipToAddress1 = docHeader.AddressInfo?.ShipToAddress1 ?? "";
            recHeader.ShipToAddress2 = docHeader.AddressInfo?.ShipToAddress2 ?? "";
            recHeader.ShipToAddress3 = docHeader.AddressInfo?.ShipToAddress3 ?? "";
            recHeader.ShipToAddress4 = docHeader.AddressInfo?.ShipToAddress4 ?? "";
            recHeader.ShipToAttention = docHeader.AddressInfo?.ShipToAttention ?? "";
            recHeader.ShipToContact1 = docHeader.AddressInfo?.ShipToContact1 ?? "";
            recHeader.ShipToContact2 = docHeader.AddressInfo?.ShipToContact2 ?? "";
            recHeader.ShipToFax = docHeader.AddressInfo?.ShipToFax ?? "";
            recHeader.ShipToPhone1 = docHeader.AddressInfo?.ShipToPhone1 ?? "";
            recHeader.ShipToPhone2 = docHeader.AddressInfo?.ShipToPhone2 ?? "";
            // Ship-to remark, ship-via and the SST exemption certificate are always empty for
            // invoices made here.
            recHeader.ShipToRemark = "";
            recHeader.ShipToShipVia = "";
            recHeader.SSTExemptionCertNumber = "";
            // The stamp starts at zero for a new row.
            recHeader.Stamp = 0;
            // Returned as object so that InsertMasterRecord can hand it straight to Dapper for
            // parameter binding.
            return recHeader;
        }


        /// <summary>
        /// Inserts the header row in one parameterised statement on the caller's transaction.
        /// </summary>
        private async Task InsertMasterRecord(Microsoft.Data.SqlClient.SqlConnection connection, Microsoft.Data.SqlClient.SqlTransaction transaction, object masterRecord)
        {
            // The catch only rethrows with the stack trace preserved; CreateInvoice's catch builds
            // the message.
            try
            {
                // The column list and the VALUES list must stay in the same order, and each @name
                // must match a property of the entity. For a text command Dapper sends only
                // parameters named in the SQL, so a value set on the entity is stored only if its
                // column appears here.
                string sql = @"
            INSERT INTO AcCusInvoiceM (
                AcAccountDepartmentID, AcAccountJobID, AcCompanyID, AccountNoDiscount, AccountNoTax, AccountNoTrade,
                AcCountryID, AcCurrencyID, AcCusInvoiceMID, AcCustomerID, AcLocationID, AcSalesmanID, AcTermID,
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
                EInvoiceCurrencyRate, AcEInvoiceBillingFrequencyID, 
                AcEInvoiceItemTaxTypeID_Document, EInvoiceDocumentTaxAmountPerTaxType, EInvoiceDocumentTotalTaxableAmountPerTaxType, EInvoiceDocumentTaxExemptionDetails,
                EInvoiceDocumentAmountExemptedFromTax, EInvoiceTotalDiscountValue, EInvoiceRoundingAmount, EInvoiceTotalFeeChargeAmount, EInvoiceTotalTaxAmount,
                EInvoiceTotalNetAmount, EInvoiceTotalExcludingTax, EInvoiceTotalIncludingTax, EInvoiceTotalPayableAmount, AcEInvoicePaymentModeID,
                EInvoiceSupplierBankAccountNumber, EInvoicePaymentTerms, EInvoicePrePaymentAmount, 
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
                @AcCountryID, @AcCurrencyID, @AcCusInvoiceMID, @AcCustomerID, @AcLocationID, @AcSalesmanID, @AcTermID,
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
                @EInvoiceCurrencyRate, @AcEInvoiceBillingFrequencyID, 
                @AcEInvoiceItemTaxTypeID_Document, @EInvoiceDocumentTaxAmountPerTaxType, @EInvoiceDocumentTotalTaxableAmountPerTaxType, @EInvoiceDocumentTaxExemptionDetails,
                @EInvoiceDocumentAmountExemptedFromTax, @EInvoiceTotalDiscountValue, @EInvoiceRoundingAmount, @EInvoiceTotalFeeChargeAmount, @EInvoiceTotalTaxAmount,
                @EInvoiceTotalNetAmount, @EInvoiceTotalExcludingTax, @EInvoiceTotalIncludingTax, @EInvoiceTotalPayableAmount, @AcEInvoicePaymentModeID,
                @EInvoiceSupplierBankAccountNumber, @EInvoicePaymentTerms, @EInvoicePrePaymentAmount, 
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

                // The affected-row count is not checked; a failing insert surfaces as an exception
                // instead.
                await connection.ExecuteAsync(sql, masterRecord, transaction: transaction);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds one AcCusInvoiceD per request line, in request order. It fills in defaults for
        /// null match and remark fields and checks matching quantities against the source document.
        /// The first problem stops the loop and is returned in ErrorInPreparationOfDetail.
        /// </summary>
        private async Task<PrepareDetailRecords> PrepareDetailRecords(Microsoft.Data.SqlClient.SqlConnection connection, Microsoft.Data.SqlClient.SqlTransaction transaction,
                                               List<InvoiceDetail> docDetails, string InvoiceId, string companyId,
                                               CompanySystemSetting companySettings, string CreateBy)
        {
            // ErrorInPreparationOfDetail stays null unless a line fails, and CreateInvoice checks
            // it before inserting anything.
            PrepareDetailRecords prepareDetail = new PrepareDetailRecords();

            // Lines are added in request order, so insert order and ItemNo follow the request.
            prepareDetail.CusInvoiceDetails = new List<AcCusInvoiceD>();
            // Line numbers start at 1 for every invoice.
            int itemNo = 1;
            // Each pass runs a stock lookup for the line. NULLIF in that query turns an empty
            // account string into NULL, so the ?? below falls back to the company account. For
            // example, a stock row with AccountNoSales = '' uses the company AccountNoSales.
            foreach (var detail in docDetails)
            {
                // Unlike the validation check, this lookup is limited to the invoice's company.
                // stockInfo is null when no row matches, and the null-conditional fallbacks below
                // handle that case.
                var stockInfo = await connection.QueryFirstOrDefaultAsync(
                @"SELECT AcStockID, AcStockUOMID, StockBarcode, NULLIF(AccountNoSales,'') AS AccountNoSales, NULLIF(AccountNoSalesReturn,'') AS AccountNoSalesReturn, AcEInvoiceItemTaxTypeID, AcEInvoiceItemClassificationID 
                  FROM Acvw_AcStockCompany 
                  WHERE AcCompanyID = @AcCompanyID AND AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID",
                new { AcCompanyID = companyId, AcStockID = detail.AcStockID, AcStockUOMID = detail.AcStockUOMID }, transaction);

                // Quantity zero or above counts as a sale and uses the sales account; only a
                // negative quantity uses the sales-return account. In each case the stock-level
                // account wins over the company default when it is not null.
                string accountNoItem = detail.ItemQuantity >= 0 ? (stockInfo?.AccountNoSales ?? companySettings.AccountNoSales)
                                                                        : (stockInfo?.AccountNoSalesReturn ?? companySettings.AccountNoSalesReturn);

                // ItemRemark1 is made non-null here because the e-invoice description below calls
                // Length and Substring on it.
                if (detail.ItemRemark1.IsNullOrEmpty())
                {
                    // The request object is changed in place, so later code that reads this line
                    // sees the defaulted values.
                    detail.ItemRemark1 = "";
                }
                if (detail.MatchIsActive == null)
                {
                    // A line with no match flag is treated as not matched.
                    detail.MatchIsActive = "N";
                }
                if (detail.MatchType == null)
                {
                    // Match type and document number become empty strings and are stored that way
                    // for unmatched lines.
                    detail.MatchType = "";
                }
                if (detail.MatchDocumentNo == null)
                {
                    detail.MatchDocumentNo = "";
                }

                // Null was replaced with "N" just above, so this block is skipped only for an
                // empty string. An empty value passes without the Y/N check and is stored as
                // empty.
                if (!string.IsNullOrEmpty(detail.MatchIsActive))
                {
                    if (!(detail.MatchIsActive == "Y" || detail.MatchIsActive == "N"))
                    {
                        // Matching is case-sensitive: "y" or "yes" fails this test and ends
                        // preparation with this message.
                        prepareDetail.ErrorInPreparationOfDetail = $"MatchIsActive value provided must be Y/N. Stock ID: {detail.AcStockID}; UOM ID {detail.AcStockUOMID}";
                        // The first invalid line ends preparation for the whole invoice.
                        // CreateInvoice then returns before any detail row is inserted, and the
                        // header insert is rolled back with the transaction.
                        return prepareDetail;
                    }
                    else
                    {
                        // Lines with "N" skip the source-document lookup entirely.
                        if (detail.MatchIsActive == "Y")
                        {
                            // Only lines with MatchIsActive "Y" look up the source document. An
                            // empty result means the match document does not exist and rejects the
                            // request.
                            var docStockMatchInfo = await connection.QueryAsync<DocumentStockMatchInfo>(
                                "EXEC dbo.pfGetDocumentStockMatchInfo @MatchType, @MatchDocumentNo, @MatchItemNo",
                                new { MatchType = detail.MatchType, MatchDocumentNo = detail.MatchDocumentNo, MatchItemNo = detail.MatchItemNo },
                                transaction);

                            // The procedure result is filtered again here on all four keys. When
                            // rows come back but none matches all of them, the balance check is
                            // skipped and the line is accepted.
                            if (docStockMatchInfo.Any())
                            {
                                var docStockMatchDetail = docStockMatchInfo
                                    .Where(d => d.DocumentNo == detail.MatchDocumentNo && d.AcStockID == detail.AcStockID && d.AcStockUOMID == detail.AcStockUOMID && d.ItemNo == detail.MatchItemNo)
                                    .FirstOrDefault();

                                // The balance is compared only when a returned row matches
                                // document number, stock, UOM and item number together. With a
                                // balance of 10, a quantity of 12 is rejected and a quantity of 10
                                // is accepted.
                                if (docStockMatchDetail != null)
                                {
                                    // Overmatching is the only quantity check; a negative quantity
                                    // always passes it.
                                    if (docStockMatchDetail.ItemBalanceQuantity < detail.ItemQuantity)
                                    {
                                        // The n4 format prints quantities with four decimals and
                                        // group separators, for example 12.0000.
                                        prepareDetail.ErrorInPreparationOfDetail = $"Quantity overmatched. Stock ID: {detail.AcStockID}; UOM ID {detail.AcStockUOMID}. Quantity: {detail.ItemQuantity:n4}; Quantity Available for Matching: {docStockMatchDetail.ItemBalanceQuantity:n4}";
                                        return prepareDetail;
                                    }
                                }
                            }
                            else
                            {
                                // An empty result means no line exists to match against, and the
                                // whole invoice is rejected.
                                prepareDetail.ErrorInPreparationOfDetail = $"Match document not exists. Stock ID: {detail.AcStockID}; UOM ID {detail.AcStockUOMID}. Quantity: {detail.ItemQuantity:n4}. Match Document Type: {detail.MatchType}; Match Document Number {detail.MatchDocumentNo}";
                                return prepareDetail;
                            }
                        }
                    }
                }

                // The line ID is a new GUID for each line. ItemNo starts at 1 and follows request
                // order.
                var detailRecord = new AcCusInvoiceD
                {
                    AcCusInvoiceDID = Guid.NewGuid().ToString(),
                    AcCusInvoiceMID = InvoiceId,
                    ItemNo = itemNo++,
                    ItemDisplaySeq = itemNo,
                    AcCompanyID = companyId,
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
                    ItemRemark1 = detail.ItemRemark1 ?? "",
                    ItemRemark2 = "",
                    MatchIsActive = detail.MatchIsActive ?? "N",
                    MatchType = detail.MatchType,
                    MatchDocumentNo = detail.MatchDocumentNo,
                    MatchItemNo = detail.MatchItemNo,
                    CreateBy = CreateBy,
                    CreateDate = DateTime.UtcNow.AddHours(8),
                    EditBy = CreateBy,
                    EditDate = DateTime.UtcNow.AddHours(8),
                    Stamp = 0,
                    AcTaxID = detail.AcTaxID,
                    ItemIsGSTInclusive = detail.ItemIsGSTInclusive,
                    ItemIsCapitalGoods = "N",
                    ItemGSTPercent = (decimal)detail.TaxPercent,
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
                    AccountNoItem = detail.AccountNo ?? accountNoItem,
                    AccountNoGST = companySettings.AccountNoGSTOutputControl,
                    AcAccountDepartmentID = companySettings.AcAccountDepartmentID,
                    AcAccountJobID = companySettings.AcAccountJobID,
                    AcTariffID = "",
                    StockBarcode = detail.StockBarcode ?? stockInfo?.StockBarcode ?? "",
                    ItemRemark3 = "",
                    EInvoiceItemDescription = detail.ItemRemark1.Length <= 300 ? detail.ItemRemark1 : detail.ItemRemark1.Substring(0, 300),
                    EInvoiceItemUnitPrice = detail.ItemUnitPrice,
                    EInvoiceItemTaxRate = decimal.Zero,
                    EInvoiceItemTaxAmount = decimal.Zero,
                    EInvoiceItemSubTotal = (detail.ItemUnitPrice * detail.ItemQuantity),
                    EInvoiceItemTotalExcludingTax = detail.ItemTotalPrice,
                    EInvoiceItemQuantity = detail.ItemQuantity,
                    EInvoiceItemMeasurement = detail.AcStockUOMID.Length <= 5 ? detail.AcStockUOMID : detail.AcStockUOMID.Substring(0, 5),
                    EInvoiceItemDiscountAmount = detail.ItemDiscountAmount,
                    AcEInvoiceItemTaxTypeID = stockInfo?.AcEInvoiceItemTaxTypeID ?? "06",
                    AcEInvoiceItemClassificationID = stockInfo?.AcEInvoiceItemClassificationID ?? "022"
                };

                // In the record built above, an AccountNo sent on the line wins over the stock or
                // company account chosen earlier, and the barcode comes from the request, then the
                // stock row, then an empty string. A stock row missing from the company lookup
                // leaves the fixed e-invoice tax type and classification codes in place.
                prepareDetail.CusInvoiceDetails.Add(detailRecord);
            }

            // An empty request list returns an empty line list with no error, and the invoice is
            // then created with a header only.
            return prepareDetail;
        }

        /// <summary>
        /// Inserts one line. Column values bind by property name from the AcCusInvoiceD object, as
        /// with the header insert.
        /// </summary>
        private async Task InsertDetailRecord(Microsoft.Data.SqlClient.SqlConnection connection, Microsoft.Data.SqlClient.SqlTransaction transaction, object detailRecord)
        {
            // As with the header, the column list and VALUES list must stay aligned, and each
            // @name must match an AcCusInvoiceD property.
            string sql = @"
            INSERT INTO AcCusInvoiceD (
                AcCusInvoiceDID, AcCusInvoiceMID, ItemNo, ItemDisplaySeq, AcCompanyID, AcStockID, AcStockUOMID,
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
                @AcCusInvoiceDID, @AcCusInvoiceMID, @ItemNo, @ItemDisplaySeq, @AcCompanyID, @AcStockID, @AcStockUOMID,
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

            // One command per line, on the caller's transaction.
            await connection.ExecuteAsync(sql, detailRecord, transaction: transaction);
        }

        /// <summary>
        /// Returns the saved invoice as stored, with lines ordered by ItemNo. The header is
        /// null-forgiven because it was inserted in the same transaction.
        /// </summary>
        private async Task<CreateInvoice> GetCreatedOrder(Microsoft.Data.SqlClient.SqlConnection connection, Microsoft.Data.SqlClient.SqlTransaction transaction, string InvoiceId)
        {
            // SELECT * is mapped onto InvoiceHeader by column name; columns with no matching
            // property are ignored.
            string queryMaster = "SELECT * FROM AcCusInvoiceM WHERE AcCusInvoiceMID = @AcCusInvoiceMID";
            var masterRecord = await connection.QueryFirstOrDefaultAsync<InvoiceHeader>(queryMaster, new { AcCusInvoiceMID = InvoiceId }, transaction);

            // ORDER BY ItemNo returns the lines in the same order they were numbered in
            // PrepareDetailRecords.
            string queryDetail = "SELECT * FROM AcCusInvoiceD WHERE AcCusInvoiceMID = @AcCusInvoiceMID ORDER BY ItemNo";
            var detailRecords = await connection.QueryAsync<InvoiceDetail>(queryDetail, new { AcCusInvoiceMID = InvoiceId }, transaction);

            // Both queries ran after posting, so the result reflects any changes the posting
            // procedures made to these rows.
            return new CreateInvoice
            {
                DocumentHeader = masterRecord!,
                DocumentDetails = detailRecords.ToList()
            };
        }

        /// <summary>
        /// Runs the posting procedures in a fixed order on the caller's transaction, each with a
        /// 600-second timeout. The first failure stops the rest and returns a message naming the
        /// step, and the caller then rolls everything back.
        /// </summary>
        private async Task<string> PostDocument(Microsoft.Data.SqlClient.SqlConnection connection, Microsoft.Data.SqlClient.SqlTransaction transaction, string documentNumber, string documentAsID, string documentDID,
                                        DateTime documentDate, bool isDefault)
        {
            // Holds the label of the procedure that is running, for the catch message below.
            string strPostingSteps = "";
            try
            {
                // The first procedure is called with the fixed argument 'RESET' next to the
                // document number.
                strPostingSteps = "Posting State";
                // Each procedure receives only the document number and finds the invoice rows
                // itself; because all run on one transaction, each sees the writes of the ones
                // before it.
                await connection.ExecuteAsync("EXEC dbo.pfPostCusInvoicePostingState @DocumentNumber, 'RESET'",
                    new { DocumentNumber = documentNumber }, transaction: transaction, commandTimeout: 600);

                strPostingSteps = "Posting Matching";
                // Matching runs before the statement, e-invoice, GST, account, member point and
                // stock steps, in the order written here.
                await connection.ExecuteAsync("EXEC dbo.pfPostCusInvoiceMatching @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction: transaction, commandTimeout: 600);

                strPostingSteps = "Posting Statement";
                await connection.ExecuteAsync("EXEC dbo.pfPostCusInvoiceToStatement @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction: transaction, commandTimeout: 600);

                strPostingSteps = "Posting EInvoice";
                await connection.ExecuteAsync("EXEC dbo.pfPostCusInvoiceEInvoice @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction: transaction, commandTimeout: 600);

                strPostingSteps = "Posting GST";
                await connection.ExecuteAsync("EXEC dbo.pfPostCusInvoiceGST @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction: transaction, commandTimeout: 600);

                strPostingSteps = "Posting Account";
                await connection.ExecuteAsync("EXEC dbo.pfPostCusInvoiceAccount @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction: transaction, commandTimeout: 600);

                strPostingSteps = "Posting Member Point";
                await connection.ExecuteAsync("EXEC dbo.pfPostCusInvoiceMemberPoint @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction: transaction, commandTimeout: 600);

                // Stock posting runs before the auto-BOM step.
                strPostingSteps = "Posting Stock";
                await connection.ExecuteAsync("EXEC dbo.pfPostCusInvoiceStock @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction: transaction, commandTimeout: 600);

                strPostingSteps = "Posting Stock AUTO BOM";
                await connection.ExecuteAsync("EXEC dbo.pfPostCusInvoiceStockAutoBOM @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction: transaction, commandTimeout: 600);

                // This label covers only the delete below.
                strPostingSteps = "Posting SQL Accounting Sync";
                // Removes any existing upload rows for this document number.
                await connection.ExecuteAsync("DELETE AcSQLAccUploadCusInvoice WHERE DocumentNo = @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction: transaction, commandTimeout: 600);


                // The next document number is advanced only when isDefault is set, and only after
                // every posting step has succeeded. It uses the company ID that CreateInvoice
                // stored in the CompanyID field.
                if (isDefault)
                {
                    // Reached only after all posting steps and the delete have succeeded, so a
                    // failed posting never advances the number. A failure here is returned without
                    // the step prefix.
                    string failResponse = await documentHelper.UpdateNextDocumentNumber(connection, documentAsID, documentDID, CompanyID, transaction, documentDate);
                    if (!failResponse.IsNullOrEmpty())
                    {
                        return failResponse;
                    }
                }

                // Null tells Handle that posting succeeded and it may read back and commit.
                return null; // success
            }
            catch (Exception ex)
            {
                // Example: a timeout in the stock procedure gives "Document failed to post at step
                // Posting Stock. Document Number: INV1. Error: ..."; Handle then rolls back every
                // posting step.
                return $"Document failed to post at step {strPostingSteps}. Document Number: {documentNumber}. Error: {ex.Message}";
            }
        }

    }

}
