/*
 * Fetches one e-invoice document from an external database picked by a configuration record, and
 * returns it as JSON text plus an encrypted copy of the same JSON. Handle first checks API access
 * and the configuration ID, then loads the configuration through _dbContext and opens a
 * SqlConnection inside a TransactionScope. It reads the remote system version to decide whether
 * cash-sales tables may be searched, finds which source holds the document number, then reads one
 * master row set and its detail rows. MapMasterFromReader fills a single shared EInvoiceTransM and
 * MapDetailFromReader builds one EInvoiceTransD per row; both read columns by name, so every query
 * feeding them must project the same aliases.
 */
using JalreTro.AppResources;
using Azure.Core;
using Dapper;
using MediatR;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Text.Json;
using static Dapper.SqlMapper;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.Extensions.Configuration;
using System.Net.Http.Headers;
using Microsoft.Data.SqlClient;
using System.Transactions;
using System.Net;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetEinvoiceData
{
    /// <summary>
    /// MediatR handler for GetEinvoiceDataQuery. Every outcome, success or failure, comes back
    /// wrapped in an Envelope of GetEinvoiceDataResponse rather than as an exception for the
    /// expected failure cases (blocked access, bad configuration ID, unknown document number,
    /// missing master or detail rows).
    /// </summary>
    public class GetEinvoiceDataQueryHandler : IRequestHandler<GetEinvoiceDataQuery, Envelope<GetEinvoiceDataResponse>>
    {
        /// <summary>
        /// Local application database. It is used only to build the ValidatorHelper and to look up
        /// the configuration row that holds the external connection string; the invoice data itself
        /// is read over a separate SqlConnection.
        /// </summary>
        private readonly IApplicationDbContext _dbContext;

        /// <summary>
        /// The context arrives through constructor injection and is kept for the lifetime of the
        /// handler instance.
        /// </summary>
        public GetEinvoiceDataQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        /// <summary>
        /// Runs in a fixed order: access check, field validation, configuration lookup, version
        /// probe, source lookup, master read, detail read, then serialization. Each later step
        /// depends on the earlier one, for example the source lookup result decides which pair of
        /// master and detail queries runs, and on the cash-sales path the detail query needs the
        /// master ID generated after the master read.
        /// </summary>
        public async Task<Envelope<GetEinvoiceDataResponse>> Handle(GetEinvoiceDataQuery request, CancellationToken cancellationToken)
        {
            // One helper instance serves both the access check and the field validations below,
            // and it is built over the same context this handler holds.
            ValidatorHelper validatorHelper = new ValidatorHelper(_dbContext);

            // The access check runs before any field validation, so a blocked configuration is
            // reported as blocked even if its ID would also fail validation.
            bool isApiAccessAllowed = await validatorHelper.ValidateApiAccessAvailability(request.AcGalsaroConfigurationID, cancellationToken);

            // A blocked configuration returns a server-error envelope with the APIAccessBlocked
            // resource message and touches neither the external database nor the validation
            // dictionary.
            if (!isApiAccessAllowed)
                return Envelope<GetEinvoiceDataResponse>.Result.ServerError(Resource.APIError_APIAccessBlocked);

            // Each entry maps a field name to a deferred validator and the message to use when it
            // fails. The lambdas capture request and cancellationToken, so nothing runs until
            // Validate invokes them. More checks can be added as further entries with their own
            // keys.
            var validations = new Dictionary<string, (Func<Task<bool>> Validator, string ErrorMessage)>()
            {
                { "AcGalsaroConfigurationID", (() => validatorHelper.ValidateGalsaroConfigurationID(request.AcGalsaroConfigurationID, cancellationToken), Resource.ValidationError_InvalidGalsaroConfigID) },
            };

            // The result is treated below as a map from field name to error message: it is passed
            // to CheckValidationErrors and later has a DocumentNumber entry added to it.
            var validationErrors = await validatorHelper.Validate(validations);

            // CheckValidationErrors returns true only when there is at least one error, so the
            // negation means the database work proceeds only when validation produced no errors;
            // otherwise the else branch at the end returns them as 422.
            if (!CheckValidationErrors(validationErrors))
            {
                // ImplicitDistributedTransactions is a Windows-only setting in
                // System.Transactions, so the OS check keeps the assignment from running on other
                // platforms. On Windows it allows the ambient transaction to be promoted to a
                // distributed one if a second durable resource joins it.
                if (OperatingSystem.IsWindows())
                TransactionManager.ImplicitDistributedTransactions = true;

                // Looks up the configuration row by the already validated ID. Its GalsaroConStr
                // value supplies the external connection string used a few lines below.
                var galsaroConfig = _dbContext.AcGalsaroConfigurations.FirstOrDefault<AcGalsaroConfigurations>(x => x.ID == request.AcGalsaroConfigurationID);

                // The master object is created once and filled in place by MapMasterFromReader, so
                // on either path it ends up holding the values of the last master row read.
                var transactionM = new EInvoiceTransM();
                // Collects detail rows from whichever detail query runs; it is attached to the
                // master just before serialization.
                var transactionDList = new List<EInvoiceTransD>();
                var response = new GetEinvoiceDataResponse();

                // Everything that touches the external database runs inside this scope with
                // ReadCommitted isolation. The one-minute Timeout bounds the whole transaction,
                // which is shorter than the 300-second timeouts set on the individual commands
                // below. Async flow is enabled so the ambient transaction follows the method
                // across await continuations.
                using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = TimeSpan.FromMinutes(1)
                }, TransactionScopeAsyncFlowOption.Enabled))
                {
                    // The stored connection string is passed through
                    // EncryptionService.DecodeFromBase64 before use. A connection opened inside
                    // the scope enlists in its ambient transaction unless its connection string
                    // turns enlistment off.
                    using (var con = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                    {
                        con.Open();

                        // Defaults to false, so the cash-sales tables are searched only when the
                        // version probe below positively succeeds.
                        bool isCashSalesSupported = false;

                        // The whole version probe sits in one try block; any exception from the
                        // query, the conversion or the parse leaves the flag false instead of
                        // failing the request.
                        try
                        {
                            // Reads the first SystemVersion value from AcSystem as a single
                            // scalar.
                            using (var cmdVer = new SqlCommand("SELECT TOP 1 SystemVersion FROM AcSystem", con))
                            {
                                // This probe has its own 30-second command timeout, separate from
                                // the 300 seconds used for the data queries.
                                cmdVer.CommandTimeout = 30;
                                var systemVerObj = cmdVer.ExecuteScalar();
                                // ExecuteScalar yields null when AcSystem has no rows, and a NULL
                                // column arrives as DBNull whose text is empty, so both cases end
                                // up as an empty string and skip the parse.
                                string galsaroSystemVersion = systemVerObj?.ToString()?.Trim() ?? string.Empty;

                                if (!string.IsNullOrEmpty(galsaroSystemVersion))
                                {
                                    // Only the text before the first space is parsed. For example
                                    // "2025.4.1 SP2" gives "2025.4.1", while a value with leading
                                    // spaces still works because empty entries are dropped.
                                    string firstToken = galsaroSystemVersion.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

                                    // Version.TryParse needs dotted numeric parts, so a token such
                                    // as "v2025.4" or a single number like "2025" fails the parse
                                    // and the flag stays false.
                                    if (!string.IsNullOrEmpty(firstToken) && Version.TryParse(firstToken, out var currentVer))
                                    {
                                        // Comparison is by Version ordering: "2025.4" equals this
                                        // minimum and "2025.4.1" is greater (an unset build part
                                        // sorts lower), so both enable cash sales, while
                                        // "2025.3.9" is smaller and does not.
                                        Version minSupported = new Version(2025, 4);

                                        if (currentVer >= minSupported)
                                        {
                                            isCashSalesSupported = true;
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                            isCashSalesSupported = false;
                        }


                        // The supported-version query looks for the number both in
                        // AcEInvoiceTransactionM with at least one detail row and in AcCSM,
                        // returning the literal 'TRANS' or 'CSM'. The older-version query only
                        // ever returns 'TRANS'. Because of the inner join, a master row with no
                        // detail rows is not found at all and is reported as an invalid document
                        // number.
                        string sqlDocNo = isCashSalesSupported
                        ? @"
                        SELECT TOP 1 Source
                        FROM (
                            SELECT 'TRANS' AS Source
                            FROM AcEInvoiceTransactionM a
                            INNER JOIN AcEInvoiceTransactionD b ON b.AcEInvoiceTransactionMID = a.AcEInvoiceTransactionMID
                            WHERE a.DocumentNumber = @DocNo

                            UNION ALL

                            SELECT 'CSM' AS Source
                            FROM AcCSM c
                            WHERE c.DocumentNo = @DocNo
                        ) x"
                        : @"
                        SELECT TOP 1 'TRANS' AS Source
                        FROM AcEInvoiceTransactionM a
                        INNER JOIN AcEInvoiceTransactionD b ON b.AcEInvoiceTransactionMID = a.AcEInvoiceTransactionMID
                        WHERE a.DocumentNumber = @DocNo";

                        // The document number goes in as a parameter on this and every later
                        // query, never concatenated into the SQL text.
                        var cmdDocNo = new SqlCommand(sqlDocNo, con);
                        cmdDocNo.CommandTimeout = 300;
                        cmdDocNo.Parameters.AddWithValue("@DocNo", request.DocumentNumber);
                        // ExecuteScalar returns null when no row matches, which the
                        // null-conditional turns into a null source string.
                        var source = cmdDocNo.ExecuteScalar()?.ToString();

                        // Null, empty or whitespace all mean the number was found in neither
                        // searched table.
                        if (string.IsNullOrWhiteSpace(source))
                        {
                            // The error is added under the DocumentNumber key to the same map the
                            // validators produced, so callers see it in the same shape as a field
                            // validation failure.
                            validationErrors.Add("DocumentNumber", "Invalid Document Number.");
                            // Completing the scope before returning lets its disposal commit
                            // instead of rolling back; the same pattern repeats before every early
                            // return inside the scope.
                            tranScope.Complete();

                            // An unknown document number returns 422 UnprocessableEntity, whereas
                            // missing master or detail rows further down return a BadRequest
                            // envelope instead.
                            return Envelope<GetEinvoiceDataResponse>.Result.AddErrors(validationErrors, System.Net.HttpStatusCode.UnprocessableEntity);
                        }

                        // Only 'TRANS' takes this branch, compared without regard to case; the
                        // only other value the source query can return is 'CSM', which falls to
                        // the cash-sales branch.
                        if (string.Equals(source, "TRANS", StringComparison.OrdinalIgnoreCase))
                        {
                            // Reads the stored e-invoice master row together with the location
                            // description and document type description. The location join is an
                            // inner join, so a master whose AcLocationID has no AcLocation row
                            // yields no rows and ends in BadRequest; the document type join is a
                            // left join, so a missing type only leaves its description empty.
                            // Every column read by MapMasterFromReader must appear in this list.
                            string sqlTransM = @"SELECT a.AcEInvoiceTransactionMID, a.YearMonthID, a.AcCompanyID, a.AcLocationID, a.DocumentSource, a.DocumentType, a.DocumentDate, a.DocumentCardID, a.DocumentNumber, a.ReferenceNumber, a.IsEnableEInvoiceMYS, a.AcEInvoiceDocumentFlowID, a.AcEInvoiceDocumentStatusID, a.AcEInvoiceDocumentOverallStatusID, a.ConsolidatedEInvoiceEligibleSubmitDateFrom, a.ConsolidatedEInvoiceEligibleSubmitDateTo, a.ConsolidatedEInvoiceScheduledSubmitDate, a.EInvoiceEligibleSubmitDateFrom, a.EInvoiceEligibleSubmitDateTo, a.EInvoiceEligibleScheduledSubmitDate, a.EInvoiceEligibleRequestRejectDateFrom, a.EInvoiceEligibleRequestRejectDateTo, a.EInvoiceEligibleCancelDateFrom, a.EInvoiceEligibleCancelDateTo, a.IsConsolidatedEInvoice, a.EInvoiceDocumentNumber_Consolidated, a.EInvoiceVersion, a.AcEInvoiceDocumentTypeID, a.EInvoiceDocumentNumber, a.EInvoiceValidationUUID_Original, a.EInvoiceCancelReason, a.EInvoiceDate, a.EInvoiceDateTime, a.EInvoiceIssuerDigitalSignature, a.AcEInvoiceCurrencyID, a.EInvoiceCurrencyRate, a.AcEInvoiceBillingFrequencyID, a.EInvoiceBillingPeriodStartDate, a.EInvoiceBillingPeriodEndDate, a.AcEInvoiceItemTaxTypeID_Document, a.EInvoiceDocumentTaxAmountPerTaxType, a.EInvoiceDocumentTotalTaxableAmountPerTaxType, a.EInvoiceDocumentTaxExemptionDetails, a.EInvoiceDocumentAmountExemptedFromTax, a.EInvoiceTotalExcludingTax, a.EInvoiceTotalIncludingTax, a.EInvoiceTotalNetAmount, a.EInvoiceTotalDiscountValue, a.EInvoiceTotalFeeChargeAmount, a.EInvoiceTotalTaxAmount, a.EInvoiceTotalPayableAmount, a.EInvoiceRoundingAmount, a.AcEInvoicePaymentModeID, a.EInvoiceSupplierBankAccountNumber, a.EInvoicePaymentTerms, a.EInvoicePrePaymentAmount, a.EInvoicePrePaymentDate, a.EInvoicePrePaymentDateTime, a.EInvoicePrePaymentReferenceNumber, a.EInvoiceBillReferenceNumber, a.EInvoiceIsShippingRecipientApplicable, a.EInvoiceIsBillingSameAsShipping, a.EInvoiceShippingRecipientName, a.EInvoiceShippingRecipientAddressLine0, a.EInvoiceShippingRecipientAddressLine1, a.EInvoiceShippingRecipientAddressLine2, a.EInvoiceShippingRecipientAddressPostalZone, a.EInvoiceShippingRecipientAddressCityName, a.AcEInvoiceAddressStateID_ShippingRecipient, a.AcEInvoiceAddressCountryID_ShippingRecipient, a.EInvoiceShippingRecipientTIN, a.EInvoiceShippingRecipientRegNumber, a.EInvoiceShippingRecipientIsMalaysian, a.EInvoiceShippingRecipientRegType, a.EInvoiceShippingRecipientRegNumber_NRIC, a.EInvoiceShippingRecipientRegNumber_PASSPORT, a.EInvoiceShippingRecipientRegNumber_BRN, a.EInvoiceShippingRecipientRegNumber_ARMY, a.EInvoiceCustomsFormReferenceNumber, a.EInvoiceIncoterms, a.EInvoiceFreeTradeAgreement, a.EInvoiceAuthorisationNumberForCertifiedExporter, a.EInvoiceCustomsFormNo2ReferenceNumber, a.EInvoiceAdditionalDiscountAmount, a.EInvoiceAdditionalFeeAmount, a.EInvoiceOtherChargesIsEnabled, a.EInvoiceOtherChargesAmount, a.EInvoiceOtherChargesReason, a.EInvoiceSubmissionUUID, a.EInvoiceValidationUUID, a.EInvoiceValidationDateTime, a.EInvoiceValidationDate, a.EInvoiceValidationLink, a.EInvoiceRegName_Buyer, a.EInvoiceRegTIN_Buyer, a.EInvoiceRegNumber_Buyer, a.EInvoiceBuyerIsMalaysian, a.EInvoiceBuyerRegType, a.EInvoiceBuyerRegNumber_NRIC, a.EInvoiceBuyerRegNumber_PASSPORT, a.EInvoiceBuyerRegNumber_BRN, a.EInvoiceBuyerRegNumber_ARMY, a.EInvoiceRegSSTNumber_Buyer, a.EInvoiceRegEmail_Buyer, a.EInvoiceAddressLine0_Buyer, a.EInvoiceAddressLine1_Buyer, a.EInvoiceAddressLine2_Buyer, a.EInvoiceAddressPostalZone_Buyer, a.EInvoiceAddressCityName_Buyer, a.AcEInvoiceAddressStateID_Buyer, a.AcEInvoiceAddressCountryID_Buyer, a.EInvoiceRegContactNumber_Buyer, a.EInvoiceRegName_Supplier, a.EInvoiceRegTIN_Supplier, a.EInvoiceRegNumber_Supplier, a.EInvoiceSupplierIsMalaysian, a.EInvoiceSupplierRegType, a.EInvoiceSupplierRegNumber_NRIC, a.EInvoiceSupplierRegNumber_PASSPORT, a.EInvoiceSupplierRegNumber_BRN, a.EInvoiceSupplierRegNumber_ARMY, a.EInvoiceRegSSTNumber_Supplier, a.EInvoiceRegTourismTaxRegNumber_Supplier, a.EInvoiceRegEmail_Supplier, a.AcEInvoiceSupplierMSICID_Supplier, a.EInvoiceRegBusinessActivityDescription_Supplier, a.EInvoiceAddressLine0_Supplier, a.EInvoiceAddressLine1_Supplier, a.EInvoiceAddressLine2_Supplier, a.EInvoiceAddressPostalZone_Supplier, a.EInvoiceAddressCityName_Supplier, a.AcEInvoiceAddressStateID_Supplier, a.AcEInvoiceAddressCountryID_Supplier, a.EInvoiceRegContactNumber_Supplier, b.AcLocationDesc, c.AcEInvoiceDocumentTypeDesc FROM AcEInvoiceTransactionM a JOIN AcLocation b ON b.AcLocationID = a.AcLocationID LEFT JOIN AcEInvoiceDocumentType c ON c.AcEInvoiceDocumentTypeID = a.AcEInvoiceDocumentTypeID WHERE a.DocumentNumber = @DocNo";

                            var cmdTransM = new SqlCommand(sqlTransM, con);
                            cmdTransM.CommandTimeout = 300;
                            cmdTransM.Parameters.AddWithValue("@DocNo", request.DocumentNumber);

                            // The reader is disposed by the using block even when the early return
                            // inside it runs.
                            using (var reader = cmdTransM.ExecuteReader())
                            {
                                // HasRows separates the no-match case before reading; when several
                                // rows match, each one is mapped in turn and the last one wins,
                                // since the same master object is overwritten.
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        // Copies the current row into the shared master object
                                        // field by field.
                                        MapMasterFromReader(reader, transactionM);
                                    }
                                }
                                else
                                {
                                    // No master row here, after the source query found one, means
                                    // the location join removed it or the row changed in between;
                                    // the scope is still completed before returning the
                                    // master-specific BadRequest message.
                                    tranScope.Complete();
                                    return Envelope<GetEinvoiceDataResponse>.Result.BadRequest(Resource.ValidationError_FailedToGetDataFromGalsaRoAcEInvoiceTransactionM);
                                }
                                // Closing the reader is needed before the next command runs on the
                                // same connection, since one connection allows only one open
                                // reader at a time unless multiple active result sets are enabled.
                                reader.Close();
                            }

                            // Reads the stored detail rows through their master, keyed by the same
                            // document number, and left-joins AcCSD on document number and item
                            // number only to pick up PositionNo. When there is no matching AcCSD
                            // row, PositionNo comes back NULL and is mapped to 0. The column names
                            // match those read by MapDetailFromReader.
                            string sqlTransD = @"SELECT a.AcEInvoiceTransactionMID, b.AcEInvoiceTransactionDID, b.YearMonthID, b.AcCompanyID, b.AcLocationID, b.DocumentSource, b.DocumentType, b.DocumentDate, b.DocumentCardID, b.DocumentNumber, b.DocumentItemNo, b.ReferenceNumber, b.AcEInvoiceItemClassificationID, b.EInvoiceItemDescription, b.EInvoiceItemUnitPrice, b.AcEInvoiceItemTaxTypeID, b.EInvoiceItemTaxRate, b.EInvoiceItemTaxAmount, b.EInvoiceItemTaxExemptionDetails, b.EInvoiceItemAmountExemptedFromTax, b.EInvoiceItemSubTotal, b.EInvoiceItemTotalExcludingTax, b.EInvoiceItemQuantity, b.EInvoiceItemMeasurement, b.EInvoiceItemDiscountRate, b.EInvoiceItemDiscountAmount, b.EInvoiceItemFeeChargeRate, b.EInvoiceItemFeeChargeAmount, b.EInvoiceItemProductTariffCode, b.AcEInvoiceItemOriginCountryID, c.PositionNo FROM AcEInvoiceTransactionM a JOIN AcEInvoiceTransactionD b ON b.AcEInvoiceTransactionMID = a.AcEInvoiceTransactionMID LEFT JOIN AcCSD c ON c.DocumentNo = a.DocumentNumber and c.ItemNo = b.DocumentItemNo WHERE a.DocumentNumber = @DocNo";

                            var cmdTransD = new SqlCommand(sqlTransD, con);
                            cmdTransD.CommandTimeout = 300;
                            cmdTransD.Parameters.AddWithValue("@DocNo", request.DocumentNumber);

                            // Detail rows are read on the same connection after the master reader
                            // has been closed.
                            using (var reader = cmdTransD.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        // Each row becomes a new detail object, so rows are
                                        // appended in whatever order SQL Server returns them; this
                                        // query has no ORDER BY.
                                        transactionDList.Add(MapDetailFromReader(reader));
                                    }
                                }
                                else
                                {
                                    // A master with no detail rows yields the detail-specific
                                    // BadRequest message; in practice the source query's inner
                                    // join already excludes that case unless the rows changed
                                    // between the two queries.
                                    tranScope.Complete();
                                    return Envelope<GetEinvoiceDataResponse>.Result.BadRequest(Resource.ValidationError_FailedToGetDataFromGalsaRoAcEInvoiceTransactionD);
                                }
                                reader.Close();
                            }

                        }
                        else
                        {
                            // Builds a master row from cash-sales data with aliases that match the
                            // stored-transaction query, so MapMasterFromReader can read either
                            // result. Fixed literals supply DocumentSource 'AR' and DocumentType
                            // 'Cash Sales', AcCustomerID becomes DocumentCardID, and DocumentNo
                            // fills DocumentNumber, ReferenceNumber and temporarily the master ID.
                            // YearMonthID comes from the fiscal month whose date range contains
                            // the document date; when none does, the subquery gives NULL and the
                            // mapper stores 0.
                            string sqlCSM = @"
                        SELECT
                            a.DocumentNo AS AcEInvoiceTransactionMID,
                            (SELECT TOP 1 p.YearMonthID
                             FROM AcFiscalMonth p
                             WHERE a.DocumentDate BETWEEN p.FiscalMonthDateFrom AND p.FiscalMonthDateTo) AS YearMonthID,
                            a.AcCompanyID,
                            a.AcLocationID,
                            'AR' AS DocumentSource,
                            'Cash Sales' AS DocumentType,
                            a.DocumentDate,
                            a.AcCustomerID AS DocumentCardID,
                            a.DocumentNo AS DocumentNumber,
                            a.DocumentNo AS ReferenceNumber,

                            a.IsEnableEInvoiceMYS,
                            a.AcEInvoiceDocumentFlowID,
                            a.AcEInvoiceDocumentStatusID,
                            a.AcEInvoiceDocumentOverallStatusID,
                            a.ConsolidatedEInvoiceEligibleSubmitDateFrom,
                            a.ConsolidatedEInvoiceEligibleSubmitDateTo,
                            a.ConsolidatedEInvoiceScheduledSubmitDate,
                            a.EInvoiceEligibleSubmitDateFrom,
                            a.EInvoiceEligibleSubmitDateTo,
                            a.EInvoiceEligibleScheduledSubmitDate,
                            a.EInvoiceEligibleRequestRejectDateFrom,
                            a.EInvoiceEligibleRequestRejectDateTo,
                            a.EInvoiceEligibleCancelDateFrom,
                            a.EInvoiceEligibleCancelDateTo,
                            a.IsConsolidatedEInvoice,
                            a.EInvoiceDocumentNumber_Consolidated,
                            a.EInvoiceVersion,
                            a.AcEInvoiceDocumentTypeID,
                            a.EInvoiceDocumentNumber,
                            a.EInvoiceValidationUUID_Original,
                            a.EInvoiceCancelReason,
                            a.EInvoiceDate,
                            a.EInvoiceDateTime,
                            a.EInvoiceIssuerDigitalSignature,
                            a.AcEInvoiceCurrencyID,
                            a.EInvoiceCurrencyRate,
                            a.AcEInvoiceBillingFrequencyID,
                            a.EInvoiceBillingPeriodStartDate,
                            a.EInvoiceBillingPeriodEndDate,
                            a.AcEInvoiceItemTaxTypeID_Document,
                            a.EInvoiceDocumentTaxAmountPerTaxType,
                            a.EInvoiceDocumentTotalTaxableAmountPerTaxType,
                            a.EInvoiceDocumentTaxExemptionDetails,
                            a.EInvoiceDocumentAmountExemptedFromTax,
                            a.EInvoiceTotalExcludingTax,
                            a.EInvoiceTotalIncludingTax,
                            a.EInvoiceTotalNetAmount,
                            a.EInvoiceTotalDiscountValue,
                            a.EInvoiceTotalFeeChargeAmount,
                            a.EInvoiceTotalTaxAmount,
                            a.EInvoiceTotalPayableAmount,
                            a.EInvoiceRoundingAmount,
                            a.AcEInvoicePaymentModeID,
                            a.EInvoiceSupplierBankAccountNumber,
                            a.EInvoicePaymentTerms,
                            a.EInvoicePrePaymentAmount,
                            a.EInvoicePrePaymentDate,
                            a.EInvoicePrePaymentDateTime,
                            a.EInvoicePrePaymentReferenceNumber,
                            a.EInvoiceBillReferenceNumber,
                            a.EInvoiceIsShippingRecipientApplicable,
                            a.EInvoiceIsBillingSameAsShipping,
                            a.EInvoiceShippingRecipientName,
                            a.EInvoiceShippingRecipientAddressLine0,
                            a.EInvoiceShippingRecipientAddressLine1,
                            a.EInvoiceShippingRecipientAddressLine2,
                            a.EInvoiceShippingRecipientAddressPostalZone,
                            a.EInvoiceShippingRecipientAddressCityName,
                            a.AcEInvoiceAddressStateID_ShippingRecipient,
                            a.AcEInvoiceAddressCountryID_ShippingRecipient,
                            a.EInvoiceShippingRecipientTIN,
                            a.EInvoiceShippingRecipientRegNumber,
                            a.EInvoiceShippingRecipientIsMalaysian,
                            a.EInvoiceShippingRecipientRegType,
                            a.EInvoiceShippingRecipientRegNumber_NRIC,
                            a.EInvoiceShippingRecipientRegNumber_PASSPORT,
                            a.EInvoiceShippingRecipientRegNumber_BRN,
                            a.EInvoiceShippingRecipientRegNumber_ARMY,
                            a.EInvoiceCustomsFormReferenceNumber,
                            a.EInvoiceIncoterms,
                            a.EInvoiceFreeTradeAgreement,
                            a.EInvoiceAuthorisationNumberForCertifiedExporter,
                            a.EInvoiceCustomsFormNo2ReferenceNumber,
                            a.EInvoiceAdditionalDiscountAmount,
                            a.EInvoiceAdditionalFeeAmount,
                            a.EInvoiceOtherChargesIsEnabled,
                            a.EInvoiceOtherChargesAmount,
                            a.EInvoiceOtherChargesReason,
                            a.EInvoiceSubmissionUUID,
                            a.EInvoiceValidationUUID,
                            a.EInvoiceValidationDateTime,
                            a.EInvoiceValidationDate,
                            a.EInvoiceValidationLink,

                            a.EInvoiceRegName_Buyer,
                            a.EInvoiceRegTIN_Buyer,
                            a.EInvoiceRegNumber_Buyer,
                            a.EInvoiceBuyerIsMalaysian,
                            a.EInvoiceBuyerRegType,
                            a.EInvoiceBuyerRegNumber_NRIC,
                            a.EInvoiceBuyerRegNumber_PASSPORT,
                            a.EInvoiceBuyerRegNumber_BRN,
                            a.EInvoiceBuyerRegNumber_ARMY,
                            a.EInvoiceRegSSTNumber_Buyer,
                            a.EInvoiceRegEmail_Buyer,
                            a.EInvoiceAddressLine0_Buyer,
                            a.EInvoiceAddressLine1_Buyer,
                            a.EInvoiceAddressLine2_Buyer,
                            a.EInvoiceAddressPostalZone_Buyer,
                            a.EInvoiceAddressCityName_Buyer,
                            a.AcEInvoiceAddressStateID_Buyer,
                            a.AcEInvoiceAddressCountryID_Buyer,
                            a.EInvoiceRegContactNumber_Buyer,

                            a.EInvoiceRegName_Supplier,
                            a.EInvoiceRegTIN_Supplier,
                            a.EInvoiceRegNumber_Supplier,
                            a.EInvoiceSupplierIsMalaysian,
                            a.EInvoiceSupplierRegType,
                            a.EInvoiceSupplierRegNumber_NRIC,
                            a.EInvoiceSupplierRegNumber_PASSPORT,
                            a.EInvoiceSupplierRegNumber_BRN,
                            a.EInvoiceSupplierRegNumber_ARMY,
                            a.EInvoiceRegSSTNumber_Supplier,
                            a.EInvoiceRegTourismTaxRegNumber_Supplier,
                            a.EInvoiceRegEmail_Supplier,
                            a.AcEInvoiceSupplierMSICID_Supplier,
                            a.EInvoiceRegBusinessActivityDescription_Supplier,
                            a.EInvoiceAddressLine0_Supplier,
                            a.EInvoiceAddressLine1_Supplier,
                            a.EInvoiceAddressLine2_Supplier,
                            a.EInvoiceAddressPostalZone_Supplier,
                            a.EInvoiceAddressCityName_Supplier,
                            a.AcEInvoiceAddressStateID_Supplier,
                            a.AcEInvoiceAddressCountryID_Supplier,
                            a.EInvoiceRegContactNumber_Supplier,

                            b.AcLocationDesc,
                            c.AcEInvoiceDocumentTypeDesc
                        FROM AcCSM a
                        JOIN AcLocation b ON b.AcLocationID = a.AcLocationID
                        LEFT JOIN AcEInvoiceDocumentType c ON c.AcEInvoiceDocumentTypeID = a.AcEInvoiceDocumentTypeID
                        WHERE a.DocumentNo = @DocNo";

                            // Uses the same 300-second timeout and document number parameter as
                            // the stored-transaction path.
                            var cmdCSM = new SqlCommand(sqlCSM, con);
                            cmdCSM.CommandTimeout = 300;
                            cmdCSM.Parameters.AddWithValue("@DocNo", request.DocumentNumber);

                            // Same read pattern as the stored master: rows are mapped into the
                            // shared object, and no rows ends in BadRequest with the
                            // master-specific message.
                            using (var reader = cmdCSM.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        MapMasterFromReader(reader, transactionM);
                                    }
                                }
                                else
                                {
                                    // An AcCSM row that drops out here, after the source query
                                    // found the number, means the location join removed it; the
                                    // scope is still completed before returning.
                                    tranScope.Complete();
                                    return Envelope<GetEinvoiceDataResponse>.Result.BadRequest(Resource.ValidationError_FailedToGetDataFromGalsaRoAcEInvoiceTransactionM);
                                }
                                reader.Close();
                            }

                            // The cash-sales master has no stored transaction ID of its own, so a
                            // fresh GUID string replaces the DocumentNo value the mapper just
                            // wrote. A new GUID is produced on every call, so repeated requests
                            // for the same cash sale return different master IDs.
                            string generatedMid = Guid.NewGuid().ToString();
                            transactionM.AcEInvoiceTransactionMID = generatedMid;

                            // Builds detail rows from AcCSD with the same column names the stored
                            // detail query produces. NEWID gives each row a new detail ID on every
                            // call, @MID stamps each row with the generated master ID so details
                            // point at the master being returned, and ItemNotes is used as the
                            // item description. ORDER BY ItemNo keeps the detail list in item
                            // order.
                            string sqlCSD = @"
                        SELECT
                            AcEInvoiceTransactionDID = NEWID(),
                            AcEInvoiceTransactionMID = @MID,
                            a.DocumentNo AS DocumentNumber,
                            a.ItemNo     AS DocumentItemNo,

                            a.AcEInvoiceItemClassificationID,
                            a.ItemNotes  AS EInvoiceItemDescription,
                            a.EInvoiceItemUnitPrice,
                            a.AcEInvoiceItemTaxTypeID,
                            a.EInvoiceItemTaxRate,
                            a.EInvoiceItemTaxAmount,
                            a.EInvoiceItemTaxExemptionDetails,
                            a.EInvoiceItemAmountExemptedFromTax,
                            a.EInvoiceItemSubTotal,
                            a.EInvoiceItemTotalExcludingTax,
                            a.EInvoiceItemQuantity,
                            a.EInvoiceItemMeasurement,
                            a.EInvoiceItemDiscountRate,
                            a.EInvoiceItemDiscountAmount,
                            a.EInvoiceItemFeeChargeRate,
                            a.EInvoiceItemFeeChargeAmount,
                            a.EInvoiceItemProductTariffCode,
                            a.AcEInvoiceItemOriginCountryID,
                            a.PositionNo
                        FROM AcCSD a
                        WHERE a.DocumentNo = @DocNo
                        ORDER BY a.ItemNo";

                            var cmdCSD = new SqlCommand(sqlCSD, con);
                            cmdCSD.CommandTimeout = 300;
                            cmdCSD.Parameters.AddWithValue("@DocNo", request.DocumentNumber);
                            // This parameter must be added after the GUID assignment above; added
                            // earlier it would carry the DocumentNo value the mapper had written.
                            cmdCSD.Parameters.AddWithValue("@MID", transactionM.AcEInvoiceTransactionMID);

                            // Same single-reader rule as before: the master reader is already
                            // closed when this one opens.
                            using (var reader = cmdCSD.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        // Rows arrive sorted by ItemNo, so the list is in item
                                        // order on this path.
                                        transactionDList.Add(MapDetailFromReader(reader));
                                    }
                                }
                                else
                                {
                                    // A cash sale with a master row but no AcCSD lines returns the
                                    // detail-specific BadRequest message.
                                    tranScope.Complete();
                                    return Envelope<GetEinvoiceDataResponse>.Result.BadRequest(Resource.ValidationError_FailedToGetDataFromGalsaRoAcEInvoiceTransactionD);
                                }
                                reader.Close();
                            }

                        }

                        // Closing here ends the external connection before serialization; the
                        // using block would dispose it anyway.
                        con.Close();
                    }

                    // The details are attached before serialization, so both output forms below
                    // contain the master and its lines together.
                    transactionM.EInvoiceTransDList = transactionDList;

                    // Plain JSON of the full master with its detail list, produced by
                    // Newtonsoft.Json with default settings.
                    response.transactionJsonString = JsonConvert.SerializeObject(transactionM);
                    // The same object is serialized a second time and that text is passed to
                    // EncryptionService.EncryptData with the TripleDES_EldeNix method, so both
                    // response fields carry the same content in two forms.
                    response.transactionData = EncryptionService.EncryptData(JsonConvert.SerializeObject(transactionM), DataSecurityMethod.TripleDES_EldeNix);

                    // Completing the scope lets disposal commit; the scope only covers reads, so
                    // nothing is written by the commit.
                    tranScope.Complete();
                    return Envelope<GetEinvoiceDataResponse>.Result.Ok(response);
                }
            }
            else
            {
                // Validation failures from the dictionary checks return 422 with the collected
                // field-to-message map, and no external connection is opened.
                return Envelope<GetEinvoiceDataResponse>.Result.AddErrors(validationErrors, System.Net.HttpStatusCode.UnprocessableEntity);
            }
        }

        /// <summary>
        /// Copies every master column from the current row onto the given object, matched by column
        /// name, so any query passed in must supply all of these names or the indexer throws
        /// IndexOutOfRangeException. String columns use ?.ToString(), but a NULL value arrives as
        /// DBNull rather than null, so it becomes an empty string. Nullable dates become null for
        /// NULL, decimals become 0, and flags become true only when the text is exactly "Y", so
        /// "y", "N" and NULL all give false.
        /// </summary>
        private static void MapMasterFromReader(SqlDataReader reader, EInvoiceTransM transactionM)
        {
            // On the cash-sales path this picks up the DocumentNo alias, which Handle later
            // overwrites with a generated GUID.
            transactionM.AcEInvoiceTransactionMID = reader["AcEInvoiceTransactionMID"]?.ToString();
            transactionM.AcEInvoiceDocumentFlowID = reader["AcEInvoiceDocumentFlowID"]?.ToString();
            // NULL becomes 0, which is also what a cash sale gets when no fiscal month covers its
            // document date.
            transactionM.YearMonthID = reader["YearMonthID"] != DBNull.Value ? Convert.ToInt32(reader["YearMonthID"]) : 0;
            transactionM.AcCompanyID = reader["AcCompanyID"]?.ToString();
            transactionM.AcLocationID = reader["AcLocationID"]?.ToString();
            transactionM.DocumentSource = reader["DocumentSource"]?.ToString();
            transactionM.DocumentType = reader["DocumentType"]?.ToString();
            // DocumentDate falls back to default(DateTime), the minimum date, rather than null
            // when the column is NULL.
            transactionM.DocumentDate = reader["DocumentDate"] == DBNull.Value ? default : Convert.ToDateTime(reader["DocumentDate"]);
            transactionM.DocumentCardID = reader["DocumentCardID"]?.ToString();
            transactionM.DocumentNumber = reader["DocumentNumber"]?.ToString();
            transactionM.ReferenceNumber = reader["ReferenceNumber"]?.ToString();
            transactionM.AcEInvoiceDocumentStatusID = reader["AcEInvoiceDocumentStatusID"]?.ToString();
            transactionM.AcEInvoiceDocumentOverallStatusID = reader["AcEInvoiceDocumentOverallStatusID"]?.ToString();
            // These date windows, and the other nullable dates below, keep NULL as null so an
            // absent date stays distinguishable from a real one.
            transactionM.ConsolidatedEInvoiceEligibleSubmitDateFrom = reader["ConsolidatedEInvoiceEligibleSubmitDateFrom"] == DBNull.Value ? null : Convert.ToDateTime(reader["ConsolidatedEInvoiceEligibleSubmitDateFrom"]);
            transactionM.ConsolidatedEInvoiceEligibleSubmitDateTo = reader["ConsolidatedEInvoiceEligibleSubmitDateTo"] == DBNull.Value ? null : Convert.ToDateTime(reader["ConsolidatedEInvoiceEligibleSubmitDateTo"]);
            transactionM.ConsolidatedEInvoiceScheduledSubmitDate = reader["ConsolidatedEInvoiceScheduledSubmitDate"] == DBNull.Value ? null : Convert.ToDateTime(reader["ConsolidatedEInvoiceScheduledSubmitDate"]);
            transactionM.EInvoiceEligibleSubmitDateFrom = reader["EInvoiceEligibleSubmitDateFrom"] == DBNull.Value ? null : Convert.ToDateTime(reader["EInvoiceEligibleSubmitDateFrom"]);
            transactionM.EInvoiceEligibleSubmitDateTo = reader["EInvoiceEligibleSubmitDateTo"] == DBNull.Value ? null : Convert.ToDateTime(reader["EInvoiceEligibleSubmitDateTo"]);
            transactionM.EInvoiceEligibleScheduledSubmitDate = reader["EInvoiceEligibleScheduledSubmitDate"] == DBNull.Value ? null : Convert.ToDateTime(reader["EInvoiceEligibleScheduledSubmitDate"]);
            transactionM.EInvoiceEligibleRequestRejectDateFrom = reader["EInvoiceEligibleRequestRejectDateFrom"] == DBNull.Value ? null : Convert.ToDateTime(reader["EInvoiceEligibleRequestRejectDateFrom"]);
            transactionM.EInvoiceEligibleRequestRejectDateTo = reader["EInvoiceEligibleRequestRejectDateTo"] == DBNull.Value ? null : Convert.ToDateTime(reader["EInvoiceEligibleRequestRejectDateTo"]);
            transactionM.EInvoiceEligibleCancelDateFrom = reader["EInvoiceEligibleCancelDateFrom"] == DBNull.Value ? null : Convert.ToDateTime(reader["EInvoiceEligibleCancelDateFrom"]);
            transactionM.EInvoiceEligibleCancelDateTo = reader["EInvoiceEligibleCancelDateTo"] == DBNull.Value ? null : Convert.ToDateTime(reader["EInvoiceEligibleCancelDateTo"]);
            // A flag is true only when the column is non-NULL and its text equals "Y" exactly; the
            // DBNull check comes first so ToString is not relied on for NULL.
            transactionM.IsConsolidatedEInvoice = reader["IsConsolidatedEInvoice"] != DBNull.Value && reader["IsConsolidatedEInvoice"].ToString() == "Y";
            transactionM.EInvoiceDocumentNumber_Consolidated = reader["EInvoiceDocumentNumber_Consolidated"]?.ToString();
            transactionM.EInvoiceVersion = reader["EInvoiceVersion"]?.ToString();
            transactionM.AcEInvoiceDocumentTypeID = reader["AcEInvoiceDocumentTypeID"]?.ToString();
            transactionM.EInvoiceDocumentNumber = reader["EInvoiceDocumentNumber"]?.ToString();
            transactionM.EInvoiceValidationUUID_Original = reader["EInvoiceValidationUUID_Original"]?.ToString();
            transactionM.EInvoiceCancelReason = reader["EInvoiceCancelReason"]?.ToString();
            transactionM.EInvoiceDate = reader["EInvoiceDate"] == DBNull.Value ? null : Convert.ToDateTime(reader["EInvoiceDate"]);
            transactionM.EInvoiceDateTime = reader["EInvoiceDateTime"] == DBNull.Value ? null : Convert.ToDateTime(reader["EInvoiceDateTime"]);
            transactionM.EInvoiceIssuerDigitalSignature = reader["EInvoiceIssuerDigitalSignature"]?.ToString();
            transactionM.AcEInvoiceCurrencyID = reader["AcEInvoiceCurrencyID"]?.ToString();
            // A NULL rate becomes 0 rather than null, so a missing rate and a zero rate look the
            // same after mapping.
            transactionM.EInvoiceCurrencyRate = reader["EInvoiceCurrencyRate"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceCurrencyRate"]) : 0;
            transactionM.AcEInvoiceBillingFrequencyID = reader["AcEInvoiceBillingFrequencyID"]?.ToString();
            transactionM.EInvoiceBillingPeriodStartDate = reader["EInvoiceBillingPeriodStartDate"] == DBNull.Value ? null : Convert.ToDateTime(reader["EInvoiceBillingPeriodStartDate"]);
            transactionM.EInvoiceBillingPeriodEndDate = reader["EInvoiceBillingPeriodEndDate"] == DBNull.Value ? null : Convert.ToDateTime(reader["EInvoiceBillingPeriodEndDate"]);
            transactionM.AcEInvoiceItemTaxTypeID_Document = reader["AcEInvoiceItemTaxTypeID_Document"]?.ToString();
            // Tax and total amounts follow the same rule: NULL becomes 0 and any other value goes
            // through Convert.ToDecimal.
            transactionM.EInvoiceDocumentTaxAmountPerTaxType = reader["EInvoiceDocumentTaxAmountPerTaxType"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceDocumentTaxAmountPerTaxType"]) : 0;
            transactionM.EInvoiceDocumentTotalTaxableAmountPerTaxType = reader["EInvoiceDocumentTotalTaxableAmountPerTaxType"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceDocumentTotalTaxableAmountPerTaxType"]) : 0;
            transactionM.EInvoiceDocumentTaxExemptionDetails = reader["EInvoiceDocumentTaxExemptionDetails"]?.ToString();
            transactionM.EInvoiceDocumentAmountExemptedFromTax = reader["EInvoiceDocumentAmountExemptedFromTax"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceDocumentAmountExemptedFromTax"]) : 0;
            transactionM.EInvoiceTotalExcludingTax = reader["EInvoiceTotalExcludingTax"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceTotalExcludingTax"]) : 0;
            transactionM.EInvoiceTotalIncludingTax = reader["EInvoiceTotalIncludingTax"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceTotalIncludingTax"]) : 0;
            transactionM.EInvoiceTotalNetAmount = reader["EInvoiceTotalNetAmount"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceTotalNetAmount"]) : 0;
            transactionM.EInvoiceTotalDiscountValue = reader["EInvoiceTotalDiscountValue"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceTotalDiscountValue"]) : 0;
            transactionM.EInvoiceTotalFeeChargeAmount = reader["EInvoiceTotalFeeChargeAmount"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceTotalFeeChargeAmount"]) : 0;
            transactionM.EInvoiceTotalTaxAmount = reader["EInvoiceTotalTaxAmount"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceTotalTaxAmount"]) : 0;
            transactionM.EInvoiceTotalPayableAmount = reader["EInvoiceTotalPayableAmount"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceTotalPayableAmount"]) : 0;
            transactionM.EInvoiceRoundingAmount = reader["EInvoiceRoundingAmount"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceRoundingAmount"]) : 0;
            transactionM.AcEInvoicePaymentModeID = reader["AcEInvoicePaymentModeID"]?.ToString();
            transactionM.EInvoiceSupplierBankAccountNumber = reader["EInvoiceSupplierBankAccountNumber"]?.ToString();
            transactionM.EInvoicePaymentTerms = reader["EInvoicePaymentTerms"]?.ToString();
            transactionM.EInvoicePrePaymentAmount = reader["EInvoicePrePaymentAmount"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoicePrePaymentAmount"]) : 0;
            transactionM.EInvoicePrePaymentDate = reader["EInvoicePrePaymentDate"] == DBNull.Value ? null : Convert.ToDateTime(reader["EInvoicePrePaymentDate"]);
            transactionM.EInvoicePrePaymentDateTime = reader["EInvoicePrePaymentDateTime"] == DBNull.Value ? null : Convert.ToDateTime(reader["EInvoicePrePaymentDateTime"]);
            transactionM.EInvoicePrePaymentReferenceNumber = reader["EInvoicePrePaymentReferenceNumber"]?.ToString();
            transactionM.EInvoiceBillReferenceNumber = reader["EInvoiceBillReferenceNumber"]?.ToString();
            // Shipping and billing flags use the same exact "Y" test as the other boolean fields.
            transactionM.EInvoiceIsShippingRecipientApplicable = reader["EInvoiceIsShippingRecipientApplicable"] != DBNull.Value && reader["EInvoiceIsShippingRecipientApplicable"].ToString() == "Y";
            transactionM.EInvoiceIsBillingSameAsShipping = reader["EInvoiceIsBillingSameAsShipping"] != DBNull.Value && reader["EInvoiceIsBillingSameAsShipping"].ToString() == "Y";
            transactionM.EInvoiceShippingRecipientName = reader["EInvoiceShippingRecipientName"]?.ToString();
            transactionM.EInvoiceShippingRecipientAddressLine0 = reader["EInvoiceShippingRecipientAddressLine0"]?.ToString();
            transactionM.EInvoiceShippingRecipientAddressLine1 = reader["EInvoiceShippingRecipientAddressLine1"]?.ToString();
            transactionM.EInvoiceShippingRecipientAddressLine2 = reader["EInvoiceShippingRecipientAddressLine2"]?.ToString();
            transactionM.EInvoiceShippingRecipientAddressPostalZone = reader["EInvoiceShippingRecipientAddressPostalZone"]?.ToString();
            transactionM.EInvoiceShippingRecipientAddressCityName = reader["EInvoiceShippingRecipientAddressCityName"]?.ToString();
            transactionM.AcEInvoiceAddressStateID_ShippingRecipient = reader["AcEInvoiceAddressStateID_ShippingRecipient"]?.ToString();
            transactionM.AcEInvoiceAddressCountryID_ShippingRecipient = reader["AcEInvoiceAddressCountryID_ShippingRecipient"]?.ToString();
            transactionM.EInvoiceShippingRecipientTIN = reader["EInvoiceShippingRecipientTIN"]?.ToString();
            transactionM.EInvoiceShippingRecipientRegNumber = reader["EInvoiceShippingRecipientRegNumber"]?.ToString();
            transactionM.EInvoiceShippingRecipientIsMalaysian = reader["EInvoiceShippingRecipientIsMalaysian"] != DBNull.Value && reader["EInvoiceShippingRecipientIsMalaysian"].ToString() == "Y";
            transactionM.EInvoiceShippingRecipientRegType = reader["EInvoiceShippingRecipientRegType"]?.ToString();
            transactionM.EInvoiceShippingRecipientRegNumber_NRIC = reader["EInvoiceShippingRecipientRegNumber_NRIC"]?.ToString();
            transactionM.EInvoiceShippingRecipientRegNumber_PASSPORT = reader["EInvoiceShippingRecipientRegNumber_PASSPORT"]?.ToString();
            transactionM.EInvoiceShippingRecipientRegNumber_BRN = reader["EInvoiceShippingRecipientRegNumber_BRN"]?.ToString();
            transactionM.EInvoiceShippingRecipientRegNumber_ARMY = reader["EInvoiceShippingRecipientRegNumber_ARMY"]?.ToString();
            transactionM.EInvoiceCustomsFormReferenceNumber = reader["EInvoiceCustomsFormReferenceNumber"]?.ToString();
            transactionM.EInvoiceIncoterms = reader["EInvoiceIncoterms"]?.ToString();
            transactionM.EInvoiceFreeTradeAgreement = reader["EInvoiceFreeTradeAgreement"]?.ToString();
            transactionM.EInvoiceAuthorisationNumberForCertifiedExporter = reader["EInvoiceAuthorisationNumberForCertifiedExporter"]?.ToString();
            transactionM.EInvoiceCustomsFormNo2ReferenceNumber = reader["EInvoiceCustomsFormNo2ReferenceNumber"]?.ToString();
            transactionM.EInvoiceAdditionalDiscountAmount = reader["EInvoiceAdditionalDiscountAmount"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceAdditionalDiscountAmount"]) : 0;
            transactionM.EInvoiceAdditionalFeeAmount = reader["EInvoiceAdditionalFeeAmount"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceAdditionalFeeAmount"]) : 0;
            transactionM.EInvoiceOtherChargesIsEnabled = reader["EInvoiceOtherChargesIsEnabled"] != DBNull.Value && reader["EInvoiceOtherChargesIsEnabled"].ToString() == "Y";
            transactionM.EInvoiceOtherChargesAmount = reader["EInvoiceOtherChargesAmount"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceOtherChargesAmount"]) : 0;
            transactionM.EInvoiceOtherChargesReason = reader["EInvoiceOtherChargesReason"]?.ToString();
            transactionM.EInvoiceSubmissionUUID = reader["EInvoiceSubmissionUUID"]?.ToString();
            transactionM.EInvoiceValidationUUID = reader["EInvoiceValidationUUID"]?.ToString();
            transactionM.EInvoiceValidationDateTime = reader["EInvoiceValidationDateTime"] == DBNull.Value ? null : Convert.ToDateTime(reader["EInvoiceValidationDateTime"]);
            transactionM.EInvoiceValidationDate = reader["EInvoiceValidationDate"] == DBNull.Value ? null : Convert.ToDateTime(reader["EInvoiceValidationDate"]);
            transactionM.EInvoiceValidationLink = reader["EInvoiceValidationLink"]?.ToString();
            transactionM.EInvoiceRegName_Buyer = reader["EInvoiceRegName_Buyer"]?.ToString();
            transactionM.EInvoiceRegTIN_Buyer = reader["EInvoiceRegTIN_Buyer"]?.ToString();
            transactionM.EInvoiceRegNumber_Buyer = reader["EInvoiceRegNumber_Buyer"]?.ToString();
            // Nationality flags for the buyer, and below for the supplier and shipping recipient,
            // follow the same exact "Y" rule.
            transactionM.EInvoiceBuyerIsMalaysian = reader["EInvoiceBuyerIsMalaysian"] != DBNull.Value && reader["EInvoiceBuyerIsMalaysian"].ToString() == "Y";
            transactionM.EInvoiceBuyerRegType = reader["EInvoiceBuyerRegType"]?.ToString();
            transactionM.EInvoiceBuyerRegNumber_NRIC = reader["EInvoiceBuyerRegNumber_NRIC"]?.ToString();
            transactionM.EInvoiceBuyerRegNumber_PASSPORT = reader["EInvoiceBuyerRegNumber_PASSPORT"]?.ToString();
            transactionM.EInvoiceBuyerRegNumber_BRN = reader["EInvoiceBuyerRegNumber_BRN"]?.ToString();
            transactionM.EInvoiceBuyerRegNumber_ARMY = reader["EInvoiceBuyerRegNumber_ARMY"]?.ToString();
            transactionM.EInvoiceRegSSTNumber_Buyer = reader["EInvoiceRegSSTNumber_Buyer"]?.ToString();
            transactionM.EInvoiceRegEmail_Buyer = reader["EInvoiceRegEmail_Buyer"]?.ToString();
            transactionM.EInvoiceAddressLine0_Buyer = reader["EInvoiceAddressLine0_Buyer"]?.ToString();
            transactionM.EInvoiceAddressLine1_Buyer = reader["EInvoiceAddressLine1_Buyer"]?.ToString();
            transactionM.EInvoiceAddressLine2_Buyer = reader["EInvoiceAddressLine2_Buyer"]?.ToString();
            transactionM.EInvoiceAddressPostalZone_Buyer = reader["EInvoiceAddressPostalZone_Buyer"]?.ToString();
            transactionM.EInvoiceAddressCityName_Buyer = reader["EInvoiceAddressCityName_Buyer"]?.ToString();
            transactionM.AcEInvoiceAddressStateID_Buyer = reader["AcEInvoiceAddressStateID_Buyer"]?.ToString();
            transactionM.AcEInvoiceAddressCountryID_Buyer = reader["AcEInvoiceAddressCountryID_Buyer"]?.ToString();
            transactionM.EInvoiceRegContactNumber_Buyer = reader["EInvoiceRegContactNumber_Buyer"]?.ToString();
            transactionM.EInvoiceRegName_Supplier = reader["EInvoiceRegName_Supplier"]?.ToString();
            transactionM.EInvoiceRegTIN_Supplier = reader["EInvoiceRegTIN_Supplier"]?.ToString();
            transactionM.EInvoiceRegNumber_Supplier = reader["EInvoiceRegNumber_Supplier"]?.ToString();
            transactionM.EInvoiceSupplierIsMalaysian = reader["EInvoiceSupplierIsMalaysian"] != DBNull.Value && reader["EInvoiceSupplierIsMalaysian"].ToString() == "Y";
            transactionM.EInvoiceSupplierRegType = reader["EInvoiceSupplierRegType"]?.ToString();
            transactionM.EInvoiceSupplierRegNumber_NRIC = reader["EInvoiceSupplierRegNumber_NRIC"]?.ToString();
            transactionM.EInvoiceSupplierRegNumber_PASSPORT = reader["EInvoiceSupplierRegNumber_PASSPORT"]?.ToString();
            transactionM.EInvoiceSupplierRegNumber_BRN = reader["EInvoiceSupplierRegNumber_BRN"]?.ToString();
            transactionM.EInvoiceSupplierRegNumber_ARMY = reader["EInvoiceSupplierRegNumber_ARMY"]?.ToString();
            transactionM.EInvoiceRegSSTNumber_Supplier = reader["EInvoiceRegSSTNumber_Supplier"]?.ToString();
            transactionM.EInvoiceRegTourismTaxRegNumber_Supplier = reader["EInvoiceRegTourismTaxRegNumber_Supplier"]?.ToString();
            transactionM.EInvoiceRegEmail_Supplier = reader["EInvoiceRegEmail_Supplier"]?.ToString();
            transactionM.AcEInvoiceSupplierMSICID_Supplier = reader["AcEInvoiceSupplierMSICID_Supplier"]?.ToString();
            transactionM.EInvoiceRegBusinessActivityDescription_Supplier = reader["EInvoiceRegBusinessActivityDescription_Supplier"]?.ToString();
            transactionM.EInvoiceAddressLine0_Supplier = reader["EInvoiceAddressLine0_Supplier"]?.ToString();
            transactionM.EInvoiceAddressLine1_Supplier = reader["EInvoiceAddressLine1_Supplier"]?.ToString();
            transactionM.EInvoiceAddressLine2_Supplier = reader["EInvoiceAddressLine2_Supplier"]?.ToString();
            transactionM.EInvoiceAddressPostalZone_Supplier = reader["EInvoiceAddressPostalZone_Supplier"]?.ToString();
            transactionM.EInvoiceAddressCityName_Supplier = reader["EInvoiceAddressCityName_Supplier"]?.ToString();
            transactionM.AcEInvoiceAddressStateID_Supplier = reader["AcEInvoiceAddressStateID_Supplier"]?.ToString();
            transactionM.AcEInvoiceAddressCountryID_Supplier = reader["AcEInvoiceAddressCountryID_Supplier"]?.ToString();
            transactionM.EInvoiceRegContactNumber_Supplier = reader["EInvoiceRegContactNumber_Supplier"]?.ToString();
            // This description comes from the left-joined document type table, so it is empty when
            // the document's type ID has no matching row.
            transactionM.AcEInvoiceDocumentTypeDesc = reader["AcEInvoiceDocumentTypeDesc"]?.ToString();
        }

        /// <summary>
        /// Builds one detail object from the current row, again matched by column name, so both
        /// detail queries must project every name read here. NULL strings become empty, NULL
        /// numbers become 0, and the DocumentNumber column is stored in EInvoiceDocumentNumber.
        /// </summary>
        private static EInvoiceTransD MapDetailFromReader(SqlDataReader reader)
        {
            // Both detail queries feed this mapper, so the stored-transaction rows and the
            // cash-sales rows produce objects with the same fields filled.
            return new EInvoiceTransD
            {
                AcEInvoiceTransactionDID = reader["AcEInvoiceTransactionDID"]?.ToString(),
                AcEInvoiceTransactionMID = reader["AcEInvoiceTransactionMID"]?.ToString(),
                EInvoiceDocumentNumber = reader["DocumentNumber"]?.ToString(),
                DocumentItemNo = reader["DocumentItemNo"] != DBNull.Value ? Convert.ToInt32(reader["DocumentItemNo"]) : 0,
                AcEInvoiceItemClassificationID = reader["AcEInvoiceItemClassificationID"]?.ToString(),
                EInvoiceItemDescription = reader["EInvoiceItemDescription"]?.ToString(),
                EInvoiceItemUnitPrice = reader["EInvoiceItemUnitPrice"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceItemUnitPrice"]) : 0,
                AcEInvoiceItemTaxTypeID = reader["AcEInvoiceItemTaxTypeID"]?.ToString(),
                EInvoiceItemTaxRate = reader["EInvoiceItemTaxRate"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceItemTaxRate"]) : 0,
                EInvoiceItemTaxAmount = reader["EInvoiceItemTaxAmount"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceItemTaxAmount"]) : 0,
                EInvoiceItemTaxExemptionDetails = reader["EInvoiceItemTaxExemptionDetails"]?.ToString(),
                EInvoiceItemAmountExemptedFromTax = reader["EInvoiceItemAmountExemptedFromTax"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceItemAmountExemptedFromTax"]) : 0,
                EInvoiceItemSubTotal = reader["EInvoiceItemSubTotal"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceItemSubTotal"]) : 0,
                EInvoiceItemTotalExcludingTax = reader["EInvoiceItemTotalExcludingTax"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceItemTotalExcludingTax"]) : 0,
                EInvoiceItemQuantity = reader["EInvoiceItemQuantity"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceItemQuantity"]) : 0,
                EInvoiceItemMeasurement = reader["EInvoiceItemMeasurement"]?.ToString(),
                EInvoiceItemDiscountRate = reader["EInvoiceItemDiscountRate"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceItemDiscountRate"]) : 0,
                EInvoiceItemDiscountAmount = reader["EInvoiceItemDiscountAmount"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceItemDiscountAmount"]) : 0,
                EInvoiceItemFeeChargeRate = reader["EInvoiceItemFeeChargeRate"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceItemFeeChargeRate"]) : 0,
                EInvoiceItemFeeChargeAmount = reader["EInvoiceItemFeeChargeAmount"] != DBNull.Value ? Convert.ToDecimal(reader["EInvoiceItemFeeChargeAmount"]) : 0,
                EInvoiceItemProductTariffCode = reader["EInvoiceItemProductTariffCode"]?.ToString(),
                AcEInvoiceItemOriginCountryID = reader["AcEInvoiceItemOriginCountryID"]?.ToString(),
                PositionNo = Convert.ToInt32(reader["PositionNo"] != DBNull.Value ? Convert.ToInt32(reader["PositionNo"]) : 0),
            };
        }


        /// <summary>
        /// Returns true only when the map holds at least one error; a null or empty map both give
        /// false, which Handle treats as passing validation.
        /// </summary>
        private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
        {
            if (validationErrors == null)
                return false;

            // Any entry counts as an error regardless of its message text.
            return validationErrors.Any();
        }
    }
}
