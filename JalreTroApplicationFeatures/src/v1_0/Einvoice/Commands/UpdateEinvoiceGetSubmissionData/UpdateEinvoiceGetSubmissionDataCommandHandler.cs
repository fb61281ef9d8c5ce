/*
 * Handles a MediatR command that writes the result of an e-invoice get-submission query back into
 * a separate SQL Server database, whose connection string is kept Base64-encoded on the
 * configuration row. Handle first checks API access and the configuration ID. It then probes that
 * database's SystemVersion to decide whether cash-sales rows can be updated, and looks up which
 * table holds the document number. Finally it runs one or two UPDATE statements in a single
 * SqlTransaction nested inside an ambient TransactionScope. GetFlowStatus turns the response
 * statuses into a flow label, and GenerateSQLCommand and AddCommonParameters must both be driven
 * by that same label and buyer decision so the SQL and its parameters match. ExecuteCommandAsync
 * treats an update that touches no rows as a failure, which rolls back both updates.
 */
using MediatR;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.AppResources;
using System.Net;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateEinvoiceGetSubmissionData
{
    /// <summary>
    /// Keeps no per-request state beyond the injected services; each call builds its own
    /// connection, commands and transactions.
    /// </summary>
    public class UpdateEinvoiceGetSubmissionDataCommandHandler : IRequestHandler<UpdateEinvoiceGetSubmissionDataCommand, Envelope<UpdateEinvoiceGetSubmissionDataResponse>>
    {
        // inject appdbcontext
        private readonly IApplicationDbContext _dbContext;
        //log
        private readonly ExceptionLogService _exceptionLogService;

        public UpdateEinvoiceGetSubmissionDataCommandHandler(IApplicationDbContext dbContext, ExceptionLogService exceptionLogService)
        {
            _dbContext = dbContext;
            _exceptionLogService = exceptionLogService;
        }

        /// <summary>
        /// Returns ServerError when API access is blocked, UnprocessableEntity for a bad
        /// configuration ID or an unknown document number, BadRequest when an update throws, and Ok
        /// once both transactions complete.
        /// </summary>
        public async Task<Envelope<UpdateEinvoiceGetSubmissionDataResponse>> Handle(UpdateEinvoiceGetSubmissionDataCommand request, CancellationToken cancellationToken)
        {
            //validation - general
            var validatorHelper = new ValidatorHelper(_dbContext);
            // Runs before the field validation, so a blocked configuration returns at once and is
            // never validated further.
            var isApiAccessAllowed = await validatorHelper.ValidateApiAccessAvailability(request.AcGalsaroConfigurationID, cancellationToken);
            if (!isApiAccessAllowed)
                return Envelope<UpdateEinvoiceGetSubmissionDataResponse>.Result.ServerError(Resource.APIError_APIAccessBlocked);

            // Each entry pairs the field name reported to the caller with a deferred async check
            // and its error message; the dictionary that Validate returns is reused later to carry
            // a DocumentNumber error.
            var validations = new Dictionary<string, (Func<Task<bool>>, string)>()
            {
                { "AcGalsaroConfigurationID", (() => validatorHelper.ValidateGalsaroConfigurationID(request.AcGalsaroConfigurationID, cancellationToken), Resource.ValidationError_InvalidGalsaroConfigID) },
            };

            var validationErrors = await validatorHelper.Validate(validations);

            // CheckValidationErrors returns true when errors exist, so this branch is the success
            // path.
            if (!CheckValidationErrors(validationErrors))
            {
                //to enable transaction on multiple entity context
                if (OperatingSystem.IsWindows())
                TransactionManager.ImplicitDistributedTransactions = true;

                //get galsaro config
                var galsaroConfig = _dbContext.AcGalsaroConfigurations.FirstOrDefault(x => x.ID == request.AcGalsaroConfigurationID);

                // Only its message is filled in, and only after both updates succeed.
                var response = new UpdateEinvoiceGetSubmissionDataResponse();

                //Need to Instantiate TransactionScope for each save changes, because multiple entity context
                var scopeOption = TransactionScopeOption.Required;

                //set TransactionOption to 5 minutes -  (Default transaction timeout is 1 minute)
                var transLifTime = new TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = TimeSpan.FromMinutes(5)
                };

                // Async flow is enabled so the ambient transaction follows the awaits below; if
                // the method returns without reaching Complete, disposing the scope rolls the
                // ambient work back.
                using var tranScope = new TransactionScope(scopeOption, transLifTime, TransactionScopeAsyncFlowOption.Enabled);

                // The stored connection string is Base64-encoded and is decoded just before
                // opening; the connection joins the ambient scope unless its connection string
                // turns enlistment off.
                using (var con = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    con.Open();

                    // Starts false, and any failure while probing (missing table, null value,
                    // unparsable text) leaves it false, so older or unreadable databases fall back
                    // to transaction-only handling.
                    bool isCashSalesSupported = false;
                    try
                    {
                        // Reads a single version string from AcSystem; only its first
                        // space-separated token is parsed below.
                        using var cmdVer = new SqlCommand($"SELECT TOP 1 SystemVersion FROM AcSystem", con);
                        cmdVer.CommandTimeout = 30;

                        var galsaroCompatibleVersion =
                            cmdVer.ExecuteScalar()?.ToString()?.Trim()
                            ?? string.Empty;

                        // Example: "2025.4.1 Build 7" gives the token "2025.4.1", which parses and
                        // is at least 2025.4, so cash sales are supported; "2024.12" parses but is
                        // lower, and "v2025.4" fails TryParse, so both leave the flag false.
                        if (!string.IsNullOrEmpty(galsaroCompatibleVersion))
                        {
                            var firstToken = galsaroCompatibleVersion
                                .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                                .FirstOrDefault();

                            if (!string.IsNullOrEmpty(firstToken) &&
                                Version.TryParse(firstToken, out var currentVer))
                            {
                                // A two-part Version has no build number, so "2025.4" compares
                                // equal to it and also passes.
                                var minSupported = new Version(2025, 4);
                                if (currentVer >= minSupported)
                                {
                                    isCashSalesSupported = true;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Swallows any probe error on purpose; the version check only switches a
                        // feature and must not stop the update.
                        isCashSalesSupported = false;
                    }

                    // Finds whether the document number exists in the transaction master (only
                    // when it has at least one detail row, because of the inner join) or in AcCSM.
                    // The ORDER BY puts TRANS first, so a number found in both places returns
                    // TRANS, and a number found in neither returns no row.
                    var sqlDocNo = $@"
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
                        ) x
                        ORDER BY CASE WHEN Source = 'TRANS' THEN 1 ELSE 2 END";

                    // Without cash-sales support only the transaction tables are searched, so a
                    // document that exists only in AcCSM is reported as an invalid document
                    // number.
                    if (!isCashSalesSupported)
                    {
                        sqlDocNo =
                            $@"
                        SELECT TOP 1 'TRANS' AS Source
                        FROM AcEInvoiceTransactionM a
                        INNER JOIN AcEInvoiceTransactionD b ON b.AcEInvoiceTransactionMID = a.AcEInvoiceTransactionMID
                        WHERE a.DocumentNumber = @DocNo";
                    }

                    // The document number is passed as a parameter rather than joined into the
                    // text; AddWithValue infers the SQL type from the .NET value.
                    var cmdDocNo = new SqlCommand(sqlDocNo, con);
                    cmdDocNo.CommandTimeout = 300;
                    cmdDocNo.Parameters.AddWithValue("@DocNo", request.DocumentNumber);

                    var source = cmdDocNo.ExecuteScalar()?.ToString();
                    // A null or blank result means the number was not found; the method returns
                    // 422 before any update, and the scope is disposed without Complete.
                    if (string.IsNullOrWhiteSpace(source))
                    {
                        validationErrors.Add("DocumentNumber", "Invalid Document Number.");
                        return Envelope<UpdateEinvoiceGetSubmissionDataResponse>.Result.AddErrors(validationErrors, HttpStatusCode.UnprocessableEntity, null);
                    }

                    // Both updates share this local transaction, so either both take effect or
                    // neither does.
                    using (var transaction = con.BeginTransaction())
                    {
                        try
                        {
                            // The flow status is computed once and reused for the SQL text and the
                            // parameters; buyer columns are written only for a successful
                            // validation whose buyer details decrypt to a non-blank name and
                            // email.
                            var flowStatus = GetFlowStatus(request);
                            var includeBuyer = flowStatus == "Validated - Success" && ShouldIncludeBuyer(request.BuyerDetails);

                            // The condition reduces to "not Cash Sales, or cash sales supported".
                            // Example: a Cash Sales request against an older database skips this
                            // update, yet its lookup could only have returned TRANS, so the second
                            // update still runs.
                            if (request.DocumentType != "Cash Sales" || (request.DocumentType == "Cash Sales" && isCashSalesSupported))
                            {
                                // Type 1 updates ACCSM for cash sales and AcCusInvoiceM for every
                                // other document type.
                                var sqlACCSM = GenerateSQLCommand(1, flowStatus, request.DocumentType, includeBuyer);
                                using (var cmd = new SqlCommand(sqlACCSM, con, transaction))
                                {
                                    cmd.CommandTimeout = 300;
                                    // Always adds every parameter, buyer ones included (set to
                                    // DBNull when excluded), while the SQL names the buyer
                                    // parameters only when includeBuyer is true.
                                    AddCommonParameters(flowStatus, cmd, request);
                                    await ExecuteCommandAsync(cmd, cancellationToken);
                                }
                            }

                            // The transaction master is updated only when the lookup found the
                            // document there; documents found only in AcCSM get just the first
                            // update.
                            if (string.Equals(source, "TRANS", StringComparison.OrdinalIgnoreCase))
                            {
                                // update AcEInvoiceTransactionM
                                var sqlAcEInvoiceTransactionM = GenerateSQLCommand(2, flowStatus, request.DocumentType, includeBuyer);
                                using (var cmd = new SqlCommand(sqlAcEInvoiceTransactionM, con, transaction))
                                {
                                    cmd.CommandTimeout = 300;
                                    AddCommonParameters(flowStatus, cmd, request);
                                    await ExecuteCommandAsync(cmd, cancellationToken);
                                }
                            }

                            // Commits the local transaction; the ambient scope is completed
                            // separately once the connection block ends.
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Any exception from either update, including the zero-row failure
                            // raised by ExecuteCommandAsync, rolls back both statements before the
                            // failure is logged and answered with BadRequest.
                            transaction.Rollback();
                            tranScope.Complete();

                            await _exceptionLogService.LogExceptionError(nameof(UpdateEinvoiceGetSubmissionData), nameof(Handle), JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                            return Envelope<UpdateEinvoiceGetSubmissionDataResponse>.Result.BadRequest(Resource.ValidationError_FailedToUpdateDataToACCSM);
                        }
                    }

                    con.Close();
                }

                response.message = "GetSubmission Response has been updated to GalsaRo.";
                // Marks the ambient scope as complete, so disposing it at the end of the method
                // commits instead of rolling back.
                tranScope.Complete();
                return Envelope<UpdateEinvoiceGetSubmissionDataResponse>.Result.Ok(response);
            }
            else
            {
                // Only configuration-ID errors reach this branch; document-number errors are
                // returned from inside the connection block.
                return Envelope<UpdateEinvoiceGetSubmissionDataResponse>.Result.AddErrors(validationErrors, HttpStatusCode.UnprocessableEntity, null);
            }
        }

        /// <summary>
        /// Fills every parameter that GenerateSQLCommand may reference from the request and the
        /// response body. It runs once per command, so DateTime.Now is read again for each
        /// statement and the two updates can get slightly different edit and process times. Buyer
        /// details are decrypted here and again inside ShouldIncludeBuyer.
        /// </summary>
        private void AddCommonParameters(string flowStatus, SqlCommand cmd, UpdateEinvoiceGetSubmissionDataCommand request)
        {
            //json deserialize
            var reqObj = request.RequestObj;
            var respObj = request.ResponseObj;

            // Decrypts only when the flow is a successful validation and the buyer details pass
            // ShouldIncludeBuyer; in every other case every buyer parameter becomes DBNull.
            var decryptedBuyerDetails = (flowStatus == "Validated - Success" && ShouldIncludeBuyer(request.BuyerDetails)) ? EncryptionService.DecryptData(request.BuyerDetails, DataSecurityMethod.TripleDES_EldeNix) : null;
            var buyerDetails = decryptedBuyerDetails != null ? JsonConvert.DeserializeObject<BuyerDetails>(decryptedBuyerDetails) : null;

            // Only the first document summary is used; an empty list gives a null docSum, so each
            // value taken from it falls back to DBNull, or to 0 for the amounts.
            var docSum = respObj.ResponseBody.documentSummary.FirstOrDefault();

            //[TRANS and CSM] - common variables
            cmd.Parameters.AddWithValue("@FlowID", flowStatus);
            // The cast to object lets ?? mix the value with DBNull.Value, which has a different
            // type.
            cmd.Parameters.AddWithValue("@EInvoiceValidationUUID", (object)docSum?.uuid ?? DBNull.Value);
            // The original validation UUID is always written as NULL.
            cmd.Parameters.AddWithValue("@EInvoiceValidationUUID_Original", DBNull.Value);
            cmd.Parameters.AddWithValue("@EInvoiceValidationDateTime", (object)docSum?.dateTimeValidated ?? DBNull.Value);
            // Keeps only the date part of the validation timestamp, with the time set to midnight.
            cmd.Parameters.AddWithValue("@EInvoiceValidationDate", (object)docSum?.dateTimeValidated?.Date ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@EInvoiceValidationLink", (object)docSum?.EInvoiceValidationLink ?? DBNull.Value);

            if (flowStatus == "Validated - Success" && buyerDetails != null)
            {
                cmd.Parameters.AddWithValue("@BuyerRegName", (object)buyerDetails.EInvoiceRegName_Buyer ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerTIN", (object)buyerDetails.EInvoiceRegTIN_Buyer ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegNumber", (object)buyerDetails.EInvoiceRegNumber_Buyer ?? DBNull.Value);
                // true gives "Y"; false or null gives "N".
                cmd.Parameters.AddWithValue("@BuyerIsMalaysian", buyerDetails.EInvoiceBuyerIsMalaysian == true ? "Y" : "N");
                cmd.Parameters.AddWithValue("@BuyerRegType", (object)buyerDetails.EInvoiceBuyerRegType ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegNumber_NRIC", (object)buyerDetails.EInvoiceBuyerRegNumber_NRIC ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegNumber_PASSPORT", (object)buyerDetails.EInvoiceBuyerRegNumber_PASSPORT ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegNumber_BRN", (object)buyerDetails.EInvoiceBuyerRegNumber_BRN ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegNumber_ARMY", (object)buyerDetails.EInvoiceBuyerRegNumber_ARMY ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegSSTNumber", (object)buyerDetails.EInvoiceRegSSTNumber_Buyer ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegEmail", (object)buyerDetails.EInvoiceRegEmail_Buyer ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerAddressLine0", (object)buyerDetails.EInvoiceAddressLine0_Buyer ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerAddressLine1", (object)buyerDetails.EInvoiceAddressLine1_Buyer ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerAddressLine2", (object)buyerDetails.EInvoiceAddressLine2_Buyer ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerAddressPostalZone", (object)buyerDetails.EInvoiceAddressPostalZone_Buyer ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerAddressCityName", (object)buyerDetails.EInvoiceAddressCityName_Buyer ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerAddressStateID", (object)buyerDetails.AcEInvoiceAddressStateID_Buyer ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerAddressCountryID", (object)buyerDetails.AcEInvoiceAddressCountryID_Buyer ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegContactNumber", (object)buyerDetails.EInvoiceRegContactNumber_Buyer ?? DBNull.Value);
            }
            else
            {
                // The same names are declared with DBNull so the parameter set is identical
                // whichever branch runs.
                cmd.Parameters.AddWithValue("@BuyerRegName", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerTIN", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegNumber", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerIsMalaysian", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegType", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegNumber_NRIC", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegNumber_PASSPORT", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegNumber_BRN", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegNumber_ARMY", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegSSTNumber", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegEmail", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerAddressLine0", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerAddressLine1", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerAddressLine2", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerAddressPostalZone", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerAddressCityName", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerAddressStateID", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerAddressCountryID", DBNull.Value);
                cmd.Parameters.AddWithValue("@BuyerRegContactNumber", DBNull.Value);
            }

            // The request body is stored only for flows other than a successful validation; a
            // success writes NULL to that column.
            cmd.Parameters.AddWithValue("@ReqDate", reqObj.RequestDate);
            cmd.Parameters.AddWithValue("@ReqBy", reqObj.RequestBy);
            cmd.Parameters.AddWithValue("@ReqBody", (flowStatus != "Validated - Success") ? reqObj.RequestBody : DBNull.Value);

            cmd.Parameters.AddWithValue("@RespDate", respObj.ResponseDate);
            cmd.Parameters.AddWithValue("@RespBy", respObj.ResponseBy);
            // The response body is serialized back to JSON for non-success flows and stored as
            // NULL on success, in the same way as the request body.
            cmd.Parameters.AddWithValue("@RespBody", (flowStatus != "Validated - Success") ? JsonConvert.SerializeObject(respObj.ResponseBody) : DBNull.Value);
            var err = respObj.ResponseBody.error;
            // Only a non-null error code marks the response as an error; an error object without a
            // code still gives "N".
            var errIsError = err?.code != null ? "Y" : "N";
            cmd.Parameters.AddWithValue("@RespIsError", errIsError);
            cmd.Parameters.AddWithValue("@RespHttpStatusCode", (object)err?.httpStatusCode ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespErrCode", (object)err?.code ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespErrMessage", (object)err?.message ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespErrTarget", (object)err?.target ?? DBNull.Value);
            // SerializeObject turns a null value into the text "null", which is why that string is
            // compared here and mapped to DBNull.
            var errDetail = JsonConvert.SerializeObject(err?.details);
            if (errDetail != "null")
                cmd.Parameters.AddWithValue("@RespErrDetail", errDetail);
            else
                cmd.Parameters.AddWithValue("@RespErrDetail", DBNull.Value);
            cmd.Parameters.AddWithValue("@RespSubUuid", (object)respObj.ResponseBody.submissionUid ?? DBNull.Value);
            // These three response-level values are passed through with no DBNull fallback.
            cmd.Parameters.AddWithValue("@RespDocCount", respObj.ResponseBody.documentCount);
            cmd.Parameters.AddWithValue("@RespDateTimeReceived", respObj.ResponseBody.dateTimeReceived);
            cmd.Parameters.AddWithValue("@RespOverallStatus", respObj.ResponseBody.overallStatus);
            cmd.Parameters.AddWithValue("@RespDocUuid", (object)docSum?.uuid ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespDocSubUuid", (object)docSum?.submissionUid ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespDocLongId", (object)docSum?.longId ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespDocInternalId", (object)docSum?.internalId ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespDocTypeName", (object)docSum?.typeName ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespDocTypeVersion", (object)docSum?.typeVersionName ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespDocIssuerTin", (object)docSum?.issuerTin ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespDocIssuerName", (object)docSum?.issuerName ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespDocReceiverId", (object)docSum?.receiverId ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespDocReceiverName", (object)docSum?.receiverName ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespDocDateTimeIssued", (object)docSum?.dateTimeIssued ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespDocDateTimeReceived", (object)docSum?.dateTimeReceived ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespDocDateTimeValidated", (object)docSum?.dateTimeValidated ?? DBNull.Value);
            // The four amounts default to 0, not NULL, when there is no document summary.
            cmd.Parameters.AddWithValue("@RespDocTotalSales", docSum?.totalSales ?? 0);
            cmd.Parameters.AddWithValue("@RespDocTotalDisc", docSum?.totalDiscount ?? 0);
            cmd.Parameters.AddWithValue("@RespDocNetAmount", docSum?.netAmount ?? 0);
            cmd.Parameters.AddWithValue("@RespDocTotal", docSum?.total ?? 0);
            cmd.Parameters.AddWithValue("@RespDocStatus", (object)docSum?.status ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespCancelDateTime", (object)docSum?.cancelDateTime ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespRejectDateTime", (object)docSum?.rejectRequestDateTime ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespDocStatusReason", (object)docSum?.documentStatusReason ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RespDocCreatedBy", (object)docSum?.createdByUserId ?? DBNull.Value);
            // The process name, process user and editor are all set to the same fixed literal.
            cmd.Parameters.AddWithValue("@EInvoiceProcessName", "TellaNex");
            cmd.Parameters.AddWithValue("@EInvoiceProcessBy", "TellaNex");
            // The end time is taken from a second read of DateTime.Now plus one second, so it is
            // always at least one second after the start time.
            cmd.Parameters.AddWithValue("@EInvoiceProcessStartDate", System.DateTime.Now);
            cmd.Parameters.AddWithValue("@EInvoiceProcessEndDate", System.DateTime.Now.AddSeconds(1)); // +1 sec
            cmd.Parameters.AddWithValue("@EInvoiceProcessLog", DBNull.Value);
            cmd.Parameters.AddWithValue("@EInvoiceIssuerDigitalSignature", (object)respObj.ResponseBody.issuerSignature ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@EditBy", "TellaNex");
            cmd.Parameters.AddWithValue("@EditDate", System.DateTime.Now);
            // Used only in the WHERE clause; its column depends on the target table.
            cmd.Parameters.AddWithValue("@DocNo", request.DocumentNumber);
        }

        /// <summary>
        /// Runs one update and fails when no row matched its WHERE clause, so a missing target row
        /// aborts the whole operation through Handle's catch. The exception thrown again keeps only
        /// the original message and does not attach the original exception as its inner exception.
        /// </summary>
        private async Task ExecuteCommandAsync(SqlCommand cmd, CancellationToken cancellationToken)
        {
            try
            {
                int rowsAffected = await cmd.ExecuteNonQueryAsync(cancellationToken);
                if (rowsAffected == 0)
                {
                    // Example: a Cash Sales document with no ACCSM row for its number lands here,
                    // and the rollback in Handle also undoes any earlier update.
                    throw new Exception("No rows were updated.");
                }
            }
            catch (Exception ex)
            {
                // Logs the command text with the parameters collection and the serialized
                // exception; no request object is passed at this level.
                await _exceptionLogService.LogExceptionError(nameof(UpdateEinvoiceGetSubmissionData), nameof(ExecuteCommandAsync), $"{cmd.CommandText};{cmd.Parameters}" + ";" + JsonConvert.SerializeObject(ex), null);

                // Rethrow the exception to ensure it propagates and isn't swallowed.
                throw new Exception("SQL execution error: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps the response to a flow label, with case-sensitive comparisons. Examples: overall
        /// Valid with document Valid gives "Validated - Success"; overall InProgress with document
        /// Submitted gives "Submitted"; overall Invalid gives "Validated - Failed" whatever the
        /// document says; any other overall status, or an unmatched document status, stays
        /// "Accepted".
        /// </summary>
        private string GetFlowStatus(UpdateEinvoiceGetSubmissionDataCommand request)
        {
            var respObj = request.ResponseObj;
            // With an empty summary list docSum is null, every status comparison fails, and the
            // result stays "Accepted".
            var docSum = respObj.ResponseBody.documentSummary.FirstOrDefault();
            var flowStatus = "Accepted";
            if (respObj.ResponseBody.overallStatus == "Valid" || respObj.ResponseBody.overallStatus == "InProgress")
            {
                if (docSum?.status == "Valid")
                {
                    flowStatus = "Validated - Success";
                }
                else if (docSum?.status == "Invalid")
                {
                    flowStatus = "Validated - Failed";
                }
                else if (docSum?.status == "Cancelled")
                {
                    flowStatus = "Cancellation - Success";
                }
                else if (docSum?.status == "Submitted")
                {
                    flowStatus = "Submitted";
                }
            }
            else if (respObj.ResponseBody.overallStatus == "Invalid")
            {
                flowStatus = "Validated - Failed";
            }

            return flowStatus;
        }

        /// <summary>
        /// Builds the UPDATE text. Type 1 chooses the invoice or cash-sales table by document type,
        /// and any other type targets the transaction master. Optional buyer columns come first,
        /// then the shared columns, then a WHERE clause chosen by the same type and document-type
        /// test.
        /// </summary>
        private string GenerateSQLCommand(int type, string flowStatus, string documentType, bool includeBuyer)
        {
            var sql = string.Empty;
            if (type == 1)
            {
                if (documentType == "Cash Sales")
                {
                    sql = " UPDATE ACCSM SET ";
                }
                else
                {
                    sql = " UPDATE AcCusInvoiceM SET ";
                }
            }
            else
            {
                sql = " UPDATE AcEInvoiceTransactionM SET ";
            }

            // The buyer block ends with a comma because the shared column list follows directly;
            // it must match the includeBuyer value passed to AddCommonParameters.
            if (flowStatus == "Validated - Success" && includeBuyer)
            {
                sql += $@"
                EInvoiceRegName_Buyer = @BuyerRegName,
                EInvoiceRegTIN_Buyer = @BuyerTIN,
                EInvoiceRegNumber_Buyer = @BuyerRegNumber,
                EInvoiceBuyerIsMalaysian = @BuyerIsMalaysian,
                EInvoiceBuyerRegType = @BuyerRegType,
                EInvoiceBuyerRegNumber_NRIC = @BuyerRegNumber_NRIC,
                EInvoiceBuyerRegNumber_PASSPORT = @BuyerRegNumber_PASSPORT,
                EInvoiceBuyerRegNumber_BRN = @BuyerRegNumber_BRN,
                EInvoiceBuyerRegNumber_ARMY = @BuyerRegNumber_ARMY,
                EInvoiceRegSSTNumber_Buyer = @BuyerRegSSTNumber,
                EInvoiceRegEmail_Buyer = @BuyerRegEmail,
                EInvoiceAddressLine0_Buyer = @BuyerAddressLine0,
                EInvoiceAddressLine1_Buyer = @BuyerAddressLine1,
                EInvoiceAddressLine2_Buyer = @BuyerAddressLine2,
                EInvoiceAddressPostalZone_Buyer = @BuyerAddressPostalZone,
                EInvoiceAddressCityName_Buyer = @BuyerAddressCityName,
                AcEInvoiceAddressStateID_Buyer = @BuyerAddressStateID,
                AcEInvoiceAddressCountryID_Buyer = @BuyerAddressCountryID,
                EInvoiceRegContactNumber_Buyer = @BuyerRegContactNumber,";
            }

            // Both stamp columns are incremented in SQL rather than set from parameters. The
            // status ID columns receive the same raw status strings as the output status columns.
            sql += $@"
                AcEInvoiceDocumentFlowID = @FlowID,
                EInvoiceValidationUUID = @EInvoiceValidationUUID,
                EInvoiceValidationUUID_Original = @EInvoiceValidationUUID_Original,
                EInvoiceValidationDateTime = @EInvoiceValidationDateTime,
                EInvoiceValidationDate = @EInvoiceValidationDate,
                EInvoiceValidationLink = @EInvoiceValidationLink,

                EInvoiceGetSubmissionRequestDate = @ReqDate, 
                EInvoiceGetSubmissionRequestBy = @ReqBy, 
                EInvoiceGetSubmissionRequestBody = @ReqBody, 
                EInvoiceGetSubmissionResponseDate = @RespDate, 
                EInvoiceGetSubmissionResponseBy = @RespBy, 
                EInvoiceGetSubmissionResponseBody = @RespBody, 
                EInvoiceGetSubmissionResponseIsError = @RespIsError, 
                EInvoiceGetSubmissionResponseErrorHttpStatusCode = @RespHttpStatusCode, 
                EInvoiceGetSubmissionResponseErrorCode = @RespErrCode, 
                EInvoiceGetSubmissionResponseErrorMessage = @RespErrMessage, 
                EInvoiceGetSubmissionResponseErrorTarget = @RespErrTarget, 
                EInvoiceGetSubmissionResponseErrorDetails = @RespErrDetail, 

                EInvoiceGetSubmissionOutputSubmissionUUID = @RespSubUuid, 
                EInvoiceGetSubmissionOutputDocumentCount = @RespDocCount, 
                EInvoiceGetSubmissionOutputDateTimeReceived = @RespDateTimeReceived, 
                EInvoiceGetSubmissionOutputOverallStatus = @RespOverallStatus, 
                EInvoiceGetSubmissionOutputDocumentUUID = @RespDocUuid, 
                EInvoiceGetSubmissionOutputDocumentSubmissionUUID = @RespDocSubUuid, 
                EInvoiceGetSubmissionOutputDocumentLongID = @RespDocLongId, 
                EInvoiceGetSubmissionOutputDocumentInternalID = @RespDocInternalId, 
                EInvoiceGetSubmissionOutputDocumentTypeName = @RespDocTypeName, 
                EInvoiceGetSubmissionOutputDocumentTypeVersionName = @RespDocTypeVersion, 
                EInvoiceGetSubmissionOutputDocumentIssuerTIN = @RespDocIssuerTin, 
                EInvoiceGetSubmissionOutputDocumentIssuerName = @RespDocIssuerName, 
                EInvoiceGetSubmissionOutputDocumentReceiverID = @RespDocReceiverId, 
                EInvoiceGetSubmissionOutputDocumentReceiverName = @RespDocReceiverName, 
                EInvoiceGetSubmissionOutputDocumentDateTimeIssued = @RespDocDateTimeIssued, 
                EInvoiceGetSubmissionOutputDocumentDateTimeReceived = @RespDocDateTimeReceived, 
                EInvoiceGetSubmissionOutputDocumentDateTimeValidated = @RespDocDateTimeValidated, 
                EInvoiceGetSubmissionOutputDocumentTotalSales = @RespDocTotalSales, 
                EInvoiceGetSubmissionOutputDocumentTotalDiscount = @RespDocTotalDisc, 
                EInvoiceGetSubmissionOutputDocumentNetAmount = @RespDocNetAmount, 
                EInvoiceGetSubmissionOutputDocumentTotal = @RespDocTotal, 
                EInvoiceGetSubmissionOutputDocumentStatus = @RespDocStatus, 
                EInvoiceGetSubmissionOutputCancelDateTime = @RespCancelDateTime, 
                EInvoiceGetSubmissionOutputRejectRequestDateTime = @RespRejectDateTime, 
                EInvoiceGetSubmissionOutputDocumentStatusReason = @RespDocStatusReason, 
                EInvoiceGetSubmissionOutputDocumentCreatedByUserID = @RespDocCreatedBy,

                EInvoiceProcessStamp = EInvoiceProcessStamp + 1,
                EInvoiceProcessName = @EInvoiceProcessName,
                EInvoiceProcessBy = @EInvoiceProcessBy,
                EInvoiceProcessStartDate = @EInvoiceProcessStartDate,
                EInvoiceProcessEndDate = @EInvoiceProcessEndDate,
                EInvoiceProcessLog = @EInvoiceProcessLog, 

                EInvoiceIssuerDigitalSignature = @EInvoiceIssuerDigitalSignature,
                AcEInvoiceDocumentStatusID = @RespDocStatus, 
                AcEInvoiceDocumentOverallStatusID = @RespOverallStatus,

                EditBy = @EditBy,
                EditDate = @EditDate,
                Stamp = Stamp + 1 ";

            // Every branch filters on @DocNo, but against a different column: DocumentNo for
            // ACCSM, AcCusInvoiceMID for AcCusInvoiceM and DocumentNumber for the transaction
            // master.
            if (type == 1)
            {
                if (documentType == "Cash Sales")
                {
                    sql += $" WHERE DocumentNo = @DocNo";
                }
                else
                {
                    sql += $" WHERE AcCusInvoiceMID = @DocNo";
                }
            }
            else
            {
                sql += $" WHERE DocumentNumber = @DocNo";
            }

            return sql;
        }

        /// <summary>
        /// Returns true when at least one error exists; a null dictionary counts as no errors.
        /// </summary>
        private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
        {
            return validationErrors != null && validationErrors.Any();
        }

        /// <summary>
        /// Returns true only when the text decrypts, deserializes to a non-null object, and has
        /// both a non-blank registered name and email. Example: JSON with a name and a blank email
        /// gives false, and any decryption or JSON exception also gives false rather than failing
        /// the request.
        /// </summary>
        private static bool ShouldIncludeBuyer(string encryptedBuyerDetails)
        {
            if (string.IsNullOrWhiteSpace(encryptedBuyerDetails))
                return false;

            try
            {
                var decryptedBuyerDetails = EncryptionService.DecryptData(
                    encryptedBuyerDetails,
                    DataSecurityMethod.TripleDES_EldeNix
                );
                if (string.IsNullOrWhiteSpace(decryptedBuyerDetails))
                    return false;

                var buyerDetails = JsonConvert.DeserializeObject<BuyerDetails>(decryptedBuyerDetails);
                if (buyerDetails == null)
                    return false;

                return !string.IsNullOrWhiteSpace(buyerDetails.EInvoiceRegName_Buyer)
                    && !string.IsNullOrWhiteSpace(buyerDetails.EInvoiceRegEmail_Buyer);
            }
            catch
            {
                return false;
            }
        }
    }
}
