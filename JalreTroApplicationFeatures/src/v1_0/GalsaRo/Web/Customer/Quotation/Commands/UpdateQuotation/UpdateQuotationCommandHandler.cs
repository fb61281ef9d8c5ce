/*
 * Updates an existing customer quotation in a per-tenant SQL Server database and returns the
 * stored result. Handle finds the tenant's configuration row through the application context,
 * opens a connection with the decoded connection string, and runs ValidateRequest, UpdateQuotation
 * and PostDocument inside one SqlTransaction, so a failure in any of them rolls back every write
 * made so far. UpdateQuotation rewrites the master row from header values and from totals summed
 * over the detail lines, then replaces all detail rows with newly built ones. After the commit,
 * GetUpdatedOrder reads the master and detail rows back for the response. Every failure reaches
 * the caller as a BadRequest envelope carrying the exception message.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Domain.Entities;
using Dapper;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Quotation;
using JalreTro.Application.Helpers;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Quotation.Commands.UpdateQuotation
{
    public class UpdateQuotationCommandHandler : IRequestHandler<UpdateQuotationCommand, Envelope<UpdateQuotationResponse>>
    {
        /// <summary>
        /// Used only to look up the tenant's configuration row; all quotation reads and writes go
        /// through a raw SqlConnection with Dapper instead.
        /// </summary>
        private readonly IApplicationDbContext _dbContext;
        private readonly DapperHelper _dapperHelper;

        public UpdateQuotationCommandHandler(
            IApplicationDbContext dbContext,
            DapperHelper dapperHelper)
        {
            _dbContext = dbContext;
            _dapperHelper = dapperHelper;
        }

        /// <summary>
        /// The steps run in a fixed order on one connection and one transaction: validate, rewrite
        /// master and details, post, commit, then read back. Posting runs before the commit, so a
        /// failed post also undoes the update.
        /// </summary>
        public async Task<Envelope<UpdateQuotationResponse>> Handle(UpdateQuotationCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // Created before the transaction block so the catch branch that runs after a
                // successful commit can still fill and return it.
                UpdateQuotationResponse response = new UpdateQuotationResponse();

                // Get database connection configuration
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                    .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() &&
                                 dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                    .FirstOrDefaultAsync(cancellationToken);

                // An unknown tenant or configuration ID returns early, before any connection to
                // the tenant database is opened.
                if (galsaroConfig == null)
                {
                    return Envelope<UpdateQuotationResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
                }

                // This is a static, process-wide setting in System.Transactions, and it is guarded
                // because implicit distributed transactions are only supported on Windows. The
                // SqlTransaction opened below is a plain connection-level transaction.
                if (OperatingSystem.IsWindows())
                TransactionManager.ImplicitDistributedTransactions = true;

                // The stored connection string is decoded before use, and disposing the connection
                // at the end of the block also closes it on every exit path.
                using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // The connection must be open before BeginTransaction can be called on it.
                    conn.Open();

                    using (var transaction = conn.BeginTransaction())
                    {
                        // Records whether CommitAsync has finished, so the catch block can tell a
                        // failure before the commit from a failure while reading the data back.
                        bool committed = false;
                        try
                        {
                            // Validate request data
                            await ValidateRequest(conn, transaction, request);

                            // Update quotation
                            await UpdateQuotation(conn, transaction, request);

                            // Post document
                            await PostDocument(conn, transaction, request.QuotationHeader.AcCusQuotationMID);

                            // Everything up to this point is undone together if any step throws.
                            // Nothing after this line can roll the quotation back.
                            await transaction.CommitAsync();
                            // Set directly after the commit; from here on a thrown exception means
                            // the data is saved and only the read-back failed.
                            committed = true;

                            // Get updated quotation to return
                            var UpdatedOrder = await GetUpdatedOrder(conn, request.QuotationHeader.AcCusQuotationMID);

                            // The returned ID is the one from the request, because the update
                            // never changes the master key.
                            response.ApiResult.Id = request.QuotationHeader.AcCusQuotationMID;
                            response.ApiResult.SuccessMessage = "Quotation Updated successfully!";
                            response.Quotation = UpdatedOrder;

                            return Envelope<UpdateQuotationResponse>.Result.Ok(response);
                        }
                        catch (Exception)
                        {
                            // When the failure came after the commit, the data is already stored,
                            // so the handler still reports success. In that case
                            // response.Quotation stays unset because GetUpdatedOrder did not
                            // finish.
                            if (committed)
                            {
                                response.ApiResult.Id = request.QuotationHeader.AcCusQuotationMID;
                                response.ApiResult.SuccessMessage = "Quotation Updated successfully!";
                                return Envelope<UpdateQuotationResponse>.Result.Ok(response);
                            }
                            // The transaction is rolled back only when the commit has not yet
                            // happened; rethrowing then passes the exception to the outer catch,
                            // which turns it into a BadRequest.
                            await transaction.RollbackAsync();
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateQuotationResponse response = new UpdateQuotationResponse();
                response.ApiResult.ErrorMessage = ex.Message;
                // This catch also covers the configuration lookup, opening the connection and any
                // rolled-back failure from inside the transaction. For validation errors the
                // message is the semicolon-joined list built in ValidateRequest.
                return Envelope<UpdateQuotationResponse>.Result.BadRequest(ex.Message, false);
            }
        }

        /// <summary>
        /// Checks every reference in the request and collects every problem instead of stopping at
        /// the first, so one call reports all bad IDs at once. It only reads, and it throws a
        /// single exception when at least one check failed.
        /// </summary>
        private async Task ValidateRequest(SqlConnection connection, SqlTransaction transaction, UpdateQuotationCommand request)
        {
            // Each failed check adds one message; the checks after it still run even when the
            // quotation itself is missing.
            var errors = new List<string>();

            // Validate quotation exists
            var existingOrder = await connection.QueryFirstOrDefaultAsync<int?>(
                "SELECT 1 FROM AcCusQuotationM WHERE AcCusQuotationMID = @AcCusQuotationMID",
                new { request.QuotationHeader.AcCusQuotationMID }, transaction);

            // QueryFirstOrDefaultAsync with int? yields null when no row matches, so null means
            // the ID was not found.
            if (existingOrder == null)
            {
                errors.Add($"Record not exists. Quotation Number: {request.QuotationHeader.AcCusQuotationMID}");
            }

            // Validate location
            var locationExists = await connection.QueryFirstOrDefaultAsync<int?>(
                "SELECT 1 FROM AcLocation WHERE AcLocationID = @AcLocationID",
                new { request.QuotationHeader.AcLocationID }, transaction);

            if (locationExists == null)
            {
                errors.Add($"Location not exists. Location ID: {request.QuotationHeader.AcLocationID}");
            }

            // Validate customer
            var customerExists = await connection.QueryFirstOrDefaultAsync<int?>(
                "SELECT 1 FROM AcCustomer WHERE AcCustomerID = @AcCustomerID",
                new { request.QuotationHeader.AcCustomerID }, transaction);

            if (customerExists == null)
            {
                errors.Add($"Customer not exists. Customer ID: {request.QuotationHeader.AcCustomerID}");
            }

            // Validate salesman if provided
            if (!string.IsNullOrEmpty(request.QuotationHeader.AcSalesmanID))
            {
                // The salesman is checked only when one is given; an empty or null ID passes, and
                // PrepareMasterRecord then takes the customer's salesman.
                var salesmanExists = await connection.QueryFirstOrDefaultAsync<int?>(
                    "SELECT 1 FROM AcSalesman WHERE AcSalesmanID = @AcSalesmanID",
                    new { request.QuotationHeader.AcSalesmanID }, transaction);

                if (salesmanExists == null)
                {
                    errors.Add($"Salesman not exists. Salesman ID: {request.QuotationHeader.AcSalesmanID}");
                }
            }

            // Validate detail items
            foreach (var detail in request.QuotationDetails)
            {
                // Validate stock
                if (!string.IsNullOrEmpty(detail.AcStockID) && !string.IsNullOrEmpty(detail.AcStockUOMID))
                {
                    // A line is checked only when both stock ID and UOM ID are present; a line
                    // missing either one passes without a lookup. This check is not limited to a
                    // company, whereas the stock lookup in PrepareDetailRecords also filters by
                    // the location's company.
                    var stockExists = await connection.QueryFirstOrDefaultAsync<int?>(
                        "SELECT 1 FROM Acvw_AcStockCompany WHERE AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID",
                        new { detail.AcStockID, detail.AcStockUOMID }, transaction);

                    if (stockExists == null)
                    {
                        errors.Add($"Stock not exists. Stock ID: {detail.AcStockID}; UOM ID: {detail.AcStockUOMID}");
                    }
                }
            }

            // With two failures the exception message reads, for example, "Location not exists.
            // Location ID: L1; Customer not exists. Customer ID: C9".
            if (errors.Any())
            {
                throw new Exception(string.Join("; ", errors));
            }
        }

        /// <summary>
        /// Looks up the company from the header's location, then loads the company's system
        /// settings and the customer's defaults. It updates the master row, builds the new detail
        /// rows, deletes the old detail rows and inserts the new ones, all inside the caller's
        /// transaction. An empty detail list leaves the quotation with no lines and with every
        /// summed total at zero.
        /// </summary>
        private async Task UpdateQuotation(SqlConnection connection, SqlTransaction transaction, UpdateQuotationCommand request)
        {
            // Get company ID from location
            var companyId = await connection.QueryFirstOrDefaultAsync<string>(
                "SELECT AcCompanyID FROM AcLocation WHERE AcLocationID = @AcLocationID",
                new { request.QuotationHeader.AcLocationID }, transaction);

            // Get company system settings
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

            // The column aliases in the customer query are there so Dapper can map the result onto
            // the property names of CustomerInfo.
            var customerSettings = await connection.QueryFirstOrDefaultAsync<CustomerInfo>(customerSettingsQuery,
                new { request.QuotationHeader.AcCustomerID }, transaction);

            // Both settings lookups must finish before PrepareMasterRecord runs, because it reads
            // account numbers and defaults from them. The detail records are also built before the
            // DELETE, so the stock lookups they need run while the old lines still exist.
            var companySettings = await connection.QueryFirstOrDefaultAsync<CompanySystemSetting>(companySettingsQuery,
                new { AcCompanyID = companyId }, transaction);

            // Prepare master record
            var masterRecord = PrepareMasterRecord(request.QuotationHeader, request.QuotationDetails, companySettings, customerSettings, companyId);

            // Update master record
            await UpdateMasterRecord(connection, transaction, masterRecord);

            // Prepare detail records
            var detailRecords = await PrepareDetailRecords(
                connection,
                transaction,
                request.QuotationDetails,
                request.QuotationHeader.AcCusQuotationMID,
                companyId,
                companySettings,
                request.QuotationHeader.CreateBy);

            // Delete existing details
            await connection.ExecuteAsync("DELETE FROM AcCusQuotationD WHERE AcCusQuotationMID = @AcCusQuotationMID",
                new { request.QuotationHeader.AcCusQuotationMID }, transaction);

            // Insert new details
            foreach (var detail in detailRecords)
            {
                // The detail rows are inserted one at a time after the DELETE, so the quotation's
                // lines are fully replaced rather than merged; a failing insert throws and the
                // caller rolls back the delete as well.
                await InsertDetailRecord(connection, transaction, detail);
            }
        }

        /// <summary>
        /// Builds an anonymous object whose property names match the parameter names of the UPDATE
        /// in UpdateMasterRecord. Header values are used as given, and every document total is the
        /// sum of the matching field over the request's detail lines. For example, lines with
        /// ItemTotalPrice 100 and 50 give 150 for DocumentItemTotalPrice, DocumentNetAmount and
        /// DocumentFinalAmount alike, and DocumentDiscountAmount equals the summed item discount.
        /// </summary>
        private object PrepareMasterRecord(QuotationHeader docHeader, List<QuotationDetail> docDetails, CompanySystemSetting companySettings, CustomerInfo customerSettings, string companyId)
        {
            // Currency and term fall back to the customer's values only when the header value is
            // null, while the salesman also falls back when the header value is an empty string.
            // Document and delivery dates keep only their date part. EditDate is UTC plus eight
            // hours. Fields such as CreateDate, IsPosted and Stamp are set here, but the UPDATE
            // does not write them.
            return new
            {
                AcAccountDepartmentID = companySettings.AcAccountDepartmentID,
                AcAccountJobID = companySettings.AcAccountJobID,
                AcCompanyID = companyId,
                AccountNoDiscount = companySettings.AccountNoSalesDiscount,
                AccountNoTax = companySettings.AccountNoSalesTax,
                AccountNoTrade = companySettings.AccountNoTradeDebtorControl,
                AcDepartmentBranchID = "",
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
                DocumentItemDiscountAmount = docDetails.Sum(x => x.ItemDiscountAmount),
                DocumentItemDiscountAmountWithGST = docDetails.Sum(x => x.ItemDiscountAmountWithGST),
                DocumentItemDiscountAmountWithoutGST = docDetails.Sum(x => x.ItemDiscountAmountWithoutGST),
                DocumentItemGrossTotalWithGST = docDetails.Sum(x => x.ItemGrossTotalWithGST),
                DocumentItemGrossTotalWithoutGST = docDetails.Sum(x => x.ItemGrossTotalWithoutGST),
                DocumentItemGSTAmount = docDetails.Sum(x => x.ItemGSTAmount),
                DocumentLocalItemGSTAmount = docDetails.Sum(x => x.ItemLocalGSTAmount),
                DocumentItemTotalPriceWithGST = docDetails.Sum(x => x.ItemTotalPriceWithGST),
                DocumentItemTotalPriceWithoutGST = docDetails.Sum(x => x.ItemTotalPriceWithoutGST),
                DocumentLocalCentBalance = docHeader.DocumentLocalCentBalance,
                DocumentLocalItemDiscountTotal = docDetails.Sum(x => x.ItemLocalDiscountAmount),
                DocumentLocalFinalAmount = docDetails.Sum(x => x.ItemLocalTotalPrice),
                DocumentLocalItemDiscountTotalWithGST = docDetails.Sum(x => x.ItemLocalDiscountAmountWithGST),
                DocumentLocalItemDiscountTotalWithoutGST = docDetails.Sum(x => x.ItemLocalDiscountAmountWithoutGST),
                DocumentLocalItemGrossTotal = docDetails.Sum(x => x.ItemLocalGrossTotal),
                DocumentLocalItemGrossTotalWithGST = docDetails.Sum(x => x.ItemLocalGrossTotalWithGST),
                DocumentLocalItemGrossTotalWithoutGST = docDetails.Sum(x => x.ItemLocalGrossTotalWithoutGST),
                DocumentLocalItemTotalPrice = docDetails.Sum(x => x.ItemLocalTotalPrice),
                DocumentLocalNetAmount = docDetails.Sum(x => x.ItemLocalTotalPrice),
                DocumentOurReference = "",
                DocumentRemark = docHeader.DocumentRemark ?? "",
                DocumentYourReference = docHeader.DocumentYourReference ?? "",
                EditBy = docHeader.CreateBy,
                EditDate = DateTime.UtcNow.AddHours(8),
                IsExport = "",
                IsTaxInclusive = "",
                IsWithDO = "",
                IsWithDN = "",
                IsWithPO = "",
                IsPosted = "N",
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
                IsShipToSameAsDelivery = "",
                AccountNoFinalAmount = "",
                IsRounding = "",
                Stamp = 0
            };
        }

        /// <summary>
        /// Writes the prepared master values over the existing row that has the same
        /// AcCusQuotationMID. It only sets the columns listed in the statement, so other columns of
        /// the row keep their stored values.
        /// </summary>
        private async Task UpdateMasterRecord(SqlConnection connection, SqlTransaction transaction, object masterRecord)
        {
            try
            {
                // The parameter named DocumentLocalItemGSTAmount is stored in the column
                // DocumentItemLocalGSTAmount; the two names differ, and the property name in
                // PrepareMasterRecord must keep matching the parameter.
                var sql = @"
            UPDATE AcCusQuotationM SET
                AcAccountDepartmentID = @AcAccountDepartmentID,
                AcAccountJobID = @AcAccountJobID,
                AccountNoDiscount = @AccountNoDiscount,
                AccountNoTax = @AccountNoTax,
                AccountNoTrade = @AccountNoTrade,
                AcCurrencyID = @AcCurrencyID,
                AcCustomerID = @AcCustomerID,
                AcLocationID = @AcLocationID,
                AcSalesmanID = @AcSalesmanID,
                AcTermID = @AcTermID,
                CurrencyRate = @CurrencyRate,
                DocumentItemGrossTotal = @DocumentItemGrossTotal,
                DocumentItemDiscountTotal = @DocumentItemDiscountTotal,
                DocumentItemTotalPrice = @DocumentItemTotalPrice,
                DocumentDiscountAmount = @DocumentDiscountAmount,
                DocumentNetAmount = @DocumentNetAmount,
                DocumentFinalAmount = @DocumentFinalAmount,
                DocumentItemDiscountAmountWithGST = @DocumentItemDiscountAmountWithGST,
                DocumentItemDiscountAmountWithoutGST = @DocumentItemDiscountAmountWithoutGST,
                DocumentItemGrossTotalWithGST = @DocumentItemGrossTotalWithGST,
                DocumentItemGrossTotalWithoutGST = @DocumentItemGrossTotalWithoutGST,
                DocumentItemTotalPriceWithGST = @DocumentItemTotalPriceWithGST,
                DocumentItemTotalPriceWithoutGST = @DocumentItemTotalPriceWithoutGST,
                DocumentLocalFinalAmount = @DocumentLocalFinalAmount,
                DocumentLocalItemDiscountTotalWithGST = @DocumentLocalItemDiscountTotalWithGST,
                DocumentLocalItemDiscountTotalWithoutGST = @DocumentLocalItemDiscountTotalWithoutGST,
                DocumentLocalItemGrossTotal = @DocumentLocalItemGrossTotal,
                DocumentLocalItemGrossTotalWithGST = @DocumentLocalItemGrossTotalWithGST,
                DocumentLocalItemGrossTotalWithoutGST = @DocumentLocalItemGrossTotalWithoutGST,
                DocumentLocalItemTotalPrice = @DocumentLocalItemTotalPrice,
                DocumentLocalNetAmount = @DocumentLocalNetAmount,
                DocumentDate = @DocumentDate,
                DeliveryDate = @DeliveryDate,
                DocumentRemark = @DocumentRemark,
                DocumentYourReference = @DocumentYourReference,
                IsEnableGST = @IsEnableGST,
                IsEnableSLT = @IsEnableSLT,
                IsEnableSVT = @IsEnableSVT,
                DocumentCentBalance = @DocumentCentBalance,
                DocumentLocalCentBalance = @DocumentLocalCentBalance,
                DocumentItemGSTAmount = @DocumentItemGSTAmount,
                DocumentItemLocalGSTAmount = @DocumentLocalItemGSTAmount,
                EditBy = @EditBy,
                EditDate = @EditDate,
                RefDocumentNo = @RefDocumentNo,
                ShipToAddress1 = @ShipToAddress1,
                ShipToAddress2 = @ShipToAddress2,
                ShipToAddress3 = @ShipToAddress3,
                ShipToAddress4 = @ShipToAddress4,
                ShipToContact1 = @ShipToContact1,
                ShipToContact2 = @ShipToContact2,   
                ShipToFax = @ShipToFax, 
                ShipToPhone1 = @ShipToPhone1,
                ShipToPhone2 = @ShipToPhone2,
                ShipToAttention = @ShipToAttention 
            WHERE AcCusQuotationMID = @AcCusQuotationMID";

                // Execute the query
                await connection.ExecuteAsync(sql, masterRecord, transaction);
            }
            catch (Exception ex)
            {
                // Only the original message is carried into the new exception, with a prefix
                // naming the step that failed.
                throw new Exception($"Failed to update master record. Error: {ex.Message}");
            }
        }


        /// <summary>
        /// Builds one new detail entity for each request line, in request order, adding data looked
        /// up from the company's stock view and settings. It only reads from the database; the rows
        /// are written later by InsertDetailRecord.
        /// </summary>
        private async Task<List<AcCusQuotationD>> PrepareDetailRecords(
            SqlConnection connection,
            SqlTransaction transaction,
            List<QuotationDetail> docDetails,
            string QuotationId,
            string companyId,
            CompanySystemSetting companySettings,
            string CreateBy)
        {
            // The list grows in the same order as docDetails, and that order sets the ItemNo
            // values.
            var detailRecords = new List<AcCusQuotationD>();
            // Starts the line numbering at 1 for the first detail line.
            var itemNo = 1;

            // One stock lookup runs per detail line, so a quotation with many lines makes many
            // round trips.
            foreach (var detail in docDetails)
            {
                // Get stock info
                var stockInfoQuery = @"SELECT AcStockID, AcStockUOMID, StockBarcode, NULLIF(AccountNoSales,'') AS AccountNoSales, NULLIF(AccountNoSalesReturn,'') AS AccountNoSalesReturn 
                  FROM Acvw_AcStockCompany 
                  WHERE AcCompanyID = @AcCompanyID AND AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID";

                // The untyped overload returns a dynamic row, or null when the stock and UOM are
                // not found for this company; the null-conditional reads below then yield null.
                var stockInfo = await connection.QueryFirstOrDefaultAsync(stockInfoQuery,
                    new { AcCompanyID = companyId, detail.AcStockID, detail.AcStockUOMID }, transaction);

                // A quantity of zero or more selects the sales account, and a negative quantity
                // selects the sales-return account. A stock-level account is used first, and the
                // query's NULLIF turns a blank stock account into null so the company default
                // applies. Example: quantity -2 with a blank stock return account gives
                // companySettings.AccountNoSalesReturn.
                var accountNoItem = detail.ItemQuantity >= 0 ? stockInfo?.AccountNoSales ?? companySettings.AccountNoSales : stockInfo?.AccountNoSalesReturn ?? companySettings.AccountNoSalesReturn;

                // Object initializers assign in order, so ItemNo takes the current counter and
                // ItemDisplaySeq then increments it. For three lines ItemNo is 1, 2, 3 and
                // ItemDisplaySeq is 2, 3, 4. Each line gets a fresh GUID as its key, and all three
                // unit-price fields copy the request's unit price. An account number given on the
                // request line overrides the looked-up account, and the barcode is taken from the
                // request, then the stock view, then an empty string.
                var detailRecord = new AcCusQuotationD
                {
                    AcCusQuotationDID = Guid.NewGuid().ToString(),
                    AcCusQuotationMID = QuotationId,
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
                    CreateBy = CreateBy,    
                    CreateDate = DateTime.Now,
                    EditBy = CreateBy,
                    EditDate = DateTime.Now,
                    Stamp = 0,
                    AcTaxID = detail.AcTaxID,
                    ItemIsGSTInclusive = detail.ItemIsGSTInclusive,
                    ItemIsCapitalGoods = "N",
                    ItemGSTPercent = (decimal) detail.TaxPercent,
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
                    ItemRemark3 = ""
                };

                // Entities are only collected here; nothing is written until the caller has
                // deleted the old detail rows.
                detailRecords.Add(detailRecord);
            }

            // The returned list has one entry for each request line, including lines whose stock
            // lookup found nothing.
            return detailRecords;
        }

        /// <summary>
        /// Inserts one detail row, with Dapper binding each property of the passed object to the
        /// parameter of the same name. CreateBy, CreateDate, EditBy, EditDate and Stamp are set on
        /// the entity but are not in the column list, so this statement does not write them.
        /// </summary>
        private async Task InsertDetailRecord(SqlConnection connection, SqlTransaction transaction, object detailRecord)
        {
            try
            {
                // The column list and the VALUES list must stay in the same order and the same
                // length; adding a column means adding it to both and to the entity built in
                // PrepareDetailRecords.
                var sql = @"
            INSERT INTO AcCusQuotationD (
                AcCusQuotationDID, AcCusQuotationMID, ItemNo, ItemDisplaySeq, AcCompanyID, AcStockID, AcStockUOMID,
                ItemUnitPrice, ItemQuantity, ItemGrossTotal, ItemDiscountType, ItemDiscountAmount, ItemTotalPrice,
                ItemCurrencyRate, ItemLocalGrossTotal, ItemLocalDiscountAmount, ItemLocalTotalPrice, ItemRemark1, ItemRemark2,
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
                @AcTaxID, @ItemIsGSTInclusive, @ItemIsCapitalGoods, @ItemGSTPercent, @ItemUnitPriceInput, @ItemUnitPriceWithGST,
                @ItemUnitPriceWithoutGST, @ItemGrossTotalWithGST, @ItemGrossTotalWithoutGST, @ItemDiscountAmountWithGST,
                @ItemDiscountAmountWithoutGST, @ItemTotalPriceWithGST, @ItemTotalPriceWithoutGST, @ItemGSTAmount, @ItemLocalGSTAmount,
                @ItemLocalGrossTotalWithGST, @ItemLocalGrossTotalWithoutGST, @ItemLocalDiscountAmountWithGST,
                @ItemLocalDiscountAmountWithoutGST, @ItemLocalTotalPriceWithGST, @ItemLocalTotalPriceWithoutGST,
                @AccountNoItem, @AccountNoGST, @AcAccountDepartmentID, @AcAccountJobID, @AcTariffID,
                @StockBarcode, @ItemRemark3
            )";

                // Execute the query
                await connection.ExecuteAsync(sql, detailRecord, transaction);
            }
            catch (Exception ex)
            {
                // As with the master update, only the original message is kept, with a prefix
                // naming the step.
                throw new Exception($"Failed to insert detail record. Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs the database's posting procedure for the quotation inside the same transaction as
        /// the update, so its effects commit or roll back together with the rewritten rows.
        /// </summary>
        private async Task PostDocument(SqlConnection connection, SqlTransaction transaction, string documentNumber)
        {
            try
            {
                // The command timeout is raised to 600 seconds for this procedure; other commands
                // in this handler use Dapper's default timeout.
                await connection.ExecuteAsync(
                "EXEC dbo.pfPostCusQuotation @DocumentNumber",
                new { DocumentNumber = documentNumber },
                transaction,
                commandTimeout: 600
                );
            }
            catch (Exception ex)
            {
                // The message includes the quotation ID so the failing document can be identified
                // from the BadRequest text.
                throw new Exception($"Document failed to post. Document Number: {documentNumber}. Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads the quotation back after the commit and returns the master row with its detail
        /// rows. No transaction is passed because the one used for the update has already
        /// committed.
        /// </summary>
        private async Task<UpdateQuotation> GetUpdatedOrder(SqlConnection connection, string QuotationId)
        {
            // Get updated master record
            var queryMaster = "SELECT * FROM AcCusQuotationM WHERE AcCusQuotationMID = @AcCusQuotationMID";
            // SELECT * is mapped onto QuotationHeader by matching column and property names, so
            // columns with no matching property are ignored. If no row is found the header is
            // null.
            var masterRecord = await connection.QueryFirstOrDefaultAsync<QuotationHeader>(
                queryMaster,
                new { AcCusQuotationMID = QuotationId });

            // Get updated detail records
            var queryDetail = "SELECT * FROM AcCusQuotationD WHERE AcCusQuotationMID = @AcCusQuotationMID ORDER BY ItemNo";
            // Detail rows come back ordered by ItemNo, which is the order in which
            // PrepareDetailRecords numbered them.
            var detailRecords = await connection.QueryAsync<QuotationDetail>(
                queryDetail,
                new { AcCusQuotationMID = QuotationId });

            // The list is materialised here so the response holds the rows themselves rather than
            // a deferred query result.
            return new UpdateQuotation
            {
                DocumentHeader = masterRecord,
                DocumentDetails = detailRecords.ToList()
            };
        }
    }
}
