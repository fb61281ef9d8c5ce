/*
 * Updates an existing customer sales order in a tenant's own SQL Server database, whose connection
 * string comes from a configuration row found through the application DbContext. Handle opens one
 * SqlConnection and one SqlTransaction and passes both to each step in turn: ValidateRequest, then
 * UpdateSalesOrder, which rewrites the master row and replaces every detail row, then
 * PostDocument, and only then commits. After the commit, GetUpdatedOrder reads the saved master
 * and detail rows back on the same connection to build the response. Any failure before the commit
 * rolls the transaction back and is returned as a BadRequest envelope carrying the exception
 * message.
 */
using MediatR;
using Microsoft.Data.SqlClient;
using System.Transactions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Helpers;
using Dapper;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.SalesOrder;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Commands.UpdateSalesOrder;

public class UpdateSalesOrderCommandHandler : IRequestHandler<UpdateSalesOrderCommand, Envelope<UpdateSalesOrderResponse>>
{
    /// <summary>
    /// In the shown code this context is used only to look up the tenant's configuration row; all
    /// sales-order reads and writes go through Dapper on a separate SqlConnection.
    /// </summary>
    private readonly IApplicationDbContext _dbContext;
    private readonly DapperHelper _dapperHelper;
    
    public UpdateSalesOrderCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
    {
        _dbContext = dbContext;
        _dapperHelper = dapperHelper;
    }

