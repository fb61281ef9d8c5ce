/*
 * Updates an existing customer invoice in a tenant's own SQL Server database and re-posts it, all
 * inside one transaction. Handle finds the tenant's connection settings through the application
 * DbContext and opens a SqlConnection. It then runs ValidateRequest, UpdateInvoice, PostDocument
 * and GetUpdatedOrder in that order, passing the same connection and transaction to each. The
 * helpers report failures as returned strings, which Handle turns into BadRequest envelopes, while
 * thrown exceptions roll the transaction back. UpdateInvoice rewrites the header row from request
 * data and replaces all of the invoice's detail rows, so a request must carry the complete set of
 * lines, not only the changed ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Data.SqlClient;
using Dapper;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Invoice;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Invoice.Commands.UpdateInvoice
{
    public class UpdateInvoiceCommandHandler : IRequestHandler<UpdateInvoiceCommand, Envelope<UpdateInvoiceResponse>>
    {
        /// <summary>
        /// Used only to read the tenant's configuration row. All invoice reads and writes go
        /// through a separate SqlConnection built from that row.
        /// </summary>
        private readonly IApplicationDbContext _dbContext;
        private readonly DapperHelper _dapperHelper;

        public UpdateInvoiceCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
        {
            _dbContext = dbContext;
            _dapperHelper = dapperHelper;
        }

        /// <summary>
        /// Returns Ok with the re-read invoice only when validation, the update, posting and the
        /// final read all succeed and the transaction commits. Every other outcome is a BadRequest
        /// whose message is the collected validation text, a helper's error string or an exception
        /// message.
        /// </summary>
        public async Task<Envelope<UpdateInvoiceResponse>> Handle(UpdateInvoiceCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var response = new UpdateInvoiceResponse();

                // Get database connection
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                    .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() 
                              && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                    .FirstOrDefaultAsync(cancellationToken);

                // The lookup compares both IDs as upper-cased strings, so a tenant or
                // configuration GUID sent in lower case still matches. If either ID is wrong, the
                // handler stops here before any tenant connection is opened.
                if (galsaroConfig == null)
                {
                    return Envelope<UpdateInvoiceResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
                }

                // The stored connection string is passed through
                // EncryptionService.DecodeFromBase64 before it is used. The using declaration
                // disposes the connection on every return path, including the early BadRequest
                // returns below.
                using var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr));
                conn.Open();

                // Begin transaction
                using var transaction = conn.BeginTransaction();
                // Any exception thrown after the transaction begins lands in the catch below and
                // is rolled back explicitly. The early returns on error strings leave the
                // transaction uncommitted. Disposing an uncommitted SqlTransaction at the end of
                // the using scope rolls it back, so a partly applied update, such as a header
                // already rewritten, is discarded in those cases too.
                try
                {
                    // Validate request
                    var errorValidate = await ValidateRequest(conn, transaction, request);
                    // ValidateRequest returns null when nothing failed and a semicolon-joined list
                    // of every problem otherwise. The caller therefore gets all validation errors
                    // in one response rather than only the first.
                    if (!errorValidate.IsNullOrEmpty())
                    {
                        return Envelope<UpdateInvoiceResponse>.Result.BadRequest(errorValidate, false);
                    }

                    // Update document
                    var errorCreate = await UpdateInvoice(conn, transaction, request);
                    // UpdateInvoice catches its own exceptions and returns their message. A
                    // database failure in the master update or a detail insert reaches the client
                    // as a BadRequest here, not through the rollback catch.
                    if (!errorCreate.IsNullOrEmpty())
                    {
                        return Envelope<UpdateInvoiceResponse>.Result.BadRequest(errorCreate, false);
                    }

                    // Post document
                    var errorPost = await PostDocument(conn, transaction, request.InvoiceHeader.AcCusInvoiceMID);
                    // Posting runs only after the header and the replacement lines are in place,
                    // because the stored procedure works on the rows as they now stand inside this
                    // transaction.
                    if (!errorPost.IsNullOrEmpty())
                    {
                        return Envelope<UpdateInvoiceResponse>.Result.BadRequest(errorPost, false);
                    }

                    // Get updated document for response
                    var createdOrder = await GetUpdatedOrder(conn, transaction, request.InvoiceHeader.AcCusInvoiceMID);
                    response.ApiResult.Id = request.InvoiceHeader.AcCusInvoiceMID;
                    response.ApiResult.SuccessMessage = "Invoice created successfully!";
                    response.invoice = createdOrder;

                    // Commit is the last database step. Nothing written by this request persists
                    // unless every earlier step succeeded.
                    await transaction.CommitAsync();
                    conn.Close();


                    return Envelope<UpdateInvoiceResponse>.Result.Ok(response);
                }
                catch (Exception ex)
                {
                    // Rollback undoes the header update, the detail delete and inserts, and any
                    // posting work. If the rollback itself throws, the outer catch turns that
                    // exception into the response.
                    await transaction.RollbackAsync();
                    return Envelope<UpdateInvoiceResponse>.Result.BadRequest(ex.Message, false);
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers failures before the transaction exists, such as the
                // configuration query, decoding the connection string or opening the connection.
                // The returned envelope carries ex.Message.
                var response = new UpdateInvoiceResponse();
                response.ApiResult.ErrorMessage = ex.Message;
                return Envelope<UpdateInvoiceResponse>.Result.BadRequest(ex.Message, false);
            }
        }

        /// <summary>
        /// Checks that the invoice exists, that its current e-invoice status allows edits, and that
        /// the header's location, customer and optional salesman exist. It also checks each line
        /// that names both a stock and a UOM. For example, with an unknown location "L9" and
        /// customer "C7", it returns "Location not exists. Location ID: L9; Customer not exists.
        /// Customer ID: C7".
        /// </summary>
        private async Task<string> ValidateRequest(SqlConnection connection, SqlTransaction transaction, UpdateInvoiceCommand request)
        {
            var errors = new List<string>();

            // Check if order exists
            var existingOrder = await connection.QueryFirstOrDefaultAsync<int?>(
                "SELECT 1 FROM AcCusInvoiceM WHERE AcCusInvoiceMID = @AcCusInvoiceMID",
                new { request.InvoiceHeader.AcCusInvoiceMID }, transaction);

            // QueryFirstOrDefaultAsync with int? yields null when no row matches, so null means
            // the invoice ID is not in AcCusInvoiceM. Validation continues, so other errors are
            // still collected.
            if (existingOrder == null)
            {
                errors.Add($"Record not exists. Invoice Number: {request.InvoiceHeader.AcCusInvoiceMID}");
            }

            // Check EInvoice status
            var eInvoiceStatus = await GetEInvoiceStatus(connection, transaction, request.InvoiceHeader.AcCusInvoiceMID);
            // A null or empty status skips the check entirely, which includes the case where the
            // invoice was not found above. Any non-empty value outside the six listed strings adds
            // an error. The comparison is exact and case-sensitive, so "open" would be rejected.
            if (!eInvoiceStatus.IsNullOrEmpty())
            {
                if (!(eInvoiceStatus == "Cancellation - Success" || eInvoiceStatus == "Open from Cancelled" || 
                      eInvoiceStatus == "Rejected" || eInvoiceStatus == "Ready to Submit" || 
                      eInvoiceStatus == "Open" || eInvoiceStatus == "Not Applicable"))
                    errors.Add($"Current EInvoice Status of Invoice does not allow it to be updated. Invoice Number: {request.InvoiceHeader.AcCusInvoiceMID}");
            }

            // Validate foreign key references
            var locationExists = await connection.QueryFirstOrDefaultAsync<int?>(
                "SELECT 1 FROM AcLocation WHERE AcLocationID = @AcLocationID",
                new { request.InvoiceHeader.AcLocationID }, transaction);
            if (locationExists == null)
            {
                errors.Add($"Location not exists. Location ID: {request.InvoiceHeader.AcLocationID}");
            }

            var customerExists = await connection.QueryFirstOrDefaultAsync<int?>(
                "SELECT 1 FROM AcCustomer WHERE AcCustomerID = @AcCustomerID",
                new { request.InvoiceHeader.AcCustomerID }, transaction);
            if (customerExists == null)
            {
                errors.Add($"Customer not exists. Customer ID: {request.InvoiceHeader.AcCustomerID}");
            }

            // The salesman is optional. An empty value skips this check, and PrepareMasterRecord
            // then falls back to the customer's default salesman.
            if (!string.IsNullOrEmpty(request.InvoiceHeader.AcSalesmanID))
            {
                var salesmanExists = await connection.QueryFirstOrDefaultAsync<int?>(
                    "SELECT 1 FROM AcSalesman WHERE AcSalesmanID = @AcSalesmanID",
                    new { request.InvoiceHeader.AcSalesmanID }, transaction);
                if (salesmanExists == null)
                {
                    errors.Add($"Salesman not exists. Salesman ID: {request.InvoiceHeader.AcSalesmanID}");
                }
            }

            // Validate stocks
            foreach (var detail in request.InvoiceDetails)
            {
                // Lines missing a stock ID or a UOM ID are not checked here. This lookup is not
                // filtered by company, whereas PrepareDetailRecords filters its stock lookup by
                // the location's company.
                if (!string.IsNullOrEmpty(detail.AcStockID) && !string.IsNullOrEmpty(detail.AcStockUOMID))
                {
                    var stockExists = await connection.QueryFirstOrDefaultAsync<int?>(
                        "SELECT 1 FROM Acvw_AcStockCompany WHERE AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID",
                        new { detail.AcStockID, detail.AcStockUOMID }, transaction);
                    if (stockExists == null)
                    {
                        errors.Add($"Stock not exists. Stock ID: {detail.AcStockID}; UOM ID: {detail.AcStockUOMID}");
                    }
                }
            }

            // Returns null rather than an empty string when the list is empty. Handle tests the
            // result with IsNullOrEmpty, which treats both the same.
            return errors.Any() ? string.Join("; ", errors) : null;
        }

        /// <summary>
        /// Returns the invoice's AcEInvoiceDocumentFlowID, or null when no row has that ID.
        /// </summary>
        private async Task<string> GetEInvoiceStatus(SqlConnection connection, SqlTransaction transaction, string InvoiceId)
        {
            return await connection.QueryFirstOrDefaultAsync<string>(
                "SELECT AcEInvoiceDocumentFlowID FROM AcCusInvoiceM WHERE AcCusInvoiceMID = @AcCusInvoiceMID",
                new { AcCusInvoiceMID = InvoiceId }, transaction);
        }

        /// <summary>
        /// Rewrites one invoice in a fixed order: it resolves the company from the location and
        /// loads customer and company settings, builds and writes the header, builds the
        /// replacement lines, then deletes the old lines and inserts the new ones. The lines are
        /// prepared before the delete, so a line error returns before any existing line is removed.
        /// Exceptions, including the wrapped ones thrown by the update and insert helpers, are
        /// returned as message strings instead of propagating.
        /// </summary>
        private async Task<string> UpdateInvoice(SqlConnection connection, SqlTransaction transaction, UpdateInvoiceCommand request)
        {
            try
            {
                // Get company info
                var companyId = await connection.QueryFirstOrDefaultAsync<string>(
                    "SELECT AcCompanyID FROM AcLocation WHERE AcLocationID = @AcLocationID",
                    new { AcLocationID = request.InvoiceHeader.AcLocationID }, transaction);

                // Get company settings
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

                // If the customer or company settings row is missing, the result is null. A null
                // companySettings makes PrepareMasterRecord throw on its first use, and the catch
                // below returns that message.
                var customerSettings = await connection.QueryFirstOrDefaultAsync<CustomerInfo>(
                    customerSettingsQuery, new { request.InvoiceHeader.AcCustomerID }, transaction);

                var companySettings = await connection.QueryFirstOrDefaultAsync<Common.Helpers.GalsaRo.Web.CompanySystemSetting>(
                    companySettingsQuery, new { AcCompanyID = companyId }, transaction);

                // Prepare and update master record
                var masterRecord = await PrepareMasterRecord(request.InvoiceHeader, request.InvoiceDetails, companySettings, customerSettings, companyId ,connection, transaction);
                // The header is written before the lines are prepared, so a later line error
                // leaves this update in the uncommitted transaction. Handle's return then lets
                // disposal roll it back.
                await UpdateMasterRecord(connection, transaction, masterRecord);

                // Prepare detail records
                var detailRecords = await PrepareDetailRecords(connection, transaction, request.InvoiceDetails, request.InvoiceHeader.AcCusInvoiceMID, companyId, companySettings , request.InvoiceHeader.CreateBy);

                // Check if match detail is with error
                if (detailRecords.ErrorInPreparationOfDetail != null)
                {
                    // This is the first failing line's message. PrepareDetailRecords stops at that
                    // line, so the partly built list is not used and no delete or insert runs.
                    return detailRecords.ErrorInPreparationOfDetail;
                }

                // Delete old detail records
                await connection.ExecuteAsync("DELETE FROM AcCusInvoiceD WHERE AcCusInvoiceMID = @AcCusInvoiceMID",
                    new { request.InvoiceHeader.AcCusInvoiceMID }, transaction);

                // Rows are inserted one at a time in the order prepared, which is the request's
                // line order. A failed insert throws a wrapped exception that the catch below
                // returns as text.
                foreach (var detail in detailRecords.CusInvoiceDetails)
                {
                    await InsertDetailRecord(connection, transaction, detail);
                }

                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Builds the header row from the request, the settings and a few e-invoice lookups. The
        /// returned object is passed to UpdateMasterRecord, whose SQL parameters bind to its
        /// properties by name.
        /// </summary>
        private async Task<object> PrepareMasterRecord(InvoiceHeader docHeader, List<InvoiceDetail> docDetails,
            Common.Helpers.GalsaRo.Web.CompanySystemSetting companySettings, CustomerInfo customerSettings, string companyId , SqlConnection conn, SqlTransaction transaction)
        {
            var cs = companySettings;
            var cust = customerSettings;

            var recHeader = new AcCusInvoiceM();

            var eInvoiceHelper = new EInvoiceMYSHelper(conn, transaction);
            // The e-invoice enable flag depends on the document's date, with the time part
            // removed, and on the company. It is stored as a Y/N string through BooleanToStringYN.
            bool isEnableEInvoiceMYS = await eInvoiceHelper.IsEnableEInvoiceMYS(docHeader.DocumentDate.Date, companySettings.AcCompanyID);
            Common.Helpers.GalsaRo.Web.CompanySystemSetting CompanySetting = await eInvoiceHelper.GetCompanySystemSetting(companySettings.AcCompanyID);
            Common.Helpers.GalsaRo.Web.AcCompany AcCompany = await eInvoiceHelper.GetAcCompany(companySettings.AcCompanyID);
            Common.Helpers.GalsaRo.Web.AcCustomer AcCustomer = await eInvoiceHelper.GetAcCustomer(docHeader.AcCustomerID);

            recHeader.IsEnableEInvoiceMYS = eInvoiceHelper.BooleanToStringYN(isEnableEInvoiceMYS);
            recHeader.IsConsolidatedEInvoice = "N";
            recHeader.EInvoiceDocumentNumber_Consolidated = string.Empty;

            // An incoming flow of "Open", "Ready to Submit" or "Not Applicable" is kept with its
            // fixed type and tax codes. Any other value, including null, is decided by the
            // customer's EInvoiceIsNotApplicable flag. "Y" gives "Not Applicable" and every other
            // value gives "Ready to Submit".
            if (docHeader.AcEInvoiceDocumentFlowID == "Open")
            {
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
                recHeader.AcEInvoiceDocumentFlowID = "Not Applicable";
                recHeader.AcEInvoiceDocumentTypeID = "NA";
                recHeader.AcEInvoiceItemTaxTypeID_Document = string.Empty;
            }
            else
            {
                if (AcCustomer.EInvoiceIsNotApplicable == "Y")
                {
                    recHeader.AcEInvoiceDocumentFlowID = "Not Applicable";
                    recHeader.AcEInvoiceDocumentTypeID = "NA";
                    recHeader.AcEInvoiceItemTaxTypeID_Document = string.Empty;
                }
                else
                {
                    recHeader.AcEInvoiceDocumentFlowID = "Ready to Submit";
                    recHeader.AcEInvoiceDocumentTypeID = "01";
                    recHeader.AcEInvoiceItemTaxTypeID_Document = "06";
                }
            }

            // Department, job and the discount, tax and trade account numbers come from the
            // company settings, not from the request.
            recHeader.AcAccountDepartmentID = cs.AcAccountDepartmentID;
            recHeader.AcAccountJobID = cs.AcAccountJobID;
            recHeader.AcCompanyID = companyId;
            recHeader.AccountNoDiscount = cs.AccountNoSalesDiscount;
            recHeader.AccountNoTax = cs.AccountNoSalesTax;
            recHeader.AccountNoTrade = cs.AccountNoTradeDebtorControl;
            recHeader.AcCountryID = "";
            // Currency and term fall back to the customer's defaults only when the request value
            // is null. An empty string is kept as sent. The salesman uses IsNullOrEmpty instead,
            // so both null and "" fall back to the customer's salesman.
            recHeader.AcCurrencyID = docHeader.AcCurrencyID ?? cust.CurrencyInfo.CurrencyID;
            recHeader.AcCusInvoiceMID = docHeader.AcCusInvoiceMID;
            recHeader.AcCustomerID = docHeader.AcCustomerID;
            recHeader.AcLocationID = docHeader.AcLocationID;
            recHeader.AcSalesmanID = !string.IsNullOrEmpty(docHeader.AcSalesmanID) ? docHeader.AcSalesmanID : cust.AcSalesmanID;
            recHeader.AcTermID = docHeader.AcTermID ?? cust.TermInfo.ID;
            recHeader.CreateBy = docHeader.CreateBy;  // Use from header
            // CreateDate and EditDate are UTC plus a fixed eight hours, not the server's local
            // time.
            recHeader.CreateDate = DateTime.UtcNow.AddHours(8);
            recHeader.CurrencyRate = docHeader.CurrencyRate;

            // Calculate aggregates
            recHeader.DocumentItemGrossTotal = docDetails.Sum(x => x.ItemGrossTotal);
            recHeader.DocumentItemDiscountTotal = docDetails.Sum(x => x.ItemDiscountAmount);
            recHeader.DocumentItemTotalPrice = docDetails.Sum(x => x.ItemTotalPrice);
            recHeader.DocumentNetAmount = docDetails.Sum(x => x.ItemTotalPrice);
            // The cent balances are copied from the header rather than summed, since the lines
            // carry no such field.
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
            recHeader.DocumentLocalCentBalance = docHeader.DocumentLocalCentBalance;
            recHeader.DocumentLocalDiscountAmount = docDetails.Sum(x => x.ItemLocalDiscountAmount);
            recHeader.DocumentLocalFinalAmount = docDetails.Sum(x => x.ItemLocalTotalPrice);
            recHeader.DocumentLocalItemDiscountTotalWithGST = docDetails.Sum(x => x.ItemLocalDiscountAmountWithGST);
            recHeader.DocumentLocalItemDiscountTotalWithoutGST = docDetails.Sum(x => x.ItemLocalDiscountAmountWithoutGST);
            recHeader.DocumentLocalItemGrossTotal = docDetails.Sum(x => x.ItemLocalGrossTotal);
            recHeader.DocumentLocalItemGrossTotalWithGST = docDetails.Sum(x => x.ItemLocalGrossTotalWithGST);
            recHeader.DocumentLocalItemGrossTotalWithoutGST = docDetails.Sum(x => x.ItemLocalGrossTotalWithoutGST);
            recHeader.DocumentLocalItemTotalPrice = docDetails.Sum(x => x.ItemLocalTotalPrice);
            recHeader.DocumentLocalNetAmount = docDetails.Sum(x => x.ItemLocalTotalPrice);

            recHeader.DocumentNote = "";
            recHeader.DocumentRemark = docHeader.DocumentRemark ?? "";
            recHeader.DocumentYourReference = docHeader.DocumentYourReference ?? "";
            // EditBy takes the request's CreateBy, so the caller recorded as creator is also
            // recorded as the editor of this update.
            recHeader.EditBy = docHeader.CreateBy;
            recHeader.EditDate = DateTime.UtcNow.AddHours(8);
            recHeader.ExportDeclarationNumber = "";
            recHeader.ExtraRemark1 = "";
            recHeader.ExtraRemark2 = "";
            recHeader.ExtraRemark3 = "";
            recHeader.ExtraRemark4 = "";
            recHeader.IsCancel = "N";
            recHeader.IsDepositTransaction = "N";
            recHeader.IsEnableGST = docHeader.IsEnableGST;
            recHeader.IsEnableSLT = docHeader.IsEnableSLT;
            recHeader.IsEnableSVT = docHeader.IsEnableSVT;
            recHeader.IsRoundCent = docHeader.IsRoundCent;
            recHeader.RefDocumentNo = docHeader.RefDocumentNo ?? "";
            // The null-conditional access lets a request with no AddressInfo write empty strings
            // to every ship-to field instead of throwing.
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
            recHeader.ShipToRemark = "";
            recHeader.ShipToShipVia = "";
            recHeader.SSTExemptionCertNumber = "";
            recHeader.Stamp = 0;

            return recHeader;
        }

        /// <summary>
        /// Only the columns named in the SET list are written. Values such as CreateBy, CreateDate,
        /// Stamp and the e-invoice enable flags are set on the record but left unchanged in the table.
        /// </summary>
        private async Task UpdateMasterRecord(SqlConnection connection, SqlTransaction transaction, object masterRecord)
        {
            try
            {
                var sql =@"
            UPDATE AcCusInvoiceM SET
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
                DocumentRemark = @DocumentRemark,
                DocumentYourReference = @DocumentYourReference,
                IsEnableGST = @IsEnableGST,
                IsEnableSLT = @IsEnableSLT,
                IsEnableSVT = @IsEnableSVT,
                DocumentCentBalance = @DocumentCentBalance,
                DocumentLocalCentBalance = @DocumentLocalCentBalance,
                DocumentItemGSTAmount = @DocumentItemGSTAmount,
                DocumentItemLocalGSTAmount = @DocumentItemLocalGSTAmount,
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
                ShipToAttention = @ShipToAttention,
                AcEInvoiceDocumentFlowID = @AcEInvoiceDocumentFlowID,
                AcEInvoiceDocumentTypeID = @AcEInvoiceDocumentTypeID,
                AcEInvoiceItemTaxTypeID_Document = @AcEInvoiceItemTaxTypeID_Document
            WHERE AcCusInvoiceMID = @AcCusInvoiceMID";

                // The record is passed as a plain object, and its properties whose names match the
                // SQL parameters supply the values. Only the invoice named by AcCusInvoiceMID is
                // updated.
                await connection.ExecuteAsync(sql, masterRecord, transaction);
            }
            catch (Exception ex)
            {
                // The original exception is replaced by one whose message embeds its text.
                // UpdateInvoice's catch returns that message to Handle.
                throw new Exception($"Failed to update master record. Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Turns each request line into an AcCusInvoiceD row in request order. It looks up the
        /// stock's company-specific accounts and e-invoice codes, fills defaults and checks any
        /// stock-matching reference. It stops at the first invalid line and returns the result with
        /// ErrorInPreparationOfDetail set, so callers must check that property before using
        /// CusInvoiceDetails.
        /// </summary>
        private async Task<PrepareDetailRecords> PrepareDetailRecords(SqlConnection connection, SqlTransaction transaction,
            List<InvoiceDetail> docDetails, string InvoiceId, string companyId, Common.Helpers.GalsaRo.Web.CompanySystemSetting companySettings , string CreateBy)
        {
            var prepareDetail = new PrepareDetailRecords();
            prepareDetail.CusInvoiceDetails = new List<AcCusInvoiceD>();

            // The initializer post-increments itemNo, so ItemNo reads 1, 2, 3 while ItemDisplaySeq
            // reads the already incremented value, 2, 3, 4.
            int itemNo = 1;
            foreach (var detail in docDetails)
            {
                // Get stock information
                var stockInfo = await connection.QueryFirstOrDefaultAsync(
                    @"SELECT AcStockID, AcStockUOMID, StockBarcode, NULLIF(AccountNoSales,'') AS AccountNoSales, NULLIF(AccountNoSalesReturn,'') AS AccountNoSalesReturn, AcEInvoiceItemTaxTypeID, AcEInvoiceItemClassificationID 
                  FROM Acvw_AcStockCompany 
                  WHERE AcCompanyID = @AcCompanyID AND AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID",
                    new { AcCompanyID = companyId, detail.AcStockID, detail.AcStockUOMID }, transaction);

                // Determine account number based on pos/negative quantity
                var accountNoItem = detail.ItemQuantity >= 0
                    ? stockInfo?.AccountNoSales ?? companySettings.AccountNoSales
                    : stockInfo?.AccountNoSalesReturn ?? companySettings.AccountNoSalesReturn;

                // Set default values for optional fields
                if(string.IsNullOrEmpty(detail.ItemRemark1))
                {
                    detail.ItemRemark1 = "";
                }

                // Only null becomes "N". An empty string stays empty, skips the Y/N check below
                // and is stored as "".
                if (detail.MatchIsActive == null)
                {
                    detail.MatchIsActive = "N";
                }

                if (detail.MatchType == null)
                {
                    detail.MatchType = "";
                }

                if (detail.MatchDocumentNo == null)
                {
                    detail.MatchDocumentNo = "";
                }
                
                if (!string.IsNullOrEmpty(detail.MatchIsActive))
                {
                    // The check is exact and case-sensitive, so "y" or "Yes" fails the whole
                    // request with this message.
                    if (detail.MatchIsActive != "Y" && detail.MatchIsActive != "N")
                    {
                        prepareDetail.ErrorInPreparationOfDetail = $"MatchIsActive value provided must be Y/N. Stock ID: {detail.AcStockID}; UOM ID {detail.AcStockUOMID}";
                        return prepareDetail;
                    }
                    else if (detail.MatchIsActive == "Y")
                    {
                        // The stored procedure returns candidate rows for the referenced document
                        // and item. The line is only checked for over-matching when a returned row
                        // has the same document number, stock, UOM and item number.
                        var docStockMatchInfo = await connection.QueryAsync<DocumentStockMatchInfo>(
                            "EXEC dbo.pfGetDocumentStockMatchInfo @MatchType, @MatchDocumentNo, @MatchItemNo",
                            new { detail.MatchType, detail.MatchDocumentNo, detail.MatchItemNo },
                            transaction);

                        // An empty result means the referenced match document was not found, which
                        // rejects the request. If rows come back but none matches all four keys,
                        // the line is accepted without a quantity check.
                        if (docStockMatchInfo.Any())
                        {
                            var docStockMatchDetail = docStockMatchInfo
                                .Where(d => d.DocumentNo == detail.MatchDocumentNo &&
                                            d.AcStockID == detail.AcStockID &&
                                            d.AcStockUOMID == detail.AcStockUOMID &&
                                            d.ItemNo == detail.MatchItemNo).FirstOrDefault();

                            if (docStockMatchDetail != null)
                            {
                                // Matching the full remaining balance is allowed, and only
                                // exceeding it fails. With a balance of 5, a quantity of 5 passes,
                                // while a quantity of 6 reports "Quantity: 6.0000; Quantity
                                // Available for Matching: 5.0000".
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
                            prepareDetail.ErrorInPreparationOfDetail = $"Match document not exists. Stock ID: {detail.AcStockID}; UOM ID {detail.AcStockUOMID}. " +
                                $"Quantity: {detail.ItemQuantity:n4}. " +
                                $"Match Document Type: {detail.MatchType}; Match Document Number {detail.MatchDocumentNo}";

                            return prepareDetail;
                        }
                    }
                }

                // Each row gets a fresh GUID, so lines reinserted by an update never keep their
                // old IDs. Both timestamps use the server's local clock, unlike the header.
                // EInvoiceItemDescription is cut to 300 characters and EInvoiceItemMeasurement to
                // 5. EInvoiceItemSubTotal is unit price times quantity, so 12.50 × 4 gives 50. A
                // request AccountNo or StockBarcode overrides the looked-up values. When no stock
                // row is found, fixed default e-invoice tax-type and classification codes are
                // used.
                var detailRecord = new AcCusInvoiceD
                {
                    // Primary Key
                    AcCusInvoiceDID = Guid.NewGuid().ToString(),
                    AcCusInvoiceMID = InvoiceId,

                    // Document Header References
                    ItemNo = itemNo++,
                    ItemDisplaySeq = itemNo ,
                    AcCompanyID = companyId,

                    // Stock Information
                    AcStockID = detail.AcStockID,
                    AcStockUOMID = detail.AcStockUOMID,

                    // Item Pricing - Document Currency
                    ItemUnitPrice = detail.ItemUnitPrice,
                    ItemQuantity = detail.ItemQuantity,
                    ItemGrossTotal = detail.ItemGrossTotal,
                    ItemDiscountType = detail.ItemDiscountType,
                    ItemDiscountAmount = detail.ItemDiscountAmount,
                    ItemTotalPrice = detail.ItemTotalPrice,

                    // Item Pricing - Local Currency  
                    ItemCurrencyRate = detail.ItemCurrencyRate,
                    ItemLocalGrossTotal = detail.ItemLocalGrossTotal,
                    ItemLocalDiscountAmount = detail.ItemLocalDiscountAmount,
                    ItemLocalTotalPrice = detail.ItemLocalTotalPrice,

                    // Item Details
                    ItemRemark1 = detail.ItemRemark1 ?? "",
                    ItemRemark2 = "",

                    // Matching Information
                    MatchIsActive = detail.MatchIsActive ?? "N",
                    MatchType = detail.MatchType,
                    MatchDocumentNo = detail.MatchDocumentNo,
                    MatchItemNo = detail.MatchItemNo,

                    // Audit Fields
                    CreateBy = CreateBy,
                    CreateDate = DateTime.Now,
                    EditBy = CreateBy,
                    EditDate = DateTime.Now,
                    Stamp = 0,

                    // Tax Information
                    AcTaxID = detail.AcTaxID,
                    ItemIsGSTInclusive = detail.ItemIsGSTInclusive,
                    ItemIsCapitalGoods = "N",
                    ItemGSTPercent = (decimal)detail.TaxPercent,
                    ItemUnitPriceInput = detail.ItemUnitPrice,
                    ItemUnitPriceWithGST = detail.ItemUnitPrice,
                    ItemUnitPriceWithoutGST = detail.ItemUnitPrice,

                    // Tax Calculations - Document Currency
                    ItemGrossTotalWithGST = detail.ItemGrossTotalWithGST,
                    ItemGrossTotalWithoutGST = detail.ItemGrossTotalWithoutGST,
                    ItemDiscountAmountWithGST = detail.ItemDiscountAmountWithGST,
                    ItemDiscountAmountWithoutGST = detail.ItemDiscountAmountWithoutGST,
                    ItemTotalPriceWithGST = detail.ItemTotalPriceWithGST,
                    ItemTotalPriceWithoutGST = detail.ItemTotalPriceWithoutGST,
                    ItemGSTAmount = detail.ItemGSTAmount,

                    // Tax Calculations - Local Currency
                    ItemLocalGSTAmount = detail.ItemLocalGSTAmount,
                    ItemLocalGrossTotalWithGST = detail.ItemLocalGrossTotalWithGST,
                    ItemLocalGrossTotalWithoutGST = detail.ItemLocalGrossTotalWithoutGST,
                    ItemLocalDiscountAmountWithGST = detail.ItemLocalDiscountAmountWithGST,
                    ItemLocalDiscountAmountWithoutGST = detail.ItemLocalDiscountAmountWithoutGST,
                    ItemLocalTotalPriceWithGST = detail.ItemLocalTotalPriceWithGST,
                    ItemLocalTotalPriceWithoutGST = detail.ItemLocalTotalPriceWithoutGST,

                    // Account Information
                    AccountNoItem = detail.AccountNo ?? accountNoItem,
                    AccountNoGST = companySettings.AccountNoGSTOutputControl,
                    AcAccountDepartmentID = companySettings.AcAccountDepartmentID,
                    AcAccountJobID = companySettings.AcAccountJobID,
                    AcTariffID = "",

                    // E-Invoice Fields
                    StockBarcode = detail.StockBarcode ?? stockInfo?.StockBarcode ?? "",
                    ItemRemark3 = "",
                    EInvoiceItemDescription = detail.ItemRemark1.Length <= 300 ? detail.ItemRemark1 : detail.ItemRemark1.Substring(0, 300),
                    EInvoiceItemUnitPrice = detail.ItemUnitPrice,
                    EInvoiceItemTaxRate = 0,
                    EInvoiceItemTaxAmount = 0,
                    EInvoiceItemSubTotal = detail.ItemUnitPrice * detail.ItemQuantity,
                    EInvoiceItemTotalExcludingTax = detail.ItemTotalPrice,
                    EInvoiceItemQuantity = detail.ItemQuantity,
                    EInvoiceItemMeasurement = detail.AcStockUOMID.Length <= 5 ? detail.AcStockUOMID : detail.AcStockUOMID.Substring(0, 5),
                    EInvoiceItemDiscountAmount = detail.ItemDiscountAmount,
                    AcEInvoiceItemTaxTypeID = stockInfo?.AcEInvoiceItemTaxTypeID ?? "06",
                    AcEInvoiceItemClassificationID = stockInfo?.AcEInvoiceItemClassificationID ?? "022"
                };

                // A line is added only after it passes the match checks. The caller deletes and
                // reinserts nothing unless every line reaches this point.
                prepareDetail.CusInvoiceDetails.Add(detailRecord);
            }

            // On success ErrorInPreparationOfDetail is left unset, and the caller treats that as
            // the signal to proceed.
            return prepareDetail;
        }

        /// <summary>
        /// Inserts one detail row. Each VALUES parameter binds by name to the matching property of
        /// the AcCusInvoiceD object passed in.
        /// </summary>
        private async Task InsertDetailRecord(SqlConnection connection, SqlTransaction transaction, object detailRecord)
        {
            try
            {
                var sql = @"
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

                await connection.ExecuteAsync(sql, detailRecord, transaction);
            }
            catch (Exception ex)
            {
                // Wrapping keeps the database message inside the new exception's message, which
                // UpdateInvoice returns as the request's error.
                throw new Exception($"Failed to insert detail record. Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs the posting procedure for the invoice within the shared transaction. It returns
        /// null on success or a message naming the document on failure, and Handle turns that
        /// message into a BadRequest with the transaction left uncommitted.
        /// </summary>
        private async Task<string> PostDocument(SqlConnection connection, SqlTransaction transaction, string documentNumber)
        {
            try
            {
                await connection.ExecuteAsync("EXEC dbo.pfPostCusInvoice @DocumentNumber",
                    new { DocumentNumber = documentNumber }, transaction);
                return null; // Success
            }
            catch (Exception ex)
            {
                return $"Document failed to post. Document Number: {documentNumber}. Error: {ex.Message}";
            }
        }

        /// <summary>
        /// Reads the header and lines back through the open transaction, so it sees the rows this
        /// request wrote before they are committed. SELECT * columns map onto InvoiceHeader and
        /// InvoiceDetail by matching names. Lines come back in ItemNo order, and the header is null
        /// if no row has the ID.
        /// </summary>
        private async Task<UpdateInvoice> GetUpdatedOrder(SqlConnection connection, SqlTransaction transaction, string InvoiceId)
        {
            // Get updated master record
            var queryMaster = "SELECT * FROM AcCusInvoiceM WHERE AcCusInvoiceMID = @AcCusInvoiceMID";
            var masterRecord = await connection.QueryFirstOrDefaultAsync<InvoiceHeader>(
                queryMaster, new { AcCusInvoiceMID = InvoiceId }, transaction);

            // Get updated detail records
            var queryDetail = "SELECT * FROM AcCusInvoiceD WHERE AcCusInvoiceMID = @AcCusInvoiceMID ORDER BY ItemNo";
            var detailRecords = await connection.QueryAsync<InvoiceDetail>(
                queryDetail, new { AcCusInvoiceMID = InvoiceId }, transaction);

            return new UpdateInvoice()
            {
                DocumentHeader = masterRecord,
                DocumentDetails = detailRecords.ToList()
            };
        }
    }
}
