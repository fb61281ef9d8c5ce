/*
 * Creates a customer sales order in a tenant's own SQL Server database and returns the stored
 * order. Handle finds the tenant's configuration through the application DbContext, opens a
 * connection from its stored connection string and starts one SqlTransaction. The same connection
 * and transaction then pass through validation, master and detail inserts, posting and a
 * read-back. Every step reports failure as a non-empty message string, and Handle turns that into
 * a BadRequest envelope. The instance fields LockingToken and CompanyID carry values between the
 * steps, so CreateSalesOrder must run before PostDocument.
 */
using Dapper;
using FluentValidation;
using MediatR;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.SalesOrder;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using JalreTro.Application.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Commands.CreateSalesOrder
{
    /// <summary>
    /// MediatR handler for CreateSalesOrderCommand. It mixes Entity Framework, used only for the
    /// configuration lookup, with Dapper for all work on the tenant database.
    /// </summary>
    public class CreateSalesOrderCommandHandler : IRequestHandler<CreateSalesOrderCommand, Envelope<CreateSalesOrderResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly DapperHelper _dapperHelper;
        /// <summary>
        /// Each handler instance creates its own DocumentHelper. All of its calls here receive the
        /// caller's connection and transaction, so their work is part of the same unit that Handle
        /// commits or rolls back.
        /// </summary>
        private DocumentHelper documentHelper = new DocumentHelper();
        /// <summary>
        /// Set to a new GUID string at the start of each Handle call. ValidateRequest uses the same
        /// value to lock, look up and delete the auto-number lock.
        /// </summary>
        private string LockingToken = string.Empty;
        /// <summary>
        /// Stays empty until CreateSalesOrder copies in the company of the order's location.
        /// PostDocument then passes it to UpdateNextDocumentNumber, so that call sees the company
        /// only if CreateSalesOrder ran first.
        /// </summary>
        private string CompanyID = string.Empty;

        public CreateSalesOrderCommandHandler(
            IApplicationDbContext dbContext,
            DapperHelper dapperHelper)
        {
            _dbContext = dbContext;
            _dapperHelper = dapperHelper;
        }

        /// <summary>
        /// Runs four steps in a fixed order: validate, insert, post, read back. A non-empty message
        /// from any step returns BadRequest straight away. The commit happens only after the
        /// read-back succeeds. Exceptions thrown inside the transaction block lead to an explicit
        /// rollback. Exceptions thrown before the connection opens, such as in the configuration
        /// lookup, reach the outer catch.
        /// </summary>
        public async Task<Envelope<CreateSalesOrderResponse>> Handle(CreateSalesOrderCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var response = new CreateSalesOrderResponse();

                // The token is set before any database work so every lock operation in
                // ValidateRequest shares one value for this request.
                LockingToken = Guid.NewGuid().ToString();

                // Get database connection
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                    .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() &&
                                dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                    .FirstOrDefaultAsync(cancellationToken);

                // The lookup compares both IDs as upper-cased strings, so the match ignores case.
                // If no row matches, the request ends before any connection to the tenant database
                // is made.
                if (galsaroConfig == null)
                {
                    return Envelope<CreateSalesOrderResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
                }

                // This sets a process-wide System.Transactions setting. It is applied only on
                // Windows, because the guard skips it on other platforms.
                if (OperatingSystem.IsWindows())
                TransactionManager.ImplicitDistributedTransactions = true;

                // The configuration's GalsaroConStr goes through
                // EncryptionService.DecodeFromBase64, and the result is the connection string. The
                // using block closes the connection on every return path.
                using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    conn.Open();

                    // Every query and command below takes this transaction. On an early BadRequest
                    // return, the transaction is disposed without a commit, and ADO.NET rolls back
                    // any work that was not committed.
                    using (var transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            // 1. Validate Request
                            var errorValidate = await ValidateRequest(conn, transaction, request);
                            // ValidateRequest returns null when nothing is wrong. Otherwise it
                            // returns one message, which may join several problems with
                            // semicolons.
                            if (!errorValidate.IsNullOrEmpty())
                            {
                                return Envelope<CreateSalesOrderResponse>.Result.BadRequest(errorValidate, false);
                            }

                            // 2. Create Sales Order
                            var errorCreate = await CreateSalesOrder(conn, transaction, request);
                            // A failure here can come after the master row, and maybe some detail
                            // rows, are already written. The uncommitted transaction is then
                            // discarded when it is disposed.
                            if (!errorCreate.IsNullOrEmpty())
                            {
                                return Envelope<CreateSalesOrderResponse>.Result.BadRequest(errorCreate, false);
                            }

                            // 3. Post Document
                            var errorPost = await PostDocument(conn, transaction,
                                request.SalesOrderHeader.AcCusSalesOrderMID,
                                request.DocumentAsID,
                                request.DocumentDID,
                                request.SalesOrderHeader.DocumentDate,
                                request.IsDefault);

                            // PostDocument gets the DocumentAsID and DocumentDID from the request.
                            // It uses the CompanyID field that CreateSalesOrder set during step 2.
                            if (!errorPost.IsNullOrEmpty())
                            {
                                return Envelope<CreateSalesOrderResponse>.Result.BadRequest(errorPost, false);
                            }

                            // 4. Get Created Order
                            var createdOrder = await GetCreatedOrder(conn, transaction, request.SalesOrderHeader.AcCusSalesOrderMID);

                            // The response ID is the document number taken from the request
                            // header. It is not read back from the database.
                            response.ApiResult.Id = request.SalesOrderHeader.AcCusSalesOrderMID;
                            response.ApiResult.SuccessMessage = "Sales order created successfully!";
                            response.CustomerSalesOrder = createdOrder;

                            // The commit comes after GetCreatedOrder, so a failure while reading
                            // back also discards the inserted and posted order.
                            await transaction.CommitAsync();

                            return Envelope<CreateSalesOrderResponse>.Result.Ok(response);
                        }
                        catch (Exception ex)
                        {
                            // This catch covers exceptions thrown directly by the steps or by the
                            // commit. The steps catch their own exceptions and turn them into
                            // messages, so those messages arrive through the error checks above
                            // instead.
                            await transaction.RollbackAsync();
                            return Envelope<CreateSalesOrderResponse>.Result.BadRequest(ex.Message, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Handles exceptions from outside the transaction block, such as the configuration
                // lookup, opening the connection or starting the transaction. The exception text
                // becomes the BadRequest message.
                return Envelope<CreateSalesOrderResponse>.Result.BadRequest(ex.Message, false);
            }
        }

        /// <summary>
        /// Checks that the document number is new, runs the auto-number lock sequence and checks
        /// that the referenced records exist. Existence problems are added to a list so that every
        /// one of them is reported. Errors from DocumentHelper return at once and drop anything
        /// collected so far.
        /// </summary>
        private async Task<string> ValidateRequest(SqlConnection connection, SqlTransaction transaction, CreateSalesOrderCommand request)
        {
            // Example: if both the location and the customer are missing, the result is "Location
            // not exists. Location ID: L1; Customer not exists. Customer ID: C1".
            var errors = new List<string>();
            string step = string.Empty;

            try
            {
                // Step holds the label of the check in progress. The catch at the end puts this
                // label into its message.
                step = "Check if sales order already exists";
                // Check if sales order already exists
                var existingOrder = await connection.QueryFirstOrDefaultAsync<int?>(
                    "SELECT 1 FROM AcCusSalesOrderM WHERE AcCusSalesOrderMID = @AcCusSalesOrderMID",
                    new { AcCusSalesOrderMID = request.SalesOrderHeader.AcCusSalesOrderMID },
                    transaction);

                // QueryFirstOrDefaultAsync<int?> gives null when no row matches. Any returned row
                // therefore means a master record already uses this document number.
                if (existingOrder.HasValue)
                {
                    errors.Add($"Record already exists. SalesOrder Number: {request.SalesOrderHeader.AcCusSalesOrderMID}");
                }

                // This asks DocumentHelper about the lock state for the document type given by
                // DocumentAsID. A non-empty ErrorMessage ends validation at once with that
                // message.
                var response = await documentHelper.DoAutoDocumentNumberCheckIsLock(connection,
                    request.DocumentAsID,
                    transaction);

                if (!response.ErrorMessage.IsNullOrEmpty())
                {
                    return response.ErrorMessage;
                }

                // A true result adds the same "Record already exists" message as the duplicate
                // check above. No lock is taken with this request's token in that case.
                if (response.Result)
                {
                    errors.Add($"Record already exists. SalesOrder Number: {request.SalesOrderHeader.AcCusSalesOrderMID}");
                }
                else
                {
                    // This tries to lock the auto-number with this request's LockingToken.
                    // CreateBy is passed as the user making the request.
                    var responseDocNoLock = await documentHelper.DoAutoDocumentNumberLock(connection,
                       request.SalesOrderHeader.CreateBy,
                       request.DocumentAsID,
                       transaction, LockingToken);

                    if (!responseDocNoLock.ErrorMessage.IsNullOrEmpty())
                    {
                        return responseDocNoLock.ErrorMessage;
                    }

                    // Every branch below that does not end in an error calls
                    // DoDeleteAutoNumberLockToken with the same token. So validation removes the
                    // lock it tried to take before it moves on to the location checks.
                    if (responseDocNoLock.Result)
                    {
                        // This checks whether a lock row with this request's token can be found.
                        // Only then does the code go on to the document-number check.
                        var responseTokenFound = await documentHelper.IsAutoNumberLockTokenFound(connection,
                          transaction, LockingToken);

                        if (!responseTokenFound.ErrorMessage.IsNullOrEmpty())
                        {
                            return responseTokenFound.ErrorMessage;
                        }

                        // The branches below run only when the lock call returned a true result.
                        if (responseTokenFound.Result)
                        {
                            // This asks whether the document number already exists for
                            // request.ObjectTarget.
                            var responseDocExists = await documentHelper.IsDocumentNumberExists(connection,
                           request.SalesOrderHeader.AcCusSalesOrderMID,
                           request.ObjectTarget,
                           transaction);

                            if (!responseDocExists.ErrorMessage.IsNullOrEmpty())
                            {
                                return responseDocExists.ErrorMessage;
                            }

                            // When the document number already exists,
                            // DoUpdateNextAutoNumberByLock runs under the same token, using the
                            // order's DocumentDate, before the token is deleted. When it does not
                            // exist, the else branch only deletes the token.
                            if (responseDocExists.Result)
                            {
                                // Unlike the helper calls above, this one and the delete return a
                                // plain string, where non-empty means failure.
                                var responseUpdateNumber = await documentHelper.DoUpdateNextAutoNumberByLock(connection, LockingToken,
                                    request.SalesOrderHeader.DocumentDate, transaction);

                                if (!responseUpdateNumber.IsNullOrEmpty())
                                {
                                    return responseUpdateNumber;
                                }

                                // This deletes the lock after the number update, so a failed
                                // update returns before the token is removed here.
                                var responseDelete = await documentHelper.DoDeleteAutoNumberLockToken(connection,
                                    LockingToken, transaction);

                                if (!responseDelete.IsNullOrEmpty())
                                {
                                    return responseDelete;
                                }
                            }
                            else
                            {
                                // The document number was not found, so only the lock token is
                                // removed.
                                var responseDelete = await documentHelper.DoDeleteAutoNumberLockToken(connection,
                                    LockingToken, transaction);

                                if (!responseDelete.IsNullOrEmpty())
                                {
                                    return responseDelete;
                                }
                            }
                        }
                        else
                        {
                            // The token was not found after locking. Deleting by token is still
                            // done.
                            var responseDelete = await documentHelper.DoDeleteAutoNumberLockToken(connection,
                                LockingToken, transaction);

                            if (!responseDelete.IsNullOrEmpty())
                            {
                                return responseDelete;
                            }
                        }
                    }
                    else
                    {
                        // The lock call returned false. Validation still deletes by this token
                        // before continuing.
                        var responseDelete = await documentHelper.DoDeleteAutoNumberLockToken(connection,
                                LockingToken, transaction);

                        if (!responseDelete.IsNullOrEmpty())
                        {
                            return responseDelete;
                        }
                    }
                }

                // From here on, each check adds a message to the error list instead of returning.
                // One request can therefore report several missing records.
                step = "Check if location exists";
                // Validate location exists
                var locationExists = await connection.QueryFirstOrDefaultAsync<int?>(
                    "SELECT 1 FROM AcLocation WHERE AcLocationID = @AcLocationID",
                    new { AcLocationID = request.SalesOrderHeader.AcLocationID },
                    transaction);

                // CreateSalesOrder reads the company from this same location. A location that
                // passes this check is what lets the company lookup find a row.
                if (!locationExists.HasValue)
                {
                    errors.Add($"Location not exists. Location ID: {request.SalesOrderHeader.AcLocationID}");
                }

                step = "Check if customer exists";
                // Validate customer exists
                var customerExists = await connection.QueryFirstOrDefaultAsync<int?>(
                    "SELECT 1 FROM AcCustomer WHERE AcCustomerID = @AcCustomerID",
                    new { AcCustomerID = request.SalesOrderHeader.AcCustomerID },
                    transaction);

                // The customer row checked here is the one CreateSalesOrder later reads for
                // default currency, term and salesman.
                if (!customerExists.HasValue)
                {
                    errors.Add($"Customer not exists. Customer ID: {request.SalesOrderHeader.AcCustomerID}");
                }

                step = "Check salesman if provided";
                // Validate salesman if provided
                if (!string.IsNullOrEmpty(request.SalesOrderHeader.AcSalesmanID))
                {
                    // The salesman is checked only when the header gives a non-empty AcSalesmanID.
                    // An empty value is allowed, and PrepareMasterRecord then falls back to the
                    // customer's salesman.
                    var salesmanExists = await connection.QueryFirstOrDefaultAsync<int?>(
                        "SELECT 1 FROM AcSalesman WHERE AcSalesmanID = @AcSalesmanID",
                        new { AcSalesmanID = request.SalesOrderHeader.AcSalesmanID },
                        transaction);

                    if (!salesmanExists.HasValue)
                    {
                        errors.Add($"Salesman not exists. Salesman ID: {request.SalesOrderHeader.AcSalesmanID}");
                    }
                }

                step = "Validate stock items";
                // Validate stocks
                foreach (var detail in request.SalesOrderDetails)
                {
                    // Lines whose stock ID or UOM ID is null or empty are skipped here, so they
                    // pass validation without any stock check. Checked lines must match a
                    // stock/UOM pair in Acvw_AcStockCompany for any company.
                    if (!string.IsNullOrEmpty(detail.AcStockID) && !string.IsNullOrEmpty(detail.AcStockUOMID))
                    {
                        var stockExists = await connection.QueryFirstOrDefaultAsync<int?>(
                            "SELECT 1 FROM Acvw_AcStockCompany WHERE AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID",
                            new { AcStockID = detail.AcStockID, AcStockUOMID = detail.AcStockUOMID },
                            transaction);

                        if (!stockExists.HasValue)
                        {
                            errors.Add($"Stock not exists. Stock ID: {detail.AcStockID}; UOM ID: {detail.AcStockUOMID}");
                        }
                    }
                }

                // Problems are joined with "; " in the order they were found.
                if (errors.Any())
                {
                    return string.Join("; ", errors);
                }

                // Null, not an empty string, means success. Handle tests the result with
                // IsNullOrEmpty, so either value would count as success.
                return null; // No errors
            }
            catch (Exception ex)
            {
                // Exceptions become a message that includes the last step label and the document
                // number, so the caller sees where validation stopped.
                return $"Error while validating sales order at step {step}. DocumentNo : {request.SalesOrderHeader.AcCusSalesOrderMID} Error : {ex.Message}";
            }
        }

        /// <summary>
        /// Loads company and customer defaults, builds and inserts the master row, then builds and
        /// inserts one detail row per request line. It also sets the CompanyID field that
        /// PostDocument depends on. Returns null on success, or a message with the step label.
        /// </summary>
        private async Task<string> CreateSalesOrder(SqlConnection connection, SqlTransaction transaction, CreateSalesOrderCommand request)
        {
            string step = string.Empty;
            try
            {
                // The company comes from the order's location, not from the request. That company
                // then selects the system settings and the stock rows used for account numbers.
                step = "Get company ID from location";
                // Get company ID first
                var companyId = await connection.QueryFirstOrDefaultAsync<string>(
                    "SELECT AcCompanyID FROM AcLocation WHERE AcLocationID = @AcLocationID",
                    new { AcLocationID = request.SalesOrderHeader.AcLocationID },
                    transaction);

                // The company settings supply default general-ledger accounts, department and job
                // for both the master row and each detail row.
                step = "Get company system settings";
                // Get all company settings in one query
                var companySettingsQuery = @"
                SELECT AcCompanyID, AccountNoTradeDebtorControl, AccountNoSales, AccountNoSalesReturn, 
                       AccountNoSalesTax, AccountNoSalesDiscount, AccountNoGSTOutputControl, AcAccountDepartmentID, AcAccountJobID 
                FROM AcCompanySystemSetting WHERE AcCompanyID = @AcCompanyID";

                // Customer settings query with the column mappings
                var customerSettingsQuery = @"
            SELECT AcCustomerID as CustomerID,        -- Map AcCustomerID → CustomerID
               AcTermID as TermID,                -- Map AcTermID → TermID  
               AcSalesmanID,                      -- This matches already
               AcCurrencyID as CurrencyID         -- Map AcCurrencyID → CurrencyID
            FROM AcCustomer WHERE AcCustomerID = @AcCustomerID";

                // The SQL aliases rename AcCustomer columns to CustomerID, TermID and CurrencyID
                // so that Dapper can map them by name onto CustomerInfo. Without a matching name,
                // Dapper leaves the value unset.
                var customerSettings = await connection.QueryFirstOrDefaultAsync<CustomerInfo>(customerSettingsQuery, new { AcCustomerID = request.SalesOrderHeader.AcCustomerID }, transaction);

                step = "For company settings, add the generic type";
                // If no AcCompanySystemSetting row exists for the company, this is null, and the
                // next use of its members throws. The catch then reports the step label "Prepare
                // master record".
                var companySettings = await connection.QueryFirstOrDefaultAsync<CompanySystemSetting>(companySettingsQuery, new { AcCompanyID = companyId }, transaction);

                // CompanyID must be set here, before posting. PostDocument runs later and reads
                // this field instead of taking the company as an argument.
                step = "Prepare master record";
                // Prepare master record
                this.CompanyID = companyId;

                // The master totals are computed from the request's detail lines, not from the
                // detail records built below. Both come from the same request values.
                var masterRecord = PrepareMasterRecord(request.SalesOrderHeader, request.SalesOrderDetails, companySettings, customerSettings, companyId);

                step = "Insert master record";
                // Insert master record
                await InsertMasterRecord(connection, transaction, masterRecord);

                step = "Prepare and insert detail records";
                // Prepare and insert detail records
                var detailRecords = await PrepareDetailRecords(connection,
                    transaction,
                    request.SalesOrderDetails,
                    request.SalesOrderHeader.AcCusSalesOrderMID,
                    companyId,
                    companySettings,
                    request.SalesOrderHeader.CreateBy);

                // Detail rows are inserted one at a time, in the order of the request lines. If
                // one insert fails, it stops the loop and the error is reported with the step
                // label.
                foreach (var detail in detailRecords)
                {
                    await InsertDetailRecord(connection, transaction, detail);
                }

                // Null means success, matching the convention Handle checks with IsNullOrEmpty.
                return null; // Success

            }
            catch (Exception ex)
            {
                // The text of this message says "invoice" even though the step creates a sales
                // order. Callers comparing message text should expect that wording.
                return $"Failed to create invoice at step {step}. Document Number: {request.SalesOrderHeader.AcCusSalesOrderMID}. Error: {ex.Message}";
            }
        }

        /// <summary>
        /// Builds an anonymous object whose property names match the @ parameters in
        /// InsertMasterRecord, because Dapper binds parameters by name. Document totals are sums
        /// over the request lines. For example, two lines with ItemTotalPrice 100 and 50 give 150
        /// for DocumentItemTotalPrice, DocumentNetAmount and DocumentFinalAmount. With no lines,
        /// every sum is 0.
        /// </summary>
        private object PrepareMasterRecord(SalesOrderHeader docHeader, List<SalesOrderDetail> docDetails, CompanySystemSetting companySettings, CustomerInfo customerSettings, string companyId)
        {
            // This writes a new Address into the caller's header object, so the request is
            // changed. The ?. operators on AddressInfo below then always find an object.
            if (docHeader.AddressInfo == null)
            {
                docHeader.AddressInfo = new Address();
            }

            // Currency and term fall back to the customer's values only when the header value is
            // null, because ?? ignores empty strings. The salesman falls back when the header
            // value is null or empty. CreateDate and EditDate are UTC plus 8 hours. DocumentDate
            // and DeliveryDate keep only the date part. DocumentDiscountType gets the same sum as
            // DocumentDiscountAmount.
            return new
            {
                // Master table fields 
                AcAccountDepartmentID = companySettings.AcAccountDepartmentID,
                AcAccountJobID = companySettings.AcAccountJobID,
                AcCompanyID = companyId,
                AccountNoDiscount = companySettings.AccountNoSalesDiscount,
                AccountNoTax = companySettings.AccountNoSalesTax,
                AccountNoTrade = companySettings.AccountNoTradeDebtorControl,
                AcCountryID = "",
                AcCurrencyID = docHeader.AcCurrencyID ?? customerSettings.CurrencyInfo.CurrencyID,
                AcCusSalesOrderMID = docHeader.AcCusSalesOrderMID,
                AcCustomerID = docHeader.AcCustomerID,
                AcLocationID = docHeader.AcLocationID,
                AcSalesmanID = !string.IsNullOrEmpty(docHeader.AcSalesmanID) ? docHeader.AcSalesmanID : customerSettings.AcSalesmanID,
                AcTermID = docHeader.AcTermID ?? customerSettings.TermInfo.ID,
                CreateBy = docHeader.CreateBy,
                CreateDate = DateTime.UtcNow.AddHours(8),
                CurrencyRate = docHeader.CurrencyRate,

                // Summary fields from details
                DocumentItemGrossTotal = docDetails.Sum(x => x.ItemGrossTotal),
                DocumentItemDiscountTotal = docDetails.Sum(x => x.ItemDiscountAmount),
                DocumentItemTotalPrice = docDetails.Sum(x => x.ItemTotalPrice),
                DocumentNetAmount = docDetails.Sum(x => x.ItemTotalPrice),

                DocumentCentBalance = docHeader.DocumentCentBalance,
                DocumentFinalAmount = docDetails.Sum(x => x.ItemTotalPrice),
                DocumentDate = docHeader.DocumentDate.Date,
                DeliveryDate = docHeader.DeliveryDate.Date,
                DocumentDiscountAmount = docDetails.Sum(x => x.ItemDiscountAmount),
                DocumentDiscountType = docDetails.Sum(x => x.ItemDiscountAmount),
                DocumentItemDiscountAmountWithGST = docDetails.Sum(x => x.ItemDiscountAmountWithGST),
                DocumentItemDiscountAmountWithoutGST = docDetails.Sum(x => x.ItemDiscountAmountWithoutGST),
                DocumentItemGrossTotalWithGST = docDetails.Sum(x => x.ItemGrossTotalWithGST),
                DocumentItemGrossTotalWithoutGST = docDetails.Sum(x => x.ItemGrossTotalWithoutGST),
                DocumentItemGSTAmount = docDetails.Sum(x => x.ItemGSTAmount),
                DocumentItemLocalGSTAmount = docDetails.Sum(x => x.ItemLocalGSTAmount),
                DocumentItemTotalPriceWithGST = docDetails.Sum(x => x.ItemTotalPriceWithGST),
                DocumentItemTotalPriceWithoutGST = docDetails.Sum(x => x.ItemTotalPriceWithoutGST),
                DocumentLocalCentBalance = docHeader.DocumentLocalCentBalance,
                DocumentLocalDiscountAmount = docDetails.Sum(x => x.ItemLocalDiscountAmount),
                DocumentLocalFinalAmount = docDetails.Sum(x => x.ItemLocalTotalPrice),
                DocumentLocalItemDiscountTotalWithGST = docDetails.Sum(x => x.ItemLocalDiscountAmountWithGST),
                DocumentLocalItemDiscountTotalWithoutGST = docDetails.Sum(x => x.ItemLocalDiscountAmountWithoutGST),
                DocumentLocalItemGrossTotal = docDetails.Sum(x => x.ItemLocalGrossTotal),
                DocumentLocalItemGrossTotalWithGST = docDetails.Sum(x => x.ItemLocalGrossTotalWithGST),
                DocumentLocalItemGrossTotalWithoutGST = docDetails.Sum(x => x.ItemLocalGrossTotalWithoutGST),
                DocumentLocalItemTotalPrice = docDetails.Sum(x => x.ItemLocalTotalPrice),
                DocumentLocalNetAmount = docDetails.Sum(x => x.ItemLocalTotalPrice),
                DocumentNote = "",
                DocumentRemark = docHeader.DocumentRemark ?? "",
                DocumentYourReference = docHeader.DocumentYourReference ?? "",

                EditBy = docHeader.CreateBy,
                EditDate = DateTime.UtcNow.AddHours(8),
                ExportDeclarationNumber = "",
                ExtraRemark1 = "",
                ExtraRemark2 = "",
                ExtraRemark3 = "",
                ExtraRemark4 = "",
                IsCancel = "N",
                IsDepositTransaction = "N",
                IsEnableGST = docHeader.IsEnableGST,
                IsEnableSLT = docHeader.IsEnableSLT,
                IsEnableSVT = docHeader.IsEnableSVT,
                IsRoundCent = docHeader.IsRoundCent,
                RefDocumentNo = docHeader.RefDocumentNo ?? "",

                // Shipping information (from request)
                ShipToAddress1 = docHeader.AddressInfo?.ShipToAddress1 ?? "",
                ShipToAddress2 = docHeader.AddressInfo?.ShipToAddress2 ?? "",
                ShipToAddress3 = docHeader.AddressInfo?.ShipToAddress3 ?? "",
                ShipToAddress4 = docHeader.AddressInfo?.ShipToAddress4 ?? "",

                ShipToAttention = docHeader.AddressInfo?.ShipToAttention ?? "",
                ShipToContact1 = docHeader.AddressInfo?.ShipToContact1 ?? "",
                ShipToContact2 = docHeader.AddressInfo?.ShipToContact2 ?? "",
                ShipToFax = docHeader.AddressInfo?.ShipToFax ?? "",
                ShipToPhone1 = docHeader.AddressInfo?.ShipToPhone1 ?? "",
                ShipToPhone2 = docHeader.AddressInfo?.ShipToPhone2 ?? "",
                ShipToRemark = "",
                ShipToShipVia = "",
                SSTExemptionCertNumber = "",
                Stamp = 0
            };
        }

        /// <summary>
        /// Dapper reads the runtime properties of the anonymous object, so masterRecord must have a
        /// property for every @ name. A name with no matching property is never declared as a
        /// parameter, and SQL Server rejects the statement.
        /// </summary>
        private async Task InsertMasterRecord(SqlConnection connection, SqlTransaction transaction, object masterRecord)
        {
            // Adding a column means changing three places together: the column list, the VALUES
            // list and PrepareMasterRecord.
            var sql = @"
            INSERT INTO AcCusSalesOrderM (
                AcAccountDepartmentID, AcAccountJobID, AcCompanyID, AccountNoDiscount, AccountNoTax, AccountNoTrade,
                AcCountryID, AcCurrencyID, AcCusSalesOrderMID, AcCustomerID, AcLocationID, AcSalesmanID, AcTermID,
                CreateBy, CreateDate, CurrencyRate, DocumentItemGrossTotal, DocumentItemDiscountTotal, DocumentItemTotalPrice,
                DocumentNetAmount, DocumentCentBalance, DocumentFinalAmount, DocumentDate, DeliveryDate, DocumentDiscountAmount,
                DocumentDiscountType, DocumentItemDiscountAmountWithGST, DocumentItemDiscountAmountWithoutGST,
                DocumentItemGrossTotalWithGST, DocumentItemGrossTotalWithoutGST, DocumentItemGSTAmount, DocumentItemLocalGSTAmount,
                DocumentItemTotalPriceWithGST, DocumentItemTotalPriceWithoutGST, DocumentLocalCentBalance, DocumentLocalDiscountAmount,
                DocumentLocalFinalAmount, DocumentLocalItemDiscountTotalWithGST, DocumentLocalItemDiscountTotalWithoutGST,
                DocumentLocalItemGrossTotal, DocumentLocalItemGrossTotalWithGST, DocumentLocalItemGrossTotalWithoutGST,
                DocumentLocalItemTotalPrice, DocumentLocalNetAmount, DocumentNote, DocumentRemark, DocumentYourReference,
                EditBy, EditDate, ExportDeclarationNumber, ExtraRemark1, ExtraRemark2, ExtraRemark3, ExtraRemark4,
                IsCancel, IsDepositTransaction, IsEnableGST, IsEnableSLT, IsEnableSVT, IsRoundCent, RefDocumentNo,
                ShipToAddress1, ShipToAddress2, ShipToAddress3, ShipToAddress4, ShipToAttention, ShipToContact1,
                ShipToContact2, ShipToFax, ShipToPhone1, ShipToPhone2, ShipToRemark, ShipToShipVia, SSTExemptionCertNumber, Stamp
            ) VALUES (
                @AcAccountDepartmentID, @AcAccountJobID, @AcCompanyID, @AccountNoDiscount, @AccountNoTax, @AccountNoTrade,
                @AcCountryID, @AcCurrencyID, @AcCusSalesOrderMID, @AcCustomerID, @AcLocationID, @AcSalesmanID, @AcTermID,
                @CreateBy, @CreateDate, @CurrencyRate, @DocumentItemGrossTotal, @DocumentItemDiscountTotal, @DocumentItemTotalPrice,
                @DocumentNetAmount, @DocumentCentBalance, @DocumentFinalAmount, @DocumentDate, @DeliveryDate, @DocumentDiscountAmount,
                @DocumentDiscountType, @DocumentItemDiscountAmountWithGST, @DocumentItemDiscountAmountWithoutGST,
                @DocumentItemGrossTotalWithGST, @DocumentItemGrossTotalWithoutGST, @DocumentItemGSTAmount, @DocumentItemLocalGSTAmount,
                @DocumentItemTotalPriceWithGST, @DocumentItemTotalPriceWithoutGST, @DocumentLocalCentBalance, @DocumentLocalDiscountAmount,
                @DocumentLocalFinalAmount, @DocumentLocalItemDiscountTotalWithGST, @DocumentLocalItemDiscountTotalWithoutGST,
                @DocumentLocalItemGrossTotal, @DocumentLocalItemGrossTotalWithGST, @DocumentLocalItemGrossTotalWithoutGST,
                @DocumentLocalItemTotalPrice, @DocumentLocalNetAmount, @DocumentNote, @DocumentRemark, @DocumentYourReference,
                @EditBy, @EditDate, @ExportDeclarationNumber, @ExtraRemark1, @ExtraRemark2, @ExtraRemark3, @ExtraRemark4,
                @IsCancel, @IsDepositTransaction, @IsEnableGST, @IsEnableSLT, @IsEnableSVT, @IsRoundCent, @RefDocumentNo,
                @ShipToAddress1, @ShipToAddress2, @ShipToAddress3, @ShipToAddress4, @ShipToAttention, @ShipToContact1,
                @ShipToContact2, @ShipToFax, @ShipToPhone1, @ShipToPhone2, @ShipToRemark, @ShipToShipVia, @SSTExemptionCertNumber, @Stamp
            )";

            // The insert runs inside the handler's transaction, so the row stays uncommitted until
            // Handle commits.
            await connection.ExecuteAsync(sql, masterRecord, transaction);
        }

        /// <summary>
        /// Builds one AcCusSalesOrderD per request line, in request order, with a new GUID as its
        /// ID. The GL account for each line comes from the line, then the stock record, then the
        /// company settings. Each line needs its own stock query, one per line, on the shared
        /// transaction.
        /// </summary>
        private async Task<List<AcCusSalesOrderD>> PrepareDetailRecords(SqlConnection connection, SqlTransaction transaction,
            List<SalesOrderDetail> docDetails, string salesOrderId, string companyId,
            CompanySystemSetting companySettings, string CreateBy)
        {
            var detailRecords = new List<AcCusSalesOrderD>();
            // ItemNo takes the counter's current value. ItemDisplaySeq then increments it. So the
            // first line gets ItemNo 1 and display sequence 2, and the second line gets 2 and 3.
            var itemNo = 1;

            // This loop does not skip lines with empty stock IDs. Such a line finds no stock row
            // and takes its accounts and barcode from the fallbacks.
            foreach (var detail in docDetails)
            {
                // Query stock locally using the same connection and transaction; pass a single anonymous parameter object
                var stockInfo = await connection.QueryFirstOrDefaultAsync<dynamic>(
                    @"SELECT AcStockID, AcStockUOMID, StockBarcode, NULLIF(AccountNoSales,'') AS AccountNoSales, NULLIF(AccountNoSalesReturn,'') AS AccountNoSalesReturn 
                  FROM Acvw_AcStockCompany 
                  WHERE AcCompanyID = @AcCompanyID AND AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID",
                    new { AcCompanyID = companyId, AcStockID = detail.AcStockID, AcStockUOMID = detail.AcStockUOMID },
                    transaction);

                // Negative qty = Returns, Positive qty = Sales
                var accountNoItem = detail.ItemQuantity < 0
                    ? (stockInfo?.AccountNoSalesReturn ?? companySettings.AccountNoSalesReturn)
                    : (stockInfo?.AccountNoSales ?? companySettings.AccountNoSales);

                // NULLIF in the stock query turns empty account strings into NULL, so ?? falls
                // back to the company account. Example: quantity -2 with an empty stock
                // AccountNoSalesReturn uses companySettings.AccountNoSalesReturn. Quantity 0
                // counts as a sale. A non-null detail.AccountNo overrides both. ItemUnitPrice is
                // copied unchanged into the input, with-GST and without-GST prices. The barcode
                // comes from the line, then the stock record, then an empty string.
                var detailRecord = new AcCusSalesOrderD
                {
                    AcCusSalesOrderDID = Guid.NewGuid().ToString(),
                    AcCusSalesOrderMID = salesOrderId,
                    ItemNo = itemNo,
                    ItemDisplaySeq = ++itemNo,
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

                    // Account numbers
                    AccountNoItem = detail.AccountNo ?? accountNoItem, // Use accountNoItem (sales/return based on qty)
                    AccountNoGST = companySettings.AccountNoGSTOutputControl,
                    AcAccountDepartmentID = companySettings.AcAccountDepartmentID,
                    AcAccountJobID = companySettings.AcAccountJobID,
                    AcTariffID = "",
                    StockBarcode = detail.StockBarcode ?? stockInfo?.StockBarcode ?? "",
                    ItemRemark3 = ""
                };

                // The records are only collected here. CreateSalesOrder inserts them after the
                // whole list is built, so a stock-query failure leaves the master row in place
                // without any detail rows until rollback.
                detailRecords.Add(detailRecord);
            }

            return detailRecords;
        }

        /// <summary>
        /// The parameter is typed object, so Dapper binds parameters from the runtime
        /// AcCusSalesOrderD properties by name.
        /// </summary>
        private async Task InsertDetailRecord(SqlConnection connection, SqlTransaction transaction, object detailRecord)
        {
            // PrepareDetailRecords assigns none of the AcDocumentChannel values, so the row gets
            // whatever the passed object holds for them.
            var sql = @"
            INSERT INTO AcCusSalesOrderD (
                AcCusSalesOrderDID, AcCusSalesOrderMID, ItemNo, ItemDisplaySeq, AcCompanyID, AcStockID, AcStockUOMID,
                ItemUnitPrice, ItemQuantity, ItemGrossTotal, ItemDiscountType, ItemDiscountAmount, ItemTotalPrice,
                ItemCurrencyRate, ItemLocalGrossTotal, ItemLocalDiscountAmount, ItemLocalTotalPrice, ItemRemark1, ItemRemark2,
                MatchIsActive, MatchType, MatchDocumentNo, MatchItemNo, CreateBy, CreateDate, EditBy, EditDate, Stamp,
                AcTaxID, ItemIsGSTInclusive, ItemIsCapitalGoods, ItemGSTPercent, ItemUnitPriceInput, ItemUnitPriceWithGST,
                ItemUnitPriceWithoutGST, ItemGrossTotalWithGST, ItemGrossTotalWithoutGST, ItemDiscountAmountWithGST,
                ItemDiscountAmountWithoutGST, ItemTotalPriceWithGST, ItemTotalPriceWithoutGST, ItemGSTAmount, ItemLocalGSTAmount,
                ItemLocalGrossTotalWithGST, ItemLocalGrossTotalWithoutGST, ItemLocalDiscountAmountWithGST,
                ItemLocalDiscountAmountWithoutGST, ItemLocalTotalPriceWithGST, ItemLocalTotalPriceWithoutGST,
                AccountNoItem, AccountNoGST, AcAccountDepartmentID, AcAccountJobID, AcDocumentChannelID,
                AcDocumentChannelStoreID, AcDocumentChannelOrderID, AcDocumentChannelOrderItemID, AcTariffID,
                StockBarcode, ItemRemark3
            ) VALUES (
                @AcCusSalesOrderDID, @AcCusSalesOrderMID, @ItemNo, @ItemDisplaySeq, @AcCompanyID, @AcStockID, @AcStockUOMID,
                @ItemUnitPrice, @ItemQuantity, @ItemGrossTotal, @ItemDiscountType, @ItemDiscountAmount, @ItemTotalPrice,
                @ItemCurrencyRate, @ItemLocalGrossTotal, @ItemLocalDiscountAmount, @ItemLocalTotalPrice, @ItemRemark1, @ItemRemark2,
                @MatchIsActive, @MatchType, @MatchDocumentNo, @MatchItemNo, @CreateBy, @CreateDate, @EditBy, @EditDate, @Stamp,
                @AcTaxID, @ItemIsGSTInclusive, @ItemIsCapitalGoods, @ItemGSTPercent, @ItemUnitPriceInput, @ItemUnitPriceWithGST,
                @ItemUnitPriceWithoutGST, @ItemGrossTotalWithGST, @ItemGrossTotalWithoutGST, @ItemDiscountAmountWithGST,
                @ItemDiscountAmountWithoutGST, @ItemTotalPriceWithGST, @ItemTotalPriceWithoutGST, @ItemGSTAmount, @ItemLocalGSTAmount,
                @ItemLocalGrossTotalWithGST, @ItemLocalGrossTotalWithoutGST, @ItemLocalDiscountAmountWithGST,
                @ItemLocalDiscountAmountWithoutGST, @ItemLocalTotalPriceWithGST, @ItemLocalTotalPriceWithoutGST,
                @AccountNoItem, @AccountNoGST, @AcAccountDepartmentID, @AcAccountJobID, @AcDocumentChannelID,
                @AcDocumentChannelStoreID, @AcDocumentChannelOrderID, @AcDocumentChannelOrderItemID, @AcTariffID,
                @StockBarcode, @ItemRemark3
            )";

            // Each detail insert joins the handler's transaction, like the master insert.
            await connection.ExecuteAsync(sql, detailRecord, transaction);
        }

        /// <summary>
        /// Runs the posting stored procedure for the new document number. When isDefault is true,
        /// it also advances the next document number for the company in the CompanyID field.
        /// Returns null on success or a message with the step label.
        /// </summary>
        private async Task<string> PostDocument(SqlConnection connection, SqlTransaction transaction,
            string documentNumber, string documentAsID, string documentDID,
            DateTime documentDate, bool isDefault)
        {

            string strPostingSteps = "";

            try
            {
                strPostingSteps = "Posting Custommer Sales Order";

                // The stored procedure runs in the same transaction, so it sees the uncommitted
                // master and detail rows. Its timeout is 600 seconds instead of the default
                // command timeout.
                await connection.ExecuteAsync(
                    "EXEC dbo.pfPostCusSalesOrder @DocumentNumber",
                    new { DocumentNumber = documentNumber },
                    transaction,
                    commandTimeout: 600);

                // The document number is advanced only for default numbering. It uses
                // documentAsID, documentDID, the document date and the CompanyID that
                // CreateSalesOrder set.
                if (isDefault)
                {
                    var failResponse = await documentHelper.UpdateNextDocumentNumber(connection,
                        documentAsID, documentDID, CompanyID, transaction, documentDate);
                    if (!failResponse.IsNullOrEmpty())
                    {
                        return failResponse;
                    }
                }

                // Null means success, matching the other steps.
                return null; // Success
            }
            catch (Exception ex)
            {
                // Only one step label is ever set, so every posting failure, including one from
                // UpdateNextDocumentNumber throwing, reports the same step label.
                return $"Document failed to post at step {strPostingSteps}. Document Number: {documentNumber}. Error: {ex.Message}";
            }
        }

        /// <summary>
        /// Reads the master and detail rows back inside the same transaction before commit, so it
        /// sees this request's own uncommitted rows, including any changes made by the posting
        /// procedure.
        /// </summary>
        private async Task<CreateSalesOrder> GetCreatedOrder(SqlConnection connection, SqlTransaction transaction, string salesOrderId)
        {
            // SELECT * is mapped by column name onto SalesOrderHeader. Dapper ignores columns that
            // have no matching property. If no row is found, the header is null.
            var queryMaster = "SELECT * FROM AcCusSalesOrderM WHERE AcCusSalesOrderMID = @AcCusSalesOrderMID";
            var masterRecord = await connection.QueryFirstOrDefaultAsync<SalesOrderHeader>(queryMaster,
                new { AcCusSalesOrderMID = salesOrderId }, transaction);

            // Ordering by ItemNo returns the lines in the same order as the request lines, because
            // ItemNo follows that order.
            var queryDetail = "SELECT * FROM AcCusSalesOrderD WHERE AcCusSalesOrderMID = @AcCusSalesOrderMID ORDER BY ItemNo";
            var detailRecords = await connection.QueryAsync<SalesOrderDetail>(queryDetail,
                new { AcCusSalesOrderMID = salesOrderId }, transaction);

            // The result wraps the header and details as stored. Handle returns it as
            // CustomerSalesOrder in the response.
            return new CreateSalesOrder
            {
                DocumentHeader = masterRecord,
                DocumentDetails = detailRecords.ToList()
            };
        }
    }
}