    /// <summary>
    /// Returns BadRequest for an unknown tenant and configuration pair or for any exception, and
    /// returns Ok only once the transaction has committed.
    /// </summary>
    public async Task<Envelope<UpdateSalesOrderResponse>> Handle(UpdateSalesOrderCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var response = new UpdateSalesOrderResponse();

            // Get database configuration
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() &&
                           dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                .FirstOrDefaultAsync(cancellationToken);

            // Both IDs are compared as upper-cased strings, so the match ignores case. No matching
            // row, whether from a wrong tenant or a configuration owned by another tenant, ends
            // the request here before any connection is opened.
            if (galsaroConfig == null)
            {
                return Envelope<UpdateSalesOrderResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }

            // Update sales order in a transaction
            if (OperatingSystem.IsWindows())
            TransactionManager.ImplicitDistributedTransactions = true;
            
            // The stored connection string is passed through EncryptionService.DecodeFromBase64
            // before use, and every later query in this request runs on this one connection. The
            // flag set just above is a process-wide System.Transactions setting that is supported
            // only on Windows, which is why it sits behind the OS check.
            using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                conn.Open();
                
                // Validation reads, the master update, the detail delete and inserts, and the
                // posting procedure all share this transaction. A failure in any of these steps
                // therefore leaves the order as it was before the request.
                using (var transaction = conn.BeginTransaction())
                {
                    // committed marks the point after which rollback is no longer possible. The
                    // catch block below uses it to tell a failed update apart from a failure while
                    // building the response.
                    bool committed = false;
                    try
                    {
                        // Validation
                        await ValidateRequest(conn, transaction, request);
                        
                        // Update sales order master and details
                        await UpdateSalesOrder(conn, transaction, request);
                        
                        // Post the document
                        await PostDocument(conn, transaction, request.SalesOrderHeader.AcCusSalesOrderMID);
                        
                        // The commit comes after PostDocument, so the posting procedure's changes
                        // are committed or rolled back together with the rewritten master and
                        // detail rows.
                        await transaction.CommitAsync();
                        committed = true;

                        // Get updated order for response
                        var UpdatedOrder = await GetUpdatedOrder(conn, request.SalesOrderHeader.AcCusSalesOrderMID);

                        // The response Id echoes the request's master ID, and SalesOrder holds the
                        // rows as read back after the commit rather than the request data.
                        response.ApiResult.Id = request.SalesOrderHeader.AcCusSalesOrderMID;
                        response.ApiResult.SuccessMessage = "Sales order Updated successfully!";
                        response.SalesOrder = UpdatedOrder;

                        return Envelope<UpdateSalesOrderResponse>.Result.Ok(response);
                    }
                    catch (Exception)
                    {
                        // An exception after the commit can only come from reading the order back
                        // or filling the response. The update therefore stands, and Ok is returned
                        // with SalesOrder left unset.
                        if (committed)
                        {
                            response.ApiResult.Id = request.SalesOrderHeader.AcCusSalesOrderMID;
                            response.ApiResult.SuccessMessage = "Sales order Updated successfully!";
                            return Envelope<UpdateSalesOrderResponse>.Result.Ok(response);
                        }
                        // Rollback runs for any failure in validation, update or posting.
                        // Rethrowing hands the exception to the outer catch, which turns its
                        // message into the BadRequest text.
                        await transaction.RollbackAsync();
                        throw;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            var response = new UpdateSalesOrderResponse();
            response.ApiResult.ErrorMessage = ex.Message;
            // Exceptions from the configuration lookup, opening the connection, validation (the
            // joined error list), the wrapped update and post messages, and raw SQL errors from
            // detail inserts all end here as a BadRequest carrying the exception's Message.
            return Envelope<UpdateSalesOrderResponse>.Result.BadRequest(ex.Message, false);
        }
    }

    /// <summary>
    /// Checks inside the transaction that the order, location, customer, the optional salesman and
    /// each stock/UOM pair exist. It collects every failure instead of stopping at the first one.
    /// For example, an unknown location plus an unknown customer produce one exception whose
    /// message is the two texts joined by "; ". Nothing is written here, so a failure leaves
    /// nothing to undo.
    /// </summary>
    private async Task ValidateRequest(SqlConnection connection, SqlTransaction transaction, UpdateSalesOrderCommand request)
    {
        var errors = new List<string>();

        // Validate sales order exists
        var existingOrder = await connection.QueryFirstOrDefaultAsync<int?>(
            "SELECT 1 FROM AcCusSalesOrderM WHERE AcCusSalesOrderMID = @AcCusSalesOrderMID",
            new { AcCusSalesOrderMID = request.SalesOrderHeader.AcCusSalesOrderMID }, transaction);

        // QueryFirstOrDefaultAsync<int?> returns null when SELECT 1 finds no row, so HasValue
        // means the row exists.
        if (!existingOrder.HasValue)
            errors.Add($"Record not exists. SalesOrder Number: {request.SalesOrderHeader.AcCusSalesOrderMID}");

        // Validate location
        var locationExists = await connection.QueryFirstOrDefaultAsync<int?>(
            "SELECT 1 FROM AcLocation WHERE AcLocationID = @AcLocationID",
            new { AcLocationID = request.SalesOrderHeader.AcLocationID }, transaction);

        if (!locationExists.HasValue)
            errors.Add($"Location not exists. Location ID: {request.SalesOrderHeader.AcLocationID}");

        // Validate customer
        var customerExists = await connection.QueryFirstOrDefaultAsync<int?>(
            "SELECT 1 FROM AcCustomer WHERE AcCustomerID = @AcCustomerID",
            new { AcCustomerID = request.SalesOrderHeader.AcCustomerID }, transaction);

        if (!customerExists.HasValue)
            errors.Add($"Customer not exists. Customer ID: {request.SalesOrderHeader.AcCustomerID}");

        // Validate salesman if provided
        if (!string.IsNullOrEmpty(request.SalesOrderHeader.AcSalesmanID))
        {
            // A null or empty salesman ID skips this check, and PrepareMasterRecord then uses the
            // customer's salesman instead.
            var salesmanExists = await connection.QueryFirstOrDefaultAsync<int?>(
                "SELECT 1 FROM AcSalesman WHERE AcSalesmanID = @AcSalesmanID",
                new { AcSalesmanID = request.SalesOrderHeader.AcSalesmanID }, transaction);

            if (!salesmanExists.HasValue)
                errors.Add($"Salesman not exists. Salesman ID: {request.SalesOrderHeader.AcSalesmanID}");
        }

        // Validate stock items
        foreach (var detail in request.SalesOrderDetails)
        {
            // A line missing either the stock ID or the UOM ID is not checked here and is still
            // inserted later with those values as given.
            if (!string.IsNullOrEmpty(detail.AcStockID) && !string.IsNullOrEmpty(detail.AcStockUOMID))
            {
                // This check matches the stock and UOM pair in any company. The later lookup in
                // PrepareDetailRecords adds the location's company, and when that finds no row it
                // falls back to company-level account numbers.
                var stockExists = await connection.QueryFirstOrDefaultAsync<int?>(
                    "SELECT 1 FROM Acvw_AcStockCompany WHERE AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID",
                    new { AcStockID = detail.AcStockID, AcStockUOMID = detail.AcStockUOMID }, transaction);

                if (!stockExists.HasValue)
                    errors.Add($"Stock not exists. Stock ID: {detail.AcStockID}; UOM ID: {detail.AcStockUOMID}");
            }
        }

        // Any collected error aborts the request; Handle's catch rolls back, and the joined text
        // becomes the BadRequest message.
        if (errors.Any())
            throw new Exception(string.Join("; ", errors));
    }

    /// <summary>
    /// Gathers the lookups the header and lines need, rewrites the master row, then replaces the
    /// detail lines wholesale. Queries run one after another because a SqlConnection carries one
    /// active command at a time unless its connection string enables MARS. Detail records,
    /// including their per-line stock queries, are prepared before the old lines are deleted. The
    /// delete and inserts sit in the caller's transaction, so a failed insert leaves the previous
    /// lines in place after rollback.
    /// </summary>
    private async Task UpdateSalesOrder(SqlConnection connection, SqlTransaction transaction, UpdateSalesOrderCommand request)
    {
        // Get company from location
        var companyId = await connection.QueryFirstOrDefaultAsync<string>(
            "SELECT AcCompanyID FROM AcLocation WHERE AcLocationID = @AcLocationID",
            new { AcLocationID = request.SalesOrderHeader.AcLocationID }, transaction);

        // Get company settings using AcCompanySystemSetting table
        var companySettingsQuery = @"
            SELECT AcCompanyID, AccountNoTradeDebtorControl, AccountNoSales, AccountNoSalesReturn, 
                   AccountNoSalesTax, AccountNoSalesDiscount, AccountNoGSTOutputControl, AcAccountDepartmentID, AcAccountJobID 
            FROM AcCompanySystemSetting WHERE AcCompanyID = @AcCompanyID";

        // Get customer info
        var customerSettingsQuery = @"
            SELECT AcCustomerID as CustomerID,        -- Map AcCustomerID → CustomerID
                   AcTermID as TermID,                -- Map AcTermID → TermID  
                   AcSalesmanID,                      -- This matches already
                   AcCurrencyID as CurrencyID         -- Map AcCurrencyID → CurrencyID
            FROM AcCustomer WHERE AcCustomerID = @AcCustomerID";

        // Execute queries SEQUENTIALLY
        var customerSettings = await connection.QueryFirstOrDefaultAsync<CustomerInfo>(
            customerSettingsQuery, new { AcCustomerID = request.SalesOrderHeader.AcCustomerID }, transaction);

        // The company comes from the order's location, which ValidateRequest has confirmed exists.
        // If no AcCompanySystemSetting row matches, companySettings is null, the null-forgiving
        // accesses in PrepareMasterRecord throw, and the update is rolled back.
        var companySettings = await connection.QueryFirstOrDefaultAsync<CompanySystemSetting>(
            companySettingsQuery, new { AcCompanyID = companyId }, transaction);

        // Prepare master record
        var masterRecord = PrepareMasterRecord(request.SalesOrderHeader, request.SalesOrderDetails, companySettings, customerSettings, companyId);

        // Update master record
        await UpdateMasterRecord(connection, transaction, masterRecord);

        // Prepare detail records
        var detailRecords = await PrepareDetailRecords(connection, transaction, request.SalesOrderDetails, request.SalesOrderHeader.AcCusSalesOrderMID, companyId, companySettings, request.SalesOrderHeader.CreateBy);

        // Delete existing detail records
        await connection.ExecuteAsync(
            "DELETE FROM AcCusSalesOrderD WHERE AcCusSalesOrderMID = @AcCusSalesOrderMID",
            new { AcCusSalesOrderMID = request.SalesOrderHeader.AcCusSalesOrderMID }, transaction);

        // Insert new detail records
        foreach (var detail in detailRecords)
        {
            // Each line is inserted with its own command, and each new line gets a fresh GUID, so
            // line IDs change on every update.
            await InsertDetailRecord(connection, transaction, detail);
        }
    }

    /// <summary>
    /// Builds the anonymous parameter object for UpdateMasterRecord. Document totals are sums over
    /// the request lines: lines with ItemTotalPrice 10 and 15 give 25 for DocumentItemTotalPrice,
    /// DocumentNetAmount and DocumentFinalAmount, and an empty list gives 0 throughout. Currency
    /// and term fall back to the customer's values only when the header value is null, while the
    /// salesman also falls back when it is an empty string. Timestamps are UTC shifted by eight
    /// hours, and document dates keep only the date part.
    /// </summary>
    private object PrepareMasterRecord(SalesOrderHeader docHeader, List<SalesOrderDetail> docDetails,
        CompanySystemSetting? companySettings, CustomerInfo? customerSettings, string? companyId)
    {
        var totalGross = docDetails.Sum(x => x.ItemUnitPrice * x.ItemQuantity);
        var totalDiscount = docDetails.Sum(x => x.ItemDiscountAmount);
        var totalPrice = docDetails.Sum(x => x.ItemTotalPrice);

        // The request header is changed in place so the ship-to fields below read from an Address
        // object. Any of its properties left null becomes an empty string.
        if (docHeader.AddressInfo == null)
        {
            docHeader.AddressInfo = new Address();
        }

        // Properties not named in the UPDATE statement, such as CreateBy, CreateDate, IsClosed and
        // Stamp, are carried in this object but are not written by UpdateMasterRecord.
        return new
        {
            AcAccountDepartmentID = companySettings!.AcAccountDepartmentID,
            AcAccountJobID = companySettings.AcAccountJobID,
            AcCompanyID = companyId,
            AccountNoDiscount = companySettings.AccountNoSalesDiscount,
            AccountNoTax = companySettings.AccountNoSalesTax,
            AccountNoTrade = companySettings.AccountNoTradeDebtorControl,
            AcDocumentChannelID = "",
            AcCurrencyID = docHeader.AcCurrencyID ?? customerSettings!.CurrencyInfo.CurrencyID,
            AcCusSalesOrderMID = docHeader.AcCusSalesOrderMID,
            AcCustomerID = docHeader.AcCustomerID,
            AcLocationID = docHeader.AcLocationID,
            AcSalesmanID = !string.IsNullOrEmpty(docHeader.AcSalesmanID) ? docHeader.AcSalesmanID : customerSettings!.AcSalesmanID,
            AcTermID = docHeader.AcTermID ?? customerSettings!.TermInfo.ID,
            CreateBy = docHeader.CreateBy,
            CreateDate = DateTime.UtcNow.AddHours(8),
            CurrencyRate = docHeader.CurrencyRate,
            DocumentItemGrossTotal = docDetails.Sum(x => x.ItemGrossTotal),
            DocumentItemDiscountTotal = docDetails.Sum(x => x.ItemDiscountAmount),
            DocumentItemTotalPrice = docDetails.Sum(x => x.ItemTotalPrice),
            DocumentDiscountAmount = docDetails.Sum(x => x.ItemDiscountAmount),
            DocumentNetAmount = docDetails.Sum(x => x.ItemTotalPrice),
            DocumentFinalAmount = docDetails.Sum(x => x.ItemTotalPrice),
            DocumentCentBalance = docHeader.DocumentCentBalance,
            DocumentDate = docHeader.DocumentDate.Date,
            DeliveryDate = docHeader.DeliveryDate.Date,
            DocumentGSTAmount = docDetails.Sum(x => x.ItemDiscountAmount),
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
            DocumentRemark = docHeader.DocumentRemark ?? "",
            DocumentYourReference = docHeader.DocumentYourReference ?? "",
            EditBy = docHeader.CreateBy,
            EditDate = DateTime.UtcNow.AddHours(8),
            IsCancelled = "",
            IsPostToGL = "",
            IsPostToOther = "",
            IsPrinted = "",
            IsSubContractor = "",
            IsClosed = "N",
            IsTransferred = "N",
            IsEnableGST = docHeader.IsEnableGST,
            IsEnableSLT = docHeader.IsEnableSLT,
            IsEnableSVT = docHeader.IsEnableSVT,
            IsRoundCent = docHeader.IsRoundCent,
            RefDocumentMID = "",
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
            StampFlag = "",
            UploadLogKey = "",
            UploadRefKey = "",
            Stamp = 0
        };
    }

    /// <summary>
    /// Sets the listed columns on the master row matched by AcCusSalesOrderMID, whose existence
    /// ValidateRequest has already checked. A database error is replaced by a new exception
    /// prefixed "Failed to update master record", so only the inner message survives, not its stack
    /// or type.
    /// </summary>
    private async Task UpdateMasterRecord(SqlConnection connection, SqlTransaction transaction, object masterRecord)
    {
        try
        {
            var sql = @"
            UPDATE AcCusSalesOrderM SET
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
                ShipToAttention = @ShipToAttention 
            WHERE AcCusSalesOrderMID = @AcCusSalesOrderMID";
            
            await connection.ExecuteAsync(sql, masterRecord, transaction);
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to update master record. Error: {ex.Message}");
        }
    }

    /// <summary>
    /// Turns each request line into an AcCusSalesOrderD row, looking up the stock's barcode and
    /// account numbers per line for the location's company. A line's account is its own AccountNo
    /// if set. Otherwise it is the stock's sales account, or its sales-return account when the
    /// quantity is negative, and otherwise the matching company-wide setting. For example, quantity
    /// -2 with a blank stock return account becomes NULL through NULLIF and resolves to
    /// companySettings.AccountNoSalesReturn. A quantity of 0 takes the sales branch.
    /// </summary>
    private async Task<List<AcCusSalesOrderD>> PrepareDetailRecords(SqlConnection connection, SqlTransaction transaction,
        List<SalesOrderDetail> docDetails, string? salesOrderId, string? companyId, CompanySystemSetting? companySettings,string? CreateBy)
    {
        var detailRecords = new List<AcCusSalesOrderD>();
        var itemNo = 1;

        foreach (var detail in docDetails)
        {
            // Get stock info and account numbers
            var stockInfo = await connection.QueryFirstOrDefaultAsync(
                @"SELECT AcStockID, AcStockUOMID, StockBarcode, NULLIF(AccountNoSales,'') AS AccountNoSales, NULLIF(AccountNoSalesReturn,'') AS AccountNoSalesReturn 
                  FROM Acvw_AcStockCompany 
                  WHERE AcCompanyID = @AcCompanyID AND AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID",
                new { AcCompanyID = companyId, detail.AcStockID, detail.AcStockUOMID }, transaction);

            // Determine account number
            var accountNoItem = detail.ItemQuantity < 0
                ? stockInfo?.AccountNoSalesReturn ?? companySettings!.AccountNoSalesReturn
                : stockInfo?.AccountNoSales ?? companySettings!.AccountNoSales;

            // The request unit price is copied unchanged into the input, with-GST and without-GST
            // unit price columns. The GST account, department and job come from the company
            // settings. The barcode falls back from the request line to the stock row, then to an
            // empty string.
            var  detailRecord = new AcCusSalesOrderD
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
                CreateDate = DateTime.Now,
                EditBy = CreateBy,
                EditDate = DateTime.Now,
                Stamp = 0,
                AcTaxID = detail.AcTaxID,
                ItemIsGSTInclusive = detail.ItemIsGSTInclusive,
                ItemIsCapitalGoods = "N",
                ItemGSTPercent =  (decimal)detail.TaxPercent,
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
                AccountNoGST = companySettings!.AccountNoGSTOutputControl,
                AcAccountDepartmentID = companySettings.AcAccountDepartmentID,
                AcAccountJobID = companySettings.AcAccountJobID,
                AcTariffID = "",
                StockBarcode = detail.StockBarcode ?? stockInfo?.StockBarcode ?? "",
                ItemRemark3 = ""
            };

            detailRecords.Add(detailRecord);
        }

        return detailRecords;
    }

