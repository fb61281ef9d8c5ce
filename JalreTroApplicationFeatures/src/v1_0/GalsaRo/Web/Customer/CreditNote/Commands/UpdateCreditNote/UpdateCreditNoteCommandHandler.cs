/*
 * Updates an existing customer credit note in a tenant's company database, posts it, and returns
 * the stored header and lines. Handle finds the configuration row through the EF context and opens
 * a SqlConnection from its decoded connection string. It then runs every later step inside one
 * SqlTransaction, in this order: ValidateRequest, then UpdateCreditNote (which rewrites the master
 * row and replaces all detail rows), then PostDocument, then GetUpdatedOrder. Each step mostly
 * reports failure as an error string, and any non-empty string ends the request with a BadRequest
 * envelope before the commit. The transaction is committed only after all four steps succeed.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.CreditNote;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using JalreTro.Domain.Entities;
using Microsoft.Data.SqlClient;
using MediatR;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.CreditNote.Commands.UpdateCreditNote;

/// <summary>
/// MediatR handler for UpdateCreditNoteCommand. The instance holds only the injected services; all
/// per-request state lives in locals and in the connection opened in Handle.
/// </summary>
public class UpdateCreditNoteCommandHandler : IRequestHandler<UpdateCreditNoteCommand, Envelope<UpdateCreditNoteResponse>>
{
    /// <summary>
    /// Entity Framework context, used here only to find the configuration row that holds the
    /// company database connection string.
    /// </summary>
    private readonly IApplicationDbContext _dbContext;
    private readonly DapperHelper _dapperHelper;

    public UpdateCreditNoteCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
    {
        _dbContext = dbContext;
        _dapperHelper = dapperHelper;
    }

    /// <summary>
    /// Returns Ok with the refreshed credit note only when validation, update and posting all
    /// return no error; every other path yields BadRequest with a message. Failures before the
    /// transaction block, such as a failed configuration query or a connection that cannot be
    /// opened, fall through to the outer catch.
    /// </summary>
    public async Task<Envelope<UpdateCreditNoteResponse>> Handle(UpdateCreditNoteCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Filled in only on the success path, after the read-back.
            var response = new UpdateCreditNoteResponse();

            // Get galsaro configuration
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() 
                         && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                .FirstOrDefaultAsync(cancellationToken);

            // Both IDs are upper-cased on each side, so the match ignores letter case. No row
            // matching both the tenant and the configuration ID means there is no company database
            // to work against, so the request stops before any connection is made.
            if (galsaroConfig == null)
            {
                return Envelope<UpdateCreditNoteResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }

            // Create connection to company database
            using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // The connection string is stored Base64-encoded in GalsaroConStr and is decoded
                // just above. Every query below must pass this transaction, because SqlClient
                // refuses commands on a connection with a pending local transaction unless they
                // are enlisted in it.
                conn.Open();
                // Early returns inside this block leave the transaction uncommitted, and disposing
                // an uncommitted SqlTransaction rolls it back. So a validation, update or posting
                // error undoes the master update and the detail replacement already made.
                using (var transaction = conn.BeginTransaction())
                {
                    try
                    {
                        // Validate request
                        var errorValidate = await ValidateRequest(conn, transaction, request);
                        // ValidateRequest returns null when nothing is wrong, so IsNullOrEmpty
                        // treats null as success.
                        if (!errorValidate.IsNullOrEmpty())
                        {
                            return Envelope<UpdateCreditNoteResponse>.Result.BadRequest(errorValidate, false);
                        }

                        // Update credit note
                        var errorCreate = await UpdateCreditNote(conn, transaction, request);
                        // UpdateCreditNote turns its own exceptions into strings, so this check is
                        // how database errors from the update reach the client.
                        if (!errorCreate.IsNullOrEmpty())
                        {
                            return Envelope<UpdateCreditNoteResponse>.Result.BadRequest(errorCreate, false);
                        }

                        // Post the updated credit note
                        var errorPost = await PostDocument(conn, transaction, request.CreditNoteHeader.AcCusCreditNoteMID);
                        // Posting runs only after the master and detail rows are rewritten, inside
                        // the same transaction, so the procedure sees the new lines. A posting
                        // failure discards the whole update.
                        if (!errorPost.IsNullOrEmpty())
                        {
                            return Envelope<UpdateCreditNoteResponse>.Result.BadRequest(errorPost, false);
                        }

                        // Get updated order for response
                        var createdOrder = await GetUpdatedOrder(conn, transaction, request.CreditNoteHeader.AcCusCreditNoteMID);

                        // GetUpdatedOrder reads back inside the still-uncommitted transaction, so
                        // the response shows both the update and whatever the posting procedure
                        // changed. The ID echoed is the one from the request.
                        response.ApiResult.Id = request.CreditNoteHeader.AcCusCreditNoteMID;
                        response.ApiResult.SuccessMessage = "CreditNote created successfully!";
                        response.CreditNote = createdOrder;

                        // Commit comes only after the response object is fully built. An exception
                        // during the read-back lands in the catch below, and everything is rolled
                        // back.
                        await transaction.CommitAsync();
                        conn.Close();

                        return Envelope<UpdateCreditNoteResponse>.Result.Ok(response);
                    }
                    catch (Exception ex)
                    {
                        // Covers exceptions that escape the helper methods, for example from
                        // ValidateRequest's queries or GetUpdatedOrder. UpdateCreditNote and
                        // PostDocument turn their own exceptions into strings instead of throwing.
                        await transaction.RollbackAsync();
                        return Envelope<UpdateCreditNoteResponse>.Result.BadRequest(ex.Message, false);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Reached for failures outside the transaction block, such as the configuration query,
            // decoding the connection string or opening the connection. The envelope carries the
            // exception message.
            var response = new UpdateCreditNoteResponse();
            response.ApiResult.ErrorMessage = ex.Message;
            return Envelope<UpdateCreditNoteResponse>.Result.BadRequest(ex.Message, false);
        }
    }

    /// <summary>
    /// Collects every problem instead of stopping at the first, then joins them with "; ". For
    /// example, a missing location and a missing customer give "Location not exists. Location ID:
    /// X; Customer not exists. Customer ID: Y". Each lookup only tests for existence with SELECT 1,
    /// and each must pass the transaction.
    /// </summary>
    private async Task<string> ValidateRequest(SqlConnection connection, SqlTransaction transaction, UpdateCreditNoteCommand request)
    {
        var errors = new List<string>();

        // Check if record exists
        var existingOrder = await connection.QueryFirstOrDefaultAsync<int?>(
            "SELECT 1 FROM AcCusCreditNoteM WHERE AcCusCreditNoteMID = @AcCusCreditNoteMID",
            new { request.CreditNoteHeader.AcCusCreditNoteMID }, transaction);

        // A missing record does not stop validation; the remaining checks still run. The E-Invoice
        // lookup below then finds no row and returns null, so that check is skipped.
        if (existingOrder == null)
        {
            errors.Add($"Record not exists. CreditNote Number: {request.CreditNoteHeader.AcCusCreditNoteMID}");
        }

        // Check E-Invoice status
        var eCreditNoteStatus = await GetEInvoiceStatus(connection, transaction, request.CreditNoteHeader.AcCusCreditNoteMID);
        // A null or empty flow status skips this rule entirely. Otherwise the stored status must
        // be one of the six listed; any other value blocks the update.
        if (!eCreditNoteStatus.IsNullOrEmpty())
        {
            if (!(eCreditNoteStatus == "Cancellation - Success" || 
                  eCreditNoteStatus == "Open from Cancelled" ||
                  eCreditNoteStatus == "Rejected" ||
                  eCreditNoteStatus == "Ready to Submit" ||
                  eCreditNoteStatus == "Open" ||
                  eCreditNoteStatus == "Not Applicable"))
            {
                errors.Add($"Current E-Invoice Status of CreditNote does not allow it to be updated. CreditNote Number: {request.CreditNoteHeader.AcCusCreditNoteMID}");
            }
        }

        // Validate location
        var locationExists = await connection.QueryFirstOrDefaultAsync<int?>(
            "SELECT 1 FROM AcLocation WHERE AcLocationID = @AcLocationID",
            new { request.CreditNoteHeader.AcLocationID }, transaction);

        // Location existence matters beyond validation, because UpdateCreditNote resolves the
        // company ID from this same location.
        if (locationExists == null)
        {
            errors.Add($"Location not exists. Location ID: {request.CreditNoteHeader.AcLocationID}");
        }

        // Validate customer
        var customerExists = await connection.QueryFirstOrDefaultAsync<int?>(
            "SELECT 1 FROM AcCustomer WHERE AcCustomerID = @AcCustomerID",
            new { request.CreditNoteHeader.AcCustomerID }, transaction);

        if (customerExists == null)
        {
            errors.Add($"Customer not exists. Customer ID: {request.CreditNoteHeader.AcCustomerID}");
        }

        // Validate salesman if provided
        if (!string.IsNullOrEmpty(request.CreditNoteHeader.AcSalesmanID))
        {
            // The salesman is checked only when one is supplied. An empty value later falls back
            // to the customer's salesman in PrepareMasterRecord.
            var salesmanExists = await connection.QueryFirstOrDefaultAsync<int?>(
                "SELECT 1 FROM AcSalesman WHERE AcSalesmanID = @AcSalesmanID",
                new { request.CreditNoteHeader.AcSalesmanID }, transaction);

            if (salesmanExists == null)
            {
                errors.Add($"Salesman not exists. Salesman ID: {request.CreditNoteHeader.AcSalesmanID}");
            }
        }

        // Validate stock items
        foreach (var detail in request.CreditNoteDetails)
        {
            // Lines missing either the stock ID or the UOM ID are not checked here. This lookup
            // matches stock and UOM without the company filter that PrepareDetailRecords applies,
            // so a line can pass here and still find no stock row later, in which case company
            // default accounts are used.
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

        // Returns null, not an empty string, when every check passed.
        return errors.Any() ? string.Join("; ", errors) : null;
    }

    /// <summary>
    /// Returns the stored AcEInvoiceDocumentFlowID of the credit note, or null when the row does
    /// not exist or the column is null.
    /// </summary>
    private async Task<string?> GetEInvoiceStatus(SqlConnection connection, SqlTransaction transaction, string CreditNoteId)
    {
        return await connection.QueryFirstOrDefaultAsync<string?>(
            "SELECT AcEInvoiceDocumentFlowID FROM AcCusCreditNoteM WHERE AcCusCreditNoteMID = @AcCusCreditNoteMID",
            new { AcCusCreditNoteMID = CreditNoteId }, transaction);
    }

    /// <summary>
    /// Rewrites the credit note in this order: resolve the company from the location, load company
    /// and customer settings, build and write the master row, build the new lines, then delete all
    /// old lines and insert the new ones. Any exception, including the wrapped ones from
    /// UpdateMasterRecord and InsertDetailRecord, is returned as its message, so the caller sees a
    /// string and does not commit.
    /// </summary>
    private async Task<string?> UpdateCreditNote(SqlConnection connection, SqlTransaction transaction, UpdateCreditNoteCommand request)
    {
        try
        {
            // Get company ID from location
            var companyId = await connection.QueryFirstOrDefaultAsync<string>(
                "SELECT AcCompanyID FROM AcLocation WHERE AcLocationID = @AcLocationID",
                new { request.CreditNoteHeader.AcLocationID }, transaction);

            // Get company system settings
            string companySettingsQuery = @"
            SELECT AcCompanyID, AccountNoTradeDebtorControl, AccountNoSales, AccountNoSalesReturn, 
                   AccountNoSalesTax, AccountNoSalesDiscount, AccountNoGSTOutputControl, AcAccountDepartmentID, AcAccountJobID 
            FROM AcCompanySystemSetting WHERE AcCompanyID = @AcCompanyID";
            
            // Get customer settings
            string customerSettingsQuery = @"
            SELECT AcCustomerID as CustomerID,        -- Map AcCustomerID → CustomerID
                   AcTermID as TermID,                -- Map AcTermID → TermID  
                   AcSalesmanID,                      -- This matches already
                   AcCurrencyID as CurrencyID         -- Map AcCurrencyID → CurrencyID
            FROM AcCustomer WHERE AcCustomerID = @AcCustomerID";

            // Customer settings supply the fallbacks for currency, term and salesman in
            // PrepareMasterRecord. The SQL aliases rename columns so that Dapper, which binds by
            // name, can match them to CustomerInfo members.
            var customerSettings = await connection.QueryFirstOrDefaultAsync<Common.Helpers.CustomerInfo>(customerSettingsQuery, 
                new { request.CreditNoteHeader.AcCustomerID }, transaction);
            
            // companyId comes from the location lookup at the top of this method and selects the
            // one settings row used for the accounts, department and job.
            var companySettings = await connection.QueryFirstOrDefaultAsync<CompanySystemSetting>(companySettingsQuery, 
                new { AcCompanyID = companyId }, transaction);

            // Prepare master record
            var masterRecord = await PrepareMasterRecord(request.CreditNoteHeader, request.CreditNoteDetails, 
                companySettings, customerSettings, companyId, connection, transaction);

            // Update master record
            await UpdateMasterRecord(connection, transaction, masterRecord);

            // Prepare detail records
            var detailRecords = await PrepareDetailRecords(connection, transaction, request.CreditNoteDetails, 
                request.CreditNoteHeader.AcCusCreditNoteMID, companyId, companySettings, request.CreditNoteHeader.CreateBy);

            // A line-level error returns before the delete below runs. The master row has already
            // been updated, but the caller does not commit, so that change is rolled back with the
            // transaction.
            if (detailRecords.ErrorInPreparationOfDetail != null)
            {
                return detailRecords.ErrorInPreparationOfDetail;
            }

            // Delete existing details and insert new ones
            await connection.ExecuteAsync(
                "DELETE FROM AcCusCreditNoteD WHERE AcCusCreditNoteMID = @AcCusCreditNoteMID",
                new { request.CreditNoteHeader.AcCusCreditNoteMID }, transaction);

            // Insert detail records
            foreach (var detail in detailRecords.CusCreditNoteDetails)
            {
                // Lines are inserted one statement per row, in the order PrepareDetailRecords
                // produced them.
                await InsertDetailRecord(connection, transaction, detail);
            }

            return null;
        }
        catch (Exception ex)
        {
            // Returning the message instead of throwing keeps Handle's inner catch from running.
            // Handle still answers BadRequest and leaves the transaction uncommitted.
            return ex.Message;
        }
    }

    /// <summary>
    /// Builds a complete AcCusCreditNoteM from the request and the company and customer settings.
    /// Only the columns named in the UPDATE statement are actually written. Fields such as
    /// CreateDate and Stamp are set here but never stored. The
    /// record is returned as object so Dapper binds the parameters by property name.
    /// </summary>
    private async Task<object> PrepareMasterRecord(CreditNoteHeader docHeader, List<CreditNoteDetail> docDetails, 
        CompanySystemSetting companySettings, Common.Helpers.CustomerInfo customerSettings, string companyId, SqlConnection conn, SqlTransaction transaction)
    {
        var cs = companySettings;
        var cust = customerSettings;
        
        // E-Invoice MYS handling
        var recHeader = new AcCusCreditNoteM();
        // The helper shares the open connection and transaction, so its reads see the same state
        // as the rest of the update.
        var eCreditNoteHelper = new EInvoiceMYSHelper(conn, transaction);
        // E-Invoice enablement is decided for the date part of the document date and the company
        // from the loaded settings. The result is stored as a Y/N string through the helper.
        bool isEnableEInvoiceMYS = await eCreditNoteHelper.IsEnableEInvoiceMYS(docHeader.DocumentDate.Date, companySettings.AcCompanyID);
        var CompanySetting = await eCreditNoteHelper.GetCompanySystemSetting(companySettings.AcCompanyID);
        var AcCompany = await eCreditNoteHelper.GetAcCompany(companySettings.AcCompanyID);
        var AcCustomer = await eCreditNoteHelper.GetAcCustomer(docHeader.AcCustomerID);

        // Set E-Invoice properties
        recHeader.IsEnableEInvoiceMYS = eCreditNoteHelper.BooleanToStringYN(isEnableEInvoiceMYS);
        // The updated note is always marked as not consolidated, with an empty consolidated
        // document number.
        recHeader.IsConsolidatedEInvoice = "N";
        recHeader.EInvoiceDocumentNumber_Consolidated = string.Empty;

        // Set E-Invoice status based on requirements
        if (docHeader.AcEInvoiceDocumentFlowID == "Open")
        {
            recHeader.AcEInvoiceDocumentFlowID = "Open";
            recHeader.AcEInvoiceDocumentTypeID = "02";
            recHeader.AcEInvoiceItemTaxTypeID_Document = "06";
        }
        else if (docHeader.AcEInvoiceDocumentFlowID == "Ready to Submit")
        {
            recHeader.AcEInvoiceDocumentFlowID = "Ready to Submit";
            recHeader.AcEInvoiceDocumentTypeID = "02";
            recHeader.AcEInvoiceItemTaxTypeID_Document = "06";
        }
        else if (docHeader.AcEInvoiceDocumentFlowID == "Not Applicable")
        {
            // Not Applicable is the one branch with a different document type code and an empty
            // document tax type.
            recHeader.AcEInvoiceDocumentFlowID = "Not Applicable";
            recHeader.AcEInvoiceDocumentTypeID = "NA";
            recHeader.AcEInvoiceItemTaxTypeID_Document = string.Empty;
        }
        else {
            // Any other requested value, including null or a status such as Rejected, is written
            // as Ready to Submit with the same codes as Open.
            recHeader.AcEInvoiceDocumentFlowID = "Ready to Submit";
            recHeader.AcEInvoiceDocumentTypeID = "02";
            recHeader.AcEInvoiceItemTaxTypeID_Document = "06";
        }

        // Header properties
        recHeader.AcAccountDepartmentID = cs.AcAccountDepartmentID;
        recHeader.AcAccountJobID = cs.AcAccountJobID;
        recHeader.AcCompanyID = companyId;
        recHeader.AccountNoDiscount = cs.AccountNoSalesDiscount;
        recHeader.AccountNoTax = cs.AccountNoSalesTax;
        recHeader.AccountNoTrade = cs.AccountNoTradeDebtorControl;
        recHeader.AcCountryID = "";
        // Currency and term fall back to the customer's defaults only when the request value is
        // null; an empty string is kept as given. The salesman falls back when the value is null
        // or empty.
        recHeader.AcCurrencyID = docHeader.AcCurrencyID ?? cust.CurrencyInfo.CurrencyID;
        recHeader.AcCusCreditNoteMID = docHeader.AcCusCreditNoteMID;
        recHeader.AcCustomerID = docHeader.AcCustomerID;
        recHeader.AcLocationID = docHeader.AcLocationID;
        recHeader.AcSalesmanID = !string.IsNullOrEmpty(docHeader.AcSalesmanID) ? docHeader.AcSalesmanID : cust.AcSalesmanID;
        recHeader.AcTermID = docHeader.AcTermID ?? cust.TermInfo.ID;
        recHeader.CreateBy = docHeader.CreateBy;
        recHeader.CreateDate = DateTime.UtcNow.AddHours(8);
        recHeader.CurrencyRate = docHeader.CurrencyRate;

        // Calculate totals
        recHeader.DocumentItemGrossTotal = docDetails.Sum(x => x.ItemGrossTotal);
        recHeader.DocumentItemDiscountTotal = docDetails.Sum(x => x.ItemDiscountAmount);
        recHeader.DocumentItemTotalPrice = docDetails.Sum(x => x.ItemTotalPrice);
        recHeader.DocumentNetAmount = docDetails.Sum(x => x.ItemTotalPrice);

        // Set financial amounts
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

        // Set local amounts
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

        // Header remarks and references
        recHeader.DocumentNote = "";
        // Null remarks and references become empty strings, so the UPDATE writes empty text rather
        // than NULL into these columns.
        recHeader.DocumentRemark = docHeader.DocumentRemark ?? "";
        recHeader.DocumentYourReference = docHeader.DocumentYourReference ?? "";
        recHeader.EditBy = docHeader.CreateBy;
        // EditBy takes the request's CreateBy, and EditDate is the current UTC time plus eight
        // hours, the same shift used for the detail timestamps.
        recHeader.EditDate = DateTime.UtcNow.AddHours(8);
        recHeader.ExportDeclarationNumber = "";
        recHeader.ExtraRemark1 = "";
        recHeader.ExtraRemark2 = "";
        recHeader.ExtraRemark3 = "";
        recHeader.ExtraRemark4 = "";
        recHeader.IsCancel = "N";
        // The GST, SLT and SVT flags and the cent-rounding flag are copied from the header as
        // given.
        recHeader.IsEnableGST = docHeader.IsEnableGST;
        recHeader.IsEnableSLT = docHeader.IsEnableSLT;
        recHeader.IsEnableSVT = docHeader.IsEnableSVT;
        recHeader.IsRoundCent = docHeader.IsRoundCent;
        recHeader.RefDocumentNo = docHeader.RefDocumentNo ?? "";

        // Address information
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

    private async Task UpdateMasterRecord(SqlConnection connection, SqlTransaction transaction, object masterRecord)
    {
        try
        {
            string sql = @"
            UPDATE AcCusCreditNoteM SET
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
            WHERE AcCusCreditNoteMID = @AcCusCreditNoteMID";

            await connection.ExecuteAsync(sql, masterRecord, transaction);
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to update master record. Error: {ex.Message}");
        }
    }

    /// <summary>
    /// Builds a fresh AcCusCreditNoteD for each request line, in request order. It stops at the
    /// first line that fails a match check and returns that error with the partial list. The
    /// request line objects are changed in place: null remark and match fields are replaced with
    /// defaults before the record is built. Nothing is written here.
    /// </summary>
    private async Task<PrepareDetailRecords> PrepareDetailRecords(SqlConnection connection, SqlTransaction transaction, List<CreditNoteDetail> docDetails, 
        string CreditNoteId, string companyId, CompanySystemSetting companySettings, string CreateBy)
    {
        var prepareDetail = new PrepareDetailRecords();
        prepareDetail.CusCreditNoteDetails = new List<AcCusCreditNoteD>();
        // Counter for ItemNo, starting at 1 for the first line.
        int itemNo = 1;

        foreach (var detail in docDetails)
        {
            // Get stock account settings
            var stockInfo = await connection.QueryFirstOrDefaultAsync(
                @"SELECT AcStockID, AcStockUOMID, StockBarcode, NULLIF(AccountNoSales,'') AS AccountNoSales, NULLIF(AccountNoSalesReturn,'') AS AccountNoSalesReturn, AcEInvoiceItemTaxTypeID, AcEInvoiceItemClassificationID 
                  FROM Acvw_AcStockCompany 
                  WHERE AcCompanyID = @AcCompanyID AND AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID",
                new 
                { 
                    AcCompanyID = companyId,
                    detail.AcStockID,
                    detail.AcStockUOMID
                }, transaction);

            // Determine account number for item
            dynamic accountNoItem;
            // stockInfo is dynamic, and null when the stock has no row for this company. Zero and
            // positive quantities use the sales account, negative ones the sales return account.
            // The NULLIF in the query turns a blank stock account into null, so the company
            // default applies. For example, quantity -2 with an empty stock AccountNoSalesReturn
            // takes companySettings.AccountNoSalesReturn.
            if (detail.ItemQuantity >= 0)
            {
                accountNoItem = stockInfo?.AccountNoSales ?? companySettings.AccountNoSales;
            }
            else
            {
                accountNoItem = stockInfo?.AccountNoSalesReturn ?? companySettings.AccountNoSalesReturn;
            }

            // Handle null values
            if (detail.ItemRemark1.IsNullOrEmpty())
            {
                // ItemRemark1 must not be null, because its Length is read later for the E-Invoice
                // description.
                detail.ItemRemark1 = "";
            }
            // Only null is defaulted. An empty MatchIsActive string stays empty and skips the
            // match validation below.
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

            // Validate match if active
            if (!string.IsNullOrEmpty(detail.MatchIsActive))
            {
                // Any value other than Y or N rejects the whole request at this line, before later
                // lines are examined.
                if (detail.MatchIsActive != "Y" && detail.MatchIsActive != "N")
                {
                    prepareDetail.ErrorInPreparationOfDetail = $"MatchIsActive value provided must be Y/N. Stock ID: {detail.AcStockID}; UOM ID {detail.AcStockUOMID}";
                    return prepareDetail;
                }

                if (detail.MatchIsActive == "Y")
                {
                    // The procedure returns candidate source lines for the match document. The one
                    // used must agree with this line on document number, stock, UOM and item
                    // number.
                    var docStockMatchInfo = await connection.QueryAsync<DocumentStockMatchInfo>(
                        "EXEC dbo.pfGetDocumentStockMatchInfo @MatchType, @MatchDocumentNo, @MatchItemNo",
                        new 
                        { 
                            detail.MatchType,
                            detail.MatchDocumentNo,
                            detail.MatchItemNo
                        }, transaction);

                    if (docStockMatchInfo.Any())
                    {
                        var docStockMatchDetail = docStockMatchInfo.Where(d => 
                            d.DocumentNo == detail.MatchDocumentNo && 
                            d.AcStockID == detail.AcStockID && 
                            d.AcStockUOMID == detail.AcStockUOMID && 
                            d.ItemNo == detail.MatchItemNo).FirstOrDefault();

                        // When rows come back but none match this line's stock, UOM and item
                        // number, no quantity check is made and the line is accepted.
                        if (docStockMatchDetail != null)
                        {
                            // For example, a balance of 5.0000 against a requested quantity of
                            // 7.0000 fails, and both figures are shown to four decimals. A
                            // quantity equal to the balance passes.
                            if (docStockMatchDetail.ItemBalanceQuantity < detail.ItemQuantity)
                            {
                                prepareDetail.ErrorInPreparationOfDetail = 
                                    $"Quantity overmatched. Stock ID: {detail.AcStockID}; UOM ID {detail.AcStockUOMID}. Quantity: {detail.ItemQuantity:n4}; Quantity Available for Matching: {docStockMatchDetail.ItemBalanceQuantity:n4}";
                                return prepareDetail;
                            }
                        }
                    }
                    else
                    {
                        // An empty result from the procedure means the match document or item was
                        // not found.
                        prepareDetail.ErrorInPreparationOfDetail = 
                            $"Match document not exists. Stock ID: {detail.AcStockID}; UOM ID {detail.AcStockUOMID}. Quantity: {detail.ItemQuantity:n4}. Match Document Type: {detail.MatchType}; Match Document Number {detail.MatchDocumentNo}";
                        return prepareDetail;
                    }
                }
            }

            // Create new AcCusCreditNoteD record
            var creditNoteDetail = new AcCusCreditNoteD
            {
                AcCusCreditNoteDID = Guid.NewGuid().ToString(),
                AcCusCreditNoteMID = CreditNoteId,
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
                // GST properties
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
                // Account settings
                AccountNoItem = detail.AccountNo ?? accountNoItem,
                AccountNoGST = companySettings.AccountNoGSTOutputControl,
                AcAccountDepartmentID = companySettings.AcAccountDepartmentID,
                AcAccountJobID = companySettings.AcAccountJobID,
                AcTariffID = "",
                // Stock identification
                StockBarcode = detail.StockBarcode ?? stockInfo?.StockBarcode ?? "",
                // E-Invoice item properties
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

            // Each line gets a new GUID, so replaced lines never keep their previous IDs. ItemNo
            // takes the counter before it increments and ItemDisplaySeq after, so the first line
            // gets ItemNo 1 and ItemDisplaySeq 2. The account number comes from the request's
            // AccountNo, then the stock account, then the company account. The E-Invoice
            // description keeps the first 300 characters of ItemRemark1, and the measurement keeps
            // the first 5 of the UOM ID.
            prepareDetail.CusCreditNoteDetails.Add(creditNoteDetail);
        }

        // EInvoiceItemSubTotal is unit price times quantity, for example 12.50 × 4 = 50.00, while
        // EInvoiceItemTotalExcludingTax is the line's ItemTotalPrice. The input, with-GST and
        // without-GST unit prices are all set to the same request unit price. The full list is
        // returned when every line passed.
        return prepareDetail;
    }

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
        catch (Exception ex)
        {
            throw new Exception($"Failed to insert detail record. Error: {ex.Message}");
        }
    }

    /// <summary>
    /// Runs the posting procedure for the credit note inside the open transaction. Returns null on
    /// success, or a message naming the document on failure. The procedure's effects last only if
    /// Handle reaches its commit.
    /// </summary>
    private async Task<string?> PostDocument(SqlConnection connection, SqlTransaction transaction, string documentNumber)
    {
        try
        {
            await connection.ExecuteAsync("EXEC dbo.pfPostCusCreditNote @DocumentNumber", 
                new { DocumentNumber = documentNumber }, transaction);
            return null;
        }
        catch (Exception ex)
        {
            return $"Document failed to post. Document Number: {documentNumber}. Error: {ex.Message}";
        }
    }

    /// <summary>
    /// Reads the header and its lines back through the same transaction, so uncommitted changes are
    /// visible.
    /// </summary>
    private async Task<UpdateCreditNote> GetUpdatedOrder(SqlConnection connection, SqlTransaction transaction, string CreditNoteId)
    {
        var queryMaster = "SELECT * FROM AcCusCreditNoteM WHERE AcCusCreditNoteMID = @AcCusCreditNoteMID";
        // Dapper maps the SELECT * columns onto the request model types by column name. A missing
        // header gives a null DocumentHeader.
        var masterRecord = await connection.QueryFirstOrDefaultAsync<CreditNoteHeader?>(queryMaster, new { AcCusCreditNoteMID = CreditNoteId }, transaction);

        var queryDetail = "SELECT * FROM AcCusCreditNoteD WHERE AcCusCreditNoteMID = @AcCusCreditNoteMID ORDER BY ItemNo";
        // Lines come back ordered by ItemNo, which is the request order assigned in
        // PrepareDetailRecords. No rows gives an empty list.
        var detailRecords = await connection.QueryAsync<CreditNoteDetail>(queryDetail, new { AcCusCreditNoteMID = CreditNoteId }, transaction);

        return new UpdateCreditNote
        {
            DocumentHeader = masterRecord,
            DocumentDetails = detailRecords.ToList()
        };
    }
}
