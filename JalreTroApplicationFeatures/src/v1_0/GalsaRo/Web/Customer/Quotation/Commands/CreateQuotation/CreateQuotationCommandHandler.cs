/*
 * Creates a customer quotation in a tenant's own SQL Server database and returns the stored rows.
 * Handle looks up the tenant configuration through the application context, decodes its connection
 * string, and opens a connection with one transaction. It then runs ValidateRequest,
 * CreateQuotation and PostDocument in that order and stops at the first one that returns an error
 * string. ValidateRequest also takes and releases a document-number lock through DocumentHelper.
 * CreateQuotation reads company and customer defaults, builds the master row and one detail row
 * per request line, and inserts them with Dapper. After the commit, GetCreatedOrder reads the rows
 * back for the response, and the fields LockingToken and CompanyID carry state between steps, so
 * CreateQuotation has to run before PostDocument.
 */
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Quotation;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Quotation.Commands.CreateQuotation;
using JalreTro.Application.Helpers;
using JalreTro.Domain.Entities;
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System.Data.Common;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Quotation.Commands.CreateQuotation
{
    /// <summary>
    /// Handles CreateQuotationCommand against the tenant's own SQL Server database. That database
    /// is reached through a connection string from AcGalsaroConfigurations, not through _dbContext.
    /// </summary>
    public class CreateQuotationCommandHandler : IRequestHandler<CreateQuotationCommand, Envelope<CreateQuotationResponse>>
    {
        /// <summary>
        /// Used only to find the tenant configuration; every quotation read and write goes through
        /// the SqlConnection that Handle opens from that configuration.
        /// </summary>
        private readonly IApplicationDbContext _dbContext;
        private readonly DapperHelper _dapperHelper;
        /// <summary>
        /// Shared by ValidateRequest and PostDocument for the lock and next-number calls; every
        /// call receives the connection and transaction opened in Handle.
        /// </summary>
        DocumentHelper documentHelper = new DocumentHelper();
        /// <summary>
        /// Per-instance state written during a request: ValidateRequest sets LockingToken to a new
        /// GUID, CreateQuotation sets CompanyID to the location's company, and PostDocument reads
        /// CompanyID. Until CreateQuotation runs, CompanyID is the empty string.
        /// </summary>
        string LockingToken = string.Empty, CompanyID = string.Empty;
        public CreateQuotationCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
        {
            _dbContext = dbContext;
            _dapperHelper = dapperHelper;
        }
        /// <summary>
        /// Always answers with an Envelope: Ok with the created quotation, or BadRequest with an
        /// error text. Exceptions are caught at two levels and turned into BadRequest rather than
        /// thrown to the caller.
        /// </summary>
        public async Task<Envelope<CreateQuotationResponse>> Handle(CreateQuotationCommand request, CancellationToken cancellationToken)
        {

            try
            {
                var response = new CreateQuotationResponse();
                // Validate request
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);
                // galsaroConfig is null unless one row matches both the tenant ID and the
                // configuration ID. Both sides are uppercased before comparing, so IDs that differ
                // only in letter case still match.
                if (galsaroConfig == null)
                {
                    return Envelope<CreateQuotationResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
                }

                // ImplicitDistributedTransactions is a process-wide static setting, and .NET
                // supports distributed transactions only on Windows, so it is set only there; the
                // if covers just the next statement.
                if (OperatingSystem.IsWindows())
                TransactionManager.ImplicitDistributedTransactions = true;
                // Decode and use connection string
                var connectionString = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);
                // The connection and the transaction are both declared with using, so they are
                // disposed however Handle returns. Disposing an uncommitted SqlTransaction rolls
                // it back, and this undoes the work behind the early BadRequest returns below,
                // which never call RollbackAsync.
                using var connection = new SqlConnection(connectionString);
                // Opened before BeginTransaction, which needs an open connection.
                connection.Open();

                // One transaction covers validation, the lock-token work done through
                // DocumentHelper, the master and detail inserts, and posting. A failure at any
                // step therefore leaves none of those writes in place.
                using var transaction = connection.BeginTransaction();
                // Tells the catch below whether the failure came before or after CommitAsync; a
                // committed transaction must not be rolled back.
                bool committed = false;
                try
                {
                    // Apply the validation (as per BR)  
                    // Step 1: if any business/validation rules failed, return error
                    string errorValidate = await ValidateRequest(connection, transaction, request);
                    // ValidateRequest returns null on success and an error text otherwise.
                    // IsNullOrEmpty treats both null and an empty string as success; the same test
                    // follows each step.
                    if (!string.IsNullOrEmpty(errorValidate))
                    {
                        return Envelope<CreateQuotationResponse>.Result.BadRequest(errorValidate, false);
                    }

                    // Runs only after validation passes. It also stores CompanyID, which
                    // PostDocument reads for the next-number update.
                    string errorCreate = await CreateQuotation(connection, transaction, request);
                    if (!string.IsNullOrEmpty(errorCreate))
                    {
                        return Envelope<CreateQuotationResponse>.Result.BadRequest(errorCreate, false);
                    }

                    // The request's quotation ID serves as the document number for posting.
                    // DocumentAsID, DocumentDID and IsDefault only affect the next-number update
                    // inside PostDocument.
                    string errorPost = await PostDocument(connection, transaction, request.QuotationHeader.AcCusQuotationMID, request.DocumentAsID, request.DocumentDID, request.QuotationHeader.DocumentDate, request.IsDefault);
                    if (!string.IsNullOrEmpty(errorPost))
                    {
                        return Envelope<CreateQuotationResponse>.Result.BadRequest(errorPost, false);
                    }

                    // The commit comes only after posting succeeds, so whatever the posting
                    // procedure changes is committed together with the inserted rows.
                    await transaction.CommitAsync();
                    committed = true;

                    // Runs after the commit and without the transaction. If this read throws, the
                    // catch sees committed as true and still returns Ok, just without
                    // CustomerQuotation filled in.
                    var createdOrder = await GetCreatedOrder(connection, request.QuotationHeader.AcCusQuotationMID);

                    response.ApiResult.Id = request.QuotationHeader.AcCusQuotationMID;
                    response.ApiResult.SuccessMessage = "Quotation created successfully!";
                    response.CustomerQuotation = createdOrder;
                    return Envelope<CreateQuotationResponse>.Result.Ok(response);

                }
                catch (Exception ex)
                {
                    // Roll back on error unless the commit already succeeded
                    if (!committed)
                    {
                        // Exceptions thrown out of the steps, rather than returned as text, land
                        // here before the commit. The rollback undoes every write made through
                        // this transaction.
                        await transaction.RollbackAsync();
                        return Envelope<CreateQuotationResponse>.Result.BadRequest(ex.Message, false);
                    }
                    // Reached only when the commit succeeded and something after it threw. The
                    // quotation exists, so the response reports success with its ID.
                    response.ApiResult.Id = request.QuotationHeader.AcCusQuotationMID;
                    response.ApiResult.SuccessMessage = "Quotation created successfully!";
                    return Envelope<CreateQuotationResponse>.Result.Ok(response);
                }

            }
            catch (Exception ex)
            {
                // Catches failures from before the transaction existed, such as the configuration
                // query, decoding the connection string or opening the connection. It also catches
                // an exception thrown by RollbackAsync in the inner catch.
                var response = new CreateQuotationResponse();
                return Envelope<CreateQuotationResponse>.Result.BadRequest(ex.Message, false);
            }
        }
        /// <summary>
        /// Collects data errors in a list so the caller sees all of them at once. An error reported
        /// by a DocumentHelper call is returned immediately instead, and anything already collected
        /// is dropped. step names the check in progress for the message built in the catch.
        /// </summary>
        private async Task<string> ValidateRequest(SqlConnection connection, SqlTransaction transaction, CreateQuotationCommand request)
        {
            var errors = new List<string>();
            var step = string.Empty;

            try
            {
                // Check if order already exists
                step = "Check if Quotation already exists";
                // QueryFirstOrDefaultAsync<int?> yields 1 when a row exists and null when none
                // does, so HasValue is the existence test. The location, customer, salesman and
                // stock checks below use the same pattern.
                var existingOrder = await connection.QueryFirstOrDefaultAsync<int?>(
                    "SELECT 1 FROM AcCusQuotationM WHERE AcCusQuotationMID = @AcCusQuotationMID",
                    new { request.QuotationHeader.AcCusQuotationMID }, transaction: transaction);

                // A duplicate ID is recorded as an error, but checking continues, and that
                // includes the lock sequence.
                if (existingOrder.HasValue)
                {
                    errors.Add($"Record already exists. Quotation Number: {request.QuotationHeader.AcCusQuotationMID}");
                }

                // First Validation - Check if document number is already being create by another user at the same time - START
                TrueFalseResponse response = await documentHelper.DoAutoDocumentNumberCheckIsLock(connection, request.DocumentAsID, transaction);

                // Each TrueFalseResponse from DocumentHelper carries either an ErrorMessage, which
                // ends validation at once, or a Result flag that picks the next branch.
                if (!string.IsNullOrEmpty(response.ErrorMessage))
                {
                    return response.ErrorMessage;
                }

                // A true Result here is reported with the same "Record already exists" text as a
                // duplicate ID, and no lock token is created on this path.
                if (response.Result)
                {
                    errors.Add($"Record already exists. Quotation Number: {request.QuotationHeader.AcCusQuotationMID}");
                }
                else
                {
                    // Second Validation - Lock token - START
                    LockingToken = Guid.NewGuid().ToString();
                    // The new GUID ties the lock to this call. It is kept in LockingToken and
                    // passed to every later lock call, all on the same transaction, so a rollback
                    // also undoes them.
                    TrueFalseResponse resultResponse = await documentHelper.DoAutoDocumentNumberLock(connection, request.QuotationHeader.CreateBy, request.DocumentAsID, transaction, LockingToken);

                    if (!string.IsNullOrEmpty(resultResponse.ErrorMessage))
                    {
                        return resultResponse.ErrorMessage;
                    }

                    // From here, every path that reports no helper error ends with
                    // DoDeleteAutoNumberLockToken for this token. These paths are: lock not taken,
                    // token not found, document number not found, and next number updated.
                    if (resultResponse.Result)
                    {
                        TrueFalseResponse responseLockToken = await documentHelper.IsAutoNumberLockTokenFound(connection, transaction, LockingToken);
                        if (!string.IsNullOrEmpty(responseLockToken.ErrorMessage))
                        {
                            return responseLockToken.ErrorMessage;
                        }

                        if (responseLockToken.Result)
                        {
                            // Third Validation - Check if document number is exists in master table - START
                            TrueFalseResponse responseDocumentNum = await documentHelper.IsDocumentNumberExists(connection, request.QuotationHeader.AcCusQuotationMID, request.ObjectTarget, transaction);

                            if (!string.IsNullOrEmpty(responseDocumentNum.ErrorMessage))
                            {
                                return responseDocumentNum.ErrorMessage;
                            }

                            if (responseDocumentNum.Result)
                            {
                                // The next auto number is updated only when the token was found
                                // and IsDocumentNumberExists returned true. The token is deleted
                                // only if that update reports no error.
                                string responseUpdateNextNumber = await documentHelper.DoUpdateNextAutoNumberByLock(connection, LockingToken, request.QuotationHeader.DocumentDate, transaction);

                                if (!string.IsNullOrEmpty(responseUpdateNextNumber))
                                {
                                    return responseUpdateNextNumber;
                                }
                                else
                                {
                                    string responseDelete = await documentHelper.DoDeleteAutoNumberLockToken(connection, LockingToken, transaction);

                                    if (!string.IsNullOrEmpty(responseDelete))
                                    {
                                        return responseDelete;
                                    }
                                }
                            }
                            else
                            {
                                string responseDelete = await documentHelper.DoDeleteAutoNumberLockToken(connection, LockingToken, transaction);

                                if (!string.IsNullOrEmpty(responseDelete))
                                {
                                    return responseDelete;
                                }
                            }
                        }
                        else
                        {
                            // LockingToken not found
                            string responseDelete = await documentHelper.DoDeleteAutoNumberLockToken(connection, LockingToken, transaction);

                            if (!string.IsNullOrEmpty(responseDelete))
                            {
                                return responseDelete;
                            }
                        }
                    }
                    else
                    {
                        string responseDelete = await documentHelper.DoDeleteAutoNumberLockToken(connection, LockingToken, transaction);

                        if (!string.IsNullOrEmpty(responseDelete))
                        {
                            return responseDelete;
                        }
                    }
                }

                // Check if location exists
                step = "Check if location exists";
                // The location, customer, salesman and stock checks run on every path that got
                // through the lock sequence without a helper error. They run even when a duplicate
                // was already recorded.
                var locationExists = await connection.QueryFirstOrDefaultAsync<int?>(
                    "SELECT 1 FROM AcLocation WHERE AcLocationID = @AcLocationID",
                    new { request.QuotationHeader.AcLocationID }, transaction: transaction);

                if (!locationExists.HasValue)
                {
                    errors.Add($"Location not exists. Location ID: {request.QuotationHeader.AcLocationID}");
                }

                // Check if customer exists
                step = "Check if customer exists";
                var customerExists = await connection.QueryFirstOrDefaultAsync<int?>(
                    "SELECT 1 FROM AcCustomer WHERE AcCustomerID = @AcCustomerID",
                    new { request.QuotationHeader.AcCustomerID }, transaction: transaction);

                if (!customerExists.HasValue)
                {
                    errors.Add($"Customer not exists. Customer ID: {request.QuotationHeader.AcCustomerID}");
                }

                // Check if salesman exists
                step = "Check salesman if provided";
                // Salesman is optional. A null or empty ID skips this check, and
                // PrepareMasterRecord later takes the customer's salesman instead.
                if (!string.IsNullOrEmpty(request.QuotationHeader.AcSalesmanID))
                {
                    var salesmanExists = await connection.QueryFirstOrDefaultAsync<int?>(
                        "SELECT 1 FROM AcSalesman WHERE AcSalesmanID = @AcSalesmanID",
                        new { request.QuotationHeader.AcSalesmanID }, transaction: transaction);

                    if (!salesmanExists.HasValue)
                    {
                        errors.Add($"Salesman not exists. Salesman ID: {request.QuotationHeader.AcSalesmanID}");
                    }
                }

                // Validate stock items
                step = "Validate stock items";
                foreach (var detail in request.QuotationDetails)
                {
                    // A line is checked only when both the stock ID and the UOM ID are set; a line
                    // missing either one passes unchecked. The pair is looked up in the view
                    // without a company filter.
                    if (!string.IsNullOrEmpty(detail.AcStockID) && !string.IsNullOrEmpty(detail.AcStockUOMID))
                    {
                        var stockExists = await connection.QueryFirstOrDefaultAsync<int?>(
                            "SELECT 1 FROM Acvw_AcStockCompany WHERE AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID",
                            new { AcStockID = detail.AcStockID, AcStockUOMID = detail.AcStockUOMID }, transaction: transaction);

                        if (!stockExists.HasValue)
                        {
                            errors.Add($"Stock not exists. Stock ID: {detail.AcStockID}; UOM ID: {detail.AcStockUOMID}");
                        }
                    }
                }

                // Errors are joined with "; ". For example, a missing location L1 and customer C9
                // give "Location not exists. Location ID: L1; Customer not exists. Customer ID:
                // C9".
                if (errors.Any())
                {
                    return string.Join("; ", errors);
                }

                // A null return means success to Handle's IsNullOrEmpty test.
                return null;
            }
            catch (Exception ex)
            {
                // Exceptions from the queries or helpers become text that names the last step
                // label set. step is not reassigned during the lock sequence, so failures there
                // are labelled "Check if Quotation already exists".
                return $"Error while validating quotation at step {step}. DocumentNo : {request.QuotationHeader.AcCusQuotationMID} Error : {ex.Message}";
            }
        }
        /// <summary>
        /// Reads the company and customer defaults, then builds and inserts the master row. It then
        /// builds and inserts one detail row per request line, all on the caller's transaction. A
        /// failure comes back as text with the current step; null means success.
        /// </summary>
        private async Task<string> CreateQuotation(SqlConnection connection, SqlTransaction transaction, CreateQuotationCommand request)
        {
            string step = string.Empty;
            try
            {

                // Insert into AcCusQuotationM (master)
                // Get company ID from location
                step = "Get company ID from location";
                // The company comes from the quotation's location, not from the request. If the
                // location has no row, companyId is null and the settings lookup below finds
                // nothing.
                var companyId = await connection.QueryFirstOrDefaultAsync<string>(
                    "SELECT AcCompanyID FROM AcLocation WHERE AcLocationID = @AcLocationID",
                    new { request.QuotationHeader.AcLocationID }, transaction: transaction);

                // Get company system settings
                step = "Get company system settings";
                var companySettingsQuery = @"
                SELECT AcCompanyID, AccountNoTradeDebtorControl, AccountNoSales, AccountNoSalesReturn, 
                       AccountNoSalesTax, AccountNoSalesDiscount, AccountNoGSTOutputControl, AcAccountDepartmentID, AcAccountJobID 
                FROM AcCompanySystemSetting WHERE AcCompanyID = @AcCompanyID";

                // Get customer settings
                var customerSettingsQuery = @"
        SELECT AcCustomerID as CustomerID,        -- Map AcCustomerID → CustomerID
               AcTermID as TermID,                -- Map AcTermID → TermID  
               AcSalesmanID,                      -- This matches already
               AcCurrencyID as CurrencyID         -- Map AcCurrencyID → CurrencyID
        FROM AcCustomer WHERE AcCustomerID = @AcCustomerID";

                // The column aliases in the query map the customer's columns onto CustomerInfo's
                // property names, which Dapper binds by name.
                var customerSettings = await connection.QueryFirstOrDefaultAsync<CustomerInfo>(
                    customerSettingsQuery,
                    new { request.QuotationHeader.AcCustomerID },
                    transaction: transaction);

                // For company settings, add the generic type
                step = "For company settings, add the generic type";
                // If no settings row exists, companySettings is null. PrepareMasterRecord then
                // throws on its first access, and the catch reports the failure under the step
                // "Prepare master record".
                var companySettings = await connection.QueryFirstOrDefaultAsync<CompanySystemSetting>(
                    companySettingsQuery,
                    new { AcCompanyID = companyId },
                    transaction: transaction);

                step = "Prepare master record";
                // Prepare master record
                var masterRecord = PrepareMasterRecord(request.QuotationHeader, request.QuotationDetails, companySettings, customerSettings, companyId);

                step = "Insert master record";
                // Stored in the field because PostDocument has no other way to get the company ID
                // for its next-number update.
                CompanyID = companyId;
                // The master row is inserted before the details, which carry the same
                // AcCusQuotationMID.
                await InsertMasterRecord(connection, transaction, masterRecord);

                // PrepareDetailRecords only reads. The rows are then inserted one at a time, so if
                // one insert fails, the earlier rows stay in place until the transaction is rolled
                // back.
                step = "Prepare and insert detail records";
                // Prepare and insert detail records
                var detailRecords = await PrepareDetailRecords(connection, transaction, request.QuotationDetails, request.QuotationHeader.AcCusQuotationMID, companyId, companySettings, request.QuotationHeader.CreateBy);

                foreach (var detail in detailRecords)
                {
                    await InsertDetailRecord(connection, transaction, detail);
                }

                // A null return tells Handle that this step succeeded.
                return null;
            }
            catch (Exception ex)
            {
                // Exceptions rethrown by InsertMasterRecord, or thrown by a detail insert, arrive
                // here and are returned as text. Handle answers BadRequest, and disposing the
                // transaction rolls the inserts back.
                return $"Failed to create invoice at step {step}. Document Number: {request.QuotationHeader.AcCusQuotationMID}. Error: {ex.Message}";
            }
        }
        /// <summary>
        /// Builds an anonymous object whose property names match the parameters in
        /// InsertMasterRecord's SQL, so Dapper binds them by name. Header values come from the
        /// request, account and department defaults come from companySettings, and every document
        /// total is summed over the request lines.
        /// </summary>
        private object PrepareMasterRecord(QuotationHeader docHeader, List<QuotationDetail> docDetails, CompanySystemSetting companySettings, CustomerInfo customerSettings, string companyId)
        {
            // Calculate totals from details
            var documentItemGrossTotal = docDetails.Sum(x => x.ItemGrossTotal);
            var documentItemDiscountTotal = docDetails.Sum(x => x.ItemDiscountAmount);
            var documentItemTotalPrice = docDetails.Sum(x => x.ItemTotalPrice);

            // With two lines whose ItemTotalPrice is 100 and 50, DocumentItemTotalPrice,
            // DocumentNetAmount and DocumentFinalAmount are each 150; an empty list gives 0.
            // Currency and term fall back to the customer only when null, but salesman also falls
            // back when empty. DocumentDate and DeliveryDate keep only the date, so 15:30 becomes
            // midnight. CreateDate and EditDate are UTC plus eight hours, so 20:00 UTC is stored
            // as 04:00 the next day. Missing AddressInfo yields empty ship-to strings.
            return new
            {
                // From companySettings
                AcAccountDepartmentID = companySettings.AcAccountDepartmentID,
                AcAccountJobID = companySettings.AcAccountJobID,
                AcCompanyID = companyId,
                AccountNoDiscount = companySettings.AccountNoSalesDiscount,
                AccountNoTax = companySettings.AccountNoSalesTax,
                AccountNoTrade = companySettings.AccountNoTradeDebtorControl,
                AcCountryID = "",

                // From customerQuotation (with fallback to customerSettings)
                AcCurrencyID = docHeader.AcCurrencyID ?? customerSettings.CurrencyInfo.CurrencyID,
                AcCusQuotationMID = docHeader.AcCusQuotationMID,
                AcCustomerID = docHeader.AcCustomerID,
                AcLocationID = docHeader.AcLocationID,
                AcSalesmanID = !string.IsNullOrEmpty(docHeader.AcSalesmanID) ? docHeader.AcSalesmanID : customerSettings.AcSalesmanID,
                AcTermID = docHeader.AcTermID ?? customerSettings.TermInfo.ID,
                CreateBy = docHeader.CreateBy,
                CreateDate = DateTime.UtcNow.AddHours(8),
                CurrencyRate = docHeader.CurrencyRate,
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
                IsCancel = "N", // Factory settings
                IsEnableGST = docHeader.IsEnableGST,
                IsEnableSLT = docHeader.IsEnableSLT,
                IsEnableSVT = docHeader.IsEnableSVT,
                IsRoundCent = docHeader.IsRoundCent,
                RefDocumentNo = docHeader.RefDocumentNo ?? "",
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
                Stamp = 0 // Factory settings
            };
        }
        private async Task InsertMasterRecord(SqlConnection connection, SqlTransaction transaction, object masterRecord)
        {
            try
            {
                string sql = @"
            INSERT INTO AcCusQuotationM (
                AcAccountDepartmentID, AcAccountJobID, AcCompanyID, AccountNoDiscount, AccountNoTax, AccountNoTrade,
                AcCountryID, AcCurrencyID, AcCusQuotationMID, AcCustomerID, AcLocationID, AcSalesmanID, AcTermID,
                CreateBy, CreateDate, CurrencyRate, DocumentItemGrossTotal, DocumentItemDiscountTotal, DocumentItemTotalPrice,
                DocumentNetAmount, DocumentCentBalance, DocumentFinalAmount, DocumentDate, DeliveryDate, DocumentDiscountAmount,
                DocumentDiscountType, DocumentItemDiscountAmountWithGST, DocumentItemDiscountAmountWithoutGST,
                DocumentItemGrossTotalWithGST, DocumentItemGrossTotalWithoutGST, DocumentItemGSTAmount, DocumentItemLocalGSTAmount,
                DocumentItemTotalPriceWithGST, DocumentItemTotalPriceWithoutGST, DocumentLocalCentBalance, DocumentLocalDiscountAmount,
                DocumentLocalFinalAmount, DocumentLocalItemDiscountTotalWithGST, DocumentLocalItemDiscountTotalWithoutGST,
                DocumentLocalItemGrossTotal, DocumentLocalItemGrossTotalWithGST, DocumentLocalItemGrossTotalWithoutGST,
                DocumentLocalItemTotalPrice, DocumentLocalNetAmount, DocumentNote, DocumentRemark, DocumentYourReference,
                EditBy, EditDate, ExportDeclarationNumber, ExtraRemark1, ExtraRemark2, ExtraRemark3, ExtraRemark4,
                IsCancel, IsEnableGST, IsEnableSLT, IsEnableSVT, IsRoundCent, RefDocumentNo,
                ShipToAddress1, ShipToAddress2, ShipToAddress3, ShipToAddress4, ShipToAttention, ShipToContact1,
                ShipToContact2, ShipToFax, ShipToPhone1, ShipToPhone2, ShipToRemark, ShipToShipVia, SSTExemptionCertNumber, Stamp
            ) VALUES (
                @AcAccountDepartmentID, @AcAccountJobID, @AcCompanyID, @AccountNoDiscount, @AccountNoTax, @AccountNoTrade,
                @AcCountryID, @AcCurrencyID, @AcCusQuotationMID, @AcCustomerID, @AcLocationID, @AcSalesmanID, @AcTermID,
                @CreateBy, @CreateDate, @CurrencyRate, @DocumentItemGrossTotal, @DocumentItemDiscountTotal, @DocumentItemTotalPrice,
                @DocumentNetAmount, @DocumentCentBalance, @DocumentFinalAmount, @DocumentDate, @DeliveryDate, @DocumentDiscountAmount,
                @DocumentDiscountType, @DocumentItemDiscountAmountWithGST, @DocumentItemDiscountAmountWithoutGST,
                @DocumentItemGrossTotalWithGST, @DocumentItemGrossTotalWithoutGST, @DocumentItemGSTAmount, @DocumentItemLocalGSTAmount,
                @DocumentItemTotalPriceWithGST, @DocumentItemTotalPriceWithoutGST, @DocumentLocalCentBalance, @DocumentLocalDiscountAmount,
                @DocumentLocalFinalAmount, @DocumentLocalItemDiscountTotalWithGST, @DocumentLocalItemDiscountTotalWithoutGST,
                @DocumentLocalItemGrossTotal, @DocumentLocalItemGrossTotalWithGST, @DocumentLocalItemGrossTotalWithoutGST,
                @DocumentLocalItemTotalPrice, @DocumentLocalNetAmount, @DocumentNote, @DocumentRemark, @DocumentYourReference,
                @EditBy, @EditDate, @ExportDeclarationNumber, @ExtraRemark1, @ExtraRemark2, @ExtraRemark3, @ExtraRemark4,
                @IsCancel, @IsEnableGST, @IsEnableSLT, @IsEnableSVT, @IsRoundCent, @RefDocumentNo,
                @ShipToAddress1, @ShipToAddress2, @ShipToAddress3, @ShipToAddress4, @ShipToAttention, @ShipToContact1,
                @ShipToContact2, @ShipToFax, @ShipToPhone1, @ShipToPhone2, @ShipToRemark, @ShipToShipVia, @SSTExemptionCertNumber, @Stamp
            )";

                await connection.ExecuteAsync(sql, masterRecord, transaction: transaction);

            }
            catch (Exception ex)
            {
                // Rethrows with the original stack, so CreateQuotation's catch reports the failure
                // under the step "Insert master record".
                throw;
            }

        }
        /// <summary>
        /// Builds one AcCusQuotationD per request line, in list order. For each line it reads the
        /// stock row for the location's company to pick the item account and the barcode. It writes
        /// nothing; InsertDetailRecord performs the inserts.
        /// </summary>
        private async Task<List<AcCusQuotationD>> PrepareDetailRecords(SqlConnection connection, SqlTransaction transaction, List<QuotationDetail> docDetails, string QuotationId, string companyId, CompanySystemSetting companySettings, string CreateBy)
        {
            var detailRecords = new List<AcCusQuotationD>();
            // Line numbers start at 1 and follow the request order, so three lines get ItemNo 1, 2
            // and 3.
            int itemNo = 1;

            // The NULLIF/ISNULL pair turns both NULL and empty account columns into NULL, so the
            // ?? fallbacks also apply to blank values; stockInfo is dynamic and null when the
            // company has no such stock row. A quantity of zero or more uses the sales account and
            // a negative one the return account. For example, quantity -2 with a blank return
            // account takes companySettings.AccountNoSalesReturn.
            foreach (var detail in docDetails)
            {
                // Get stock information
                var stockInfo = await connection.QueryFirstOrDefaultAsync(
                    @"SELECT AcStockID, AcStockUOMID, StockBarcode, NULLIF(ISNULL(AccountNoSales,''),'') AS AccountNoSales, NULLIF(ISNULL(AccountNoSalesReturn,''),'') AS AccountNoSalesReturn 
                  FROM Acvw_AcStockCompany 
                  WHERE AcCompanyID = @AcCompanyID AND AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID",
                    new { AcCompanyID = companyId, detail.AcStockID, detail.AcStockUOMID },
                    transaction: transaction);
                // Determine account number
                var accountNoItem = detail.ItemQuantity >= 0
                    ? stockInfo?.AccountNoSales ?? companySettings.AccountNoSales
                    : stockInfo?.AccountNoSalesReturn ?? companySettings.AccountNoSalesReturn;

                // AccountNoItem prefers the request's AccountNo over the account chosen above.
                // StockBarcode takes the request value first, then the stock row, then an empty
                // string. Each row gets a new GUID as its ID, and its CreateDate and EditDate use
                // the server's local clock.
                var detailRecord = new AcCusQuotationD
                {
                    AcCusQuotationDID = Guid.NewGuid().ToString(),
                    AcCusQuotationMID = QuotationId,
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
                    CreateBy = CreateBy,
                    CreateDate = DateTime.Now,
                    EditBy = CreateBy,
                    EditDate = DateTime.Now,
                    Stamp = 0,//Factory info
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
                    ItemRemark3 = ""  // Factory setting
                };

                detailRecords.Add(detailRecord);
            }

            return detailRecords;

        }
        /// <summary>
        /// Dapper binds the record's AcCusQuotationD properties to the @ parameters by name, and
        /// one INSERT runs per call on the caller's transaction.
        /// </summary>
        private async Task InsertDetailRecord(SqlConnection connection, SqlTransaction transaction, object detailRecord)
        {
            var sql = @"
            INSERT INTO AcCusQuotationD (
                AcCusQuotationDID, AcCusQuotationMID, ItemNo, ItemDisplaySeq, AcCompanyID, AcStockID, AcStockUOMID,
                ItemUnitPrice, ItemQuantity, ItemGrossTotal, ItemDiscountType, ItemDiscountAmount, ItemTotalPrice,
                ItemCurrencyRate, ItemLocalGrossTotal, ItemLocalDiscountAmount, ItemLocalTotalPrice, ItemRemark1, ItemRemark2,
                CreateBy, CreateDate, EditBy, EditDate, Stamp,
                AcTaxID, ItemIsGSTInclusive, ItemIsCapitalGoods, ItemGSTPercent, ItemUnitPriceInput, ItemUnitPriceWithGST,
                ItemUnitPriceWithoutGST, ItemGrossTotalWithGST, ItemGrossTotalWithoutGST, ItemDiscountAmountWithGST,
                ItemDiscountAmountWithoutGST, ItemTotalPriceWithGST, ItemTotalPriceWithoutGST, ItemGSTAmount, ItemLocalGSTAmount,
                ItemLocalGrossTotalWithGST, ItemLocalGrossTotalWithoutGST, ItemLocalDiscountAmountWithGST,
                ItemLocalDiscountAmountWithoutGST, ItemLocalTotalPriceWithGST, ItemLocalTotalPriceWithoutGST,
                AccountNoItem, AccountNoGST, AcAccountDepartmentID, AcAccountJobID, AcTariffID,
                StockBarcode, ItemRemark3
            ) VALUES (
                @AcCusQuotationDID, @AcCusQuotationMID, @ItemNo, @ItemDisplaySeq, @AcCompanyID, @AcStockID, @AcStockUOMID,
                @ItemUnitPrice, @ItemQuantity, @ItemGrossTotal, @ItemDiscountType, @ItemDiscountAmount, @ItemTotalPrice,
                @ItemCurrencyRate, @ItemLocalGrossTotal, @ItemLocalDiscountAmount, @ItemLocalTotalPrice, @ItemRemark1, @ItemRemark2,
                @CreateBy, @CreateDate, @EditBy, @EditDate, @Stamp,
                @AcTaxID, @ItemIsGSTInclusive, @ItemIsCapitalGoods, @ItemGSTPercent, @ItemUnitPriceInput, @ItemUnitPriceWithGST,
                @ItemUnitPriceWithoutGST, @ItemGrossTotalWithGST, @ItemGrossTotalWithoutGST, @ItemDiscountAmountWithGST,
                @ItemDiscountAmountWithoutGST, @ItemTotalPriceWithGST, @ItemTotalPriceWithoutGST, @ItemGSTAmount, @ItemLocalGSTAmount,
                @ItemLocalGrossTotalWithGST, @ItemLocalGrossTotalWithoutGST, @ItemLocalDiscountAmountWithGST,
                @ItemLocalDiscountAmountWithoutGST, @ItemLocalTotalPriceWithGST, @ItemLocalTotalPriceWithoutGST,
                @AccountNoItem, @AccountNoGST, @AcAccountDepartmentID, @AcAccountJobID, @AcTariffID,
                @StockBarcode, @ItemRemark3
            )";

            await connection.ExecuteAsync(sql, detailRecord, transaction: transaction);
        }
        /// <summary>
        /// Runs the posting stored procedure for the new quotation, then advances the next document
        /// number when default numbering is in use. A failure comes back as text; null means
        /// success.
        /// </summary>
        private async Task<string> PostDocument(SqlConnection connection, SqlTransaction transaction, string documentNumber, string documentAsID, string documentDID, DateTime documentDate, bool isDefault)
        {
            // Set before the procedure call, so an exception anywhere in this method is reported
            // as a posting failure.
            var strPostingSteps = string.Empty;
            try
            {
                strPostingSteps = "Posting Custommer Quotation";
                // commandTimeout is in seconds, so the procedure may run for up to ten minutes
                // before the call throws.
                await connection.ExecuteAsync("EXEC dbo.pfPostCusQuotation @DocumentNumber", new { DocumentNumber = documentNumber }, transaction: transaction, commandTimeout: 600);

                // Only default numbering advances its next number. CompanyID here is the value
                // that CreateQuotation stored earlier in the same request.
                if (isDefault)
                {
                    string failResponse = await documentHelper.UpdateNextDocumentNumber(connection, documentAsID, documentDID, CompanyID, transaction, documentDate);
                    if (!string.IsNullOrEmpty(failResponse))
                    {
                        return failResponse;
                    }
                }

                return null;

            }
            catch (Exception ex)
            {
                // Exceptions are returned as text, so Handle answers BadRequest and disposing the
                // uncommitted transaction rolls everything back.
                return $"Document failed to post at step {strPostingSteps}. Document Number: {documentNumber}. Error: {ex.Message}";
            }
        }
        /// <summary>
        /// Reads the committed master row and its lines back into the request's own header and
        /// detail types. Dapper matches columns to properties by name and skips columns that have
        /// no matching property.
        /// </summary>
        private async Task<CreateQuotation> GetCreatedOrder(SqlConnection connection, string QuotationId)
        {
            var queryMaster = "SELECT * FROM AcCusQuotationM WHERE AcCusQuotationMID = @AcCusQuotationMID";
            // No transaction is passed because Handle calls this after the commit. masterRecord is
            // null if no row matches.
            var masterRecord = await connection.QueryFirstOrDefaultAsync<QuotationHeader>(queryMaster, new { AcCusQuotationMID = QuotationId });

            // ORDER BY ItemNo returns the lines in the order PrepareDetailRecords numbered them.
            var queryDetail = "SELECT * FROM AcCusQuotationD WHERE AcCusQuotationMID = @AcCusQuotationMID ORDER BY ItemNo";
            var detailRecords = await connection.QueryAsync<QuotationDetail>(queryDetail, new { AcCusQuotationMID = QuotationId });


            return new CreateQuotation
            {
                DocumentHeader = masterRecord,
                DocumentDetails = detailRecords.ToList()
            };
        }
    }
}