    /// <summary>
    /// Dapper reads the parameters by name from the record object, so renaming a property on the
    /// detail type means renaming the matching name in the VALUES list. Insert failures are not
    /// wrapped, so the raw SQL error message reaches the response.
    /// </summary>
    private async Task InsertDetailRecord(SqlConnection connection, SqlTransaction transaction, object detailRecord)
    {
        var sql = @"
            INSERT INTO AcCusSalesOrderD (
                AcCusSalesOrderDID, AcCusSalesOrderMID, ItemNo, ItemDisplaySeq, AcCompanyID, AcStockID, AcStockUOMID,
                ItemUnitPrice, ItemQuantity, ItemGrossTotal, ItemDiscountType, ItemDiscountAmount, ItemTotalPrice,
                ItemCurrencyRate, ItemLocalGrossTotal, ItemLocalDiscountAmount, ItemLocalTotalPrice, ItemRemark1, ItemRemark2,
                MatchIsActive, MatchType, MatchDocumentNo, MatchItemNo,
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
                @MatchIsActive, @MatchType, @MatchDocumentNo, @MatchItemNo,
                @AcTaxID, @ItemIsGSTInclusive, @ItemIsCapitalGoods, @ItemGSTPercent, @ItemUnitPriceInput, @ItemUnitPriceWithGST,
                @ItemUnitPriceWithoutGST, @ItemGrossTotalWithGST, @ItemGrossTotalWithoutGST, @ItemDiscountAmountWithGST,
                @ItemDiscountAmountWithoutGST, @ItemTotalPriceWithGST, @ItemTotalPriceWithoutGST, @ItemGSTAmount, @ItemLocalGSTAmount,
                @ItemLocalGrossTotalWithGST, @ItemLocalGrossTotalWithoutGST, @ItemLocalDiscountAmountWithGST,
                @ItemLocalDiscountAmountWithoutGST, @ItemLocalTotalPriceWithGST, @ItemLocalTotalPriceWithoutGST,
                @AccountNoItem, @AccountNoGST, @AcAccountDepartmentID, @AcAccountJobID, @AcDocumentChannelID,
                @AcDocumentChannelStoreID, @AcDocumentChannelOrderID, @AcDocumentChannelOrderItemID, @AcTariffID,
                @StockBarcode, @ItemRemark3
            )";
                
        await connection.ExecuteAsync(sql, detailRecord, transaction);
    }

    /// <summary>
    /// Runs the posting stored procedure for the order inside the same transaction, allowing up to
    /// 600 seconds so that a long post is not cut off by the default command timeout. Its effects
    /// commit or roll back together with the update, and failures are rethrown with the document
    /// number in the message.
    /// </summary>
    private async Task PostDocument(SqlConnection connection, SqlTransaction transaction, string documentNumber)
    {
        try
        {
            await connection.ExecuteAsync(
            "EXEC dbo.pfPostCusSalesOrder @DocumentNumber",
            new { DocumentNumber = documentNumber },
            transaction,
            commandTimeout: 600);
        }
        catch (Exception ex)
        {
            throw new Exception($"Document failed to post. Document Number: {documentNumber}. Error: {ex.Message}");
        }
    }

    /// <summary>
    /// Reads the master row and its lines after the commit, which is why no transaction is passed.
    /// Lines are ordered by ItemNo, and columns are mapped by name onto the request-side
    /// SalesOrderHeader and SalesOrderDetail types. A missing master row leaves DocumentHeader
    /// null.
    /// </summary>
    private async Task<UpdateSalesOrder> GetUpdatedOrder(SqlConnection connection, string? salesOrderId)
    {
        var queryMaster = @"SELECT * FROM AcCusSalesOrderM WHERE AcCusSalesOrderMID = @AcCusSalesOrderMID";
        var masterRecord = await connection.QueryFirstOrDefaultAsync<SalesOrderHeader>(queryMaster, new { AcCusSalesOrderMID = salesOrderId });

        var queryDetail = @"SELECT * FROM AcCusSalesOrderD WHERE AcCusSalesOrderMID = @AcCusSalesOrderMID ORDER BY ItemNo";
        var detailRecords = await connection.QueryAsync<SalesOrderDetail>(queryDetail, new { AcCusSalesOrderMID = salesOrderId });

        return new UpdateSalesOrder
        {
            DocumentHeader = masterRecord,
            DocumentDetails = detailRecords.ToList()
        };
    }
}
