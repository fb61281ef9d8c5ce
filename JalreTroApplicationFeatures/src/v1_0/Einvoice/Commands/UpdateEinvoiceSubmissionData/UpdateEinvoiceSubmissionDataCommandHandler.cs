/*
 * Writes the outcome of an e-invoice submission back into an external accounting database whose
 * connection string comes from the configuration record named in the request. Handle first checks
 * API access and the configuration ID. It then opens a connection inside a new ambient transaction
 * and reads the database's system version to choose how to look up the document number. After that
 * it runs one or two UPDATE statements inside a local SqlTransaction. GenerateSQLCommand picks the
 * table and key column, AddCommonParameters binds the same parameter set to every statement, and
 * ExecuteCommandAsync runs each statement and treats zero affected rows as a failure.
 */
using MediatR;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using System.Data;
using System.Net;
using System.Text.Json;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateEinvoiceSubmissionData
{
    public class UpdateEinvoiceSubmissionDataCommandHandler : IRequestHandler<UpdateEinvoiceSubmissionDataCommand, Envelope<UpdateEinvoiceSubmissionDataResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly ExceptionLogService _exceptionLogService;

        public UpdateEinvoiceSubmissionDataCommandHandler(IApplicationDbContext dbContext, ExceptionLogService exceptionLogService)
        {
            _dbContext = dbContext;
            _exceptionLogService = exceptionLogService;
        }
        /// <summary>
        /// Returns early at each gate. Blocked API access gives ServerError, a failed configuration
        /// check or an unknown document number gives UnprocessableEntity with the error dictionary,
        /// and an update failure gives BadRequest. Ok is returned only when every update succeeds.
        /// </summary>
        public async Task<Envelope<UpdateEinvoiceSubmissionDataResponse>> Handle(UpdateEinvoiceSubmissionDataCommand request, CancellationToken cancellationToken)
        {
            var validatorHelper = new ValidatorHelper(_dbContext);
            // Access is checked before any other validation, so a blocked configuration never
            // reaches the database lookups below.
            var isApiAccessAllowed = await validatorHelper.ValidateApiAccessAvailability(request.AcGalsaroConfigurationID, cancellationToken);
            if (!isApiAccessAllowed)
                return Envelope<UpdateEinvoiceSubmissionDataResponse>.Result.ServerError(Resource.APIError_APIAccessBlocked, false);

            // The key is the field name under which a failure is reported, and the tuple pairs the
            // async check with its message.
            var validations = new Dictionary<string, (Func<Task<bool>>, string)>
            {
                { nameof(request.AcGalsaroConfigurationID), (() => validatorHelper.ValidateGalsaroConfigurationID(request.AcGalsaroConfigurationID, cancellationToken), Resource.ValidationError_InvalidGalsaroConfigID) }
            };

            var validationErrors = await validatorHelper.Validate(validations);

            // CheckValidationErrors returns true when errors exist, so the update path runs only
            // when the result holds no entries. The same dictionary is reused below to report an
            // unknown document number.
            if (!CheckValidationErrors(validationErrors))
            {
                // Lets System.Transactions escalate to a distributed transaction, which .NET
                // supports only on Windows. The flag is static and so affects the whole process.
                if (OperatingSystem.IsWindows())
                TransactionManager.ImplicitDistributedTransactions = true;
                // Looks up the record by the ID that passed validation. Its GalsaroConStr holds
                // the Base64 text that is decoded for the connection below.
                var galsaroConfig = _dbContext.AcGalsaroConfigurations.FirstOrDefault(x => x.ID == request.AcGalsaroConfigurationID);
                var response = new UpdateEinvoiceSubmissionDataResponse();

                // RequiresNew starts a fresh ambient transaction even if the caller already has
                // one. ReadCommitted with a one-minute timeout bounds how long it may stay open.
                TransactionScopeOption choice = TransactionScopeOption.RequiresNew;
                TransactionOptions transactionOptions = new()
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = TimeSpan.FromMinutes(1)
                };
                // Async flow lets the ambient transaction follow the awaited ExecuteCommandAsync
                // calls across threads. Without it, the scope is tied to the creating thread and
                // disposing it after an await fails.
                TransactionScopeAsyncFlowOption asyncFlowOption = TransactionScopeAsyncFlowOption.Enabled;

                using (TransactionScope tranScope = new TransactionScope(choice, transactionOptions, asyncFlowOption))
                {
                    // The connection is opened inside the scope, so it enlists in the ambient
                    // transaction. Disposing the scope without Complete, as on the
                    // invalid-document return, rolls that transaction back.
                    using (SqlConnection con = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                    {
                        con.Open();

                        // GalsaRo Version Detection
                        bool isCashSalesSupported = false;
                        // Cash sales lookups are enabled only when the system version parses and
                        // is at least 2025.4. Any error while querying or parsing leaves the flag
                        // false, and the older query is used.
                        try
                        {
                            using (var cmdVer = new SqlCommand("SELECT TOP 1 SystemVersion FROM AcSystem", con))
                            {
                                cmdVer.CommandTimeout = 30;
                                var result = cmdVer.ExecuteScalar();
                                string galsaroCompatibleVersion = result?.ToString()?.Trim() ?? string.Empty;

                                if (!string.IsNullOrEmpty(galsaroCompatibleVersion))
                                {
                                    // Only the first space-separated token is parsed, so text
                                    // after the version number is ignored. For example, "2025.4.1
                                    // build" yields "2025.4.1", which passes the check below,
                                    // while "2024.12" fails it.
                                    var firstToken = galsaroCompatibleVersion
                                        .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                        .FirstOrDefault();

                                    // Version.TryParse needs at least a major and a minor part, so
                                    // a bare "2025" fails and the flag stays false.
                                    if (!string.IsNullOrEmpty(firstToken) && Version.TryParse(firstToken, out var currentVer))
                                    {
                                        var minSupported = new Version(2025, 4);
                                        if (currentVer >= minSupported) isCashSalesSupported = true;
                                    }
                                }
                            }
                        }
                        catch { isCashSalesSupported = false; }

                        // Determine Document Source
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
                            ) x
                            ORDER BY CASE WHEN Source = 'TRANS' THEN 1 ELSE 2 END"
                            : @"
                            SELECT TOP 1 'TRANS' AS Source
                            FROM AcEInvoiceTransactionM a
                            INNER JOIN AcEInvoiceTransactionD b ON b.AcEInvoiceTransactionMID = a.AcEInvoiceTransactionMID
                            WHERE a.DocumentNumber = @DocNo";

                        // With the newer query, both tables are searched and the ORDER BY ranks
                        // TRANS first, so a number present in both reports TRANS. The older query
                        // can return only TRANS or nothing.
                        var cmdDocNo = new SqlCommand(sqlDocNo, con);
                        cmdDocNo.CommandTimeout = 300;
                        cmdDocNo.Parameters.AddWithValue("@DocNo", request.DocumentNumber);

                        // ExecuteScalar returns null when no row matches, so an unknown number
                        // gives a null source here.
                        var source = cmdDocNo.ExecuteScalar()?.ToString();
                        // An unknown number is reported under the DocumentNumber key before any
                        // update runs, so nothing has been written when this returns.
                        if (string.IsNullOrWhiteSpace(source))
                        {
                            validationErrors.Add(nameof(request.DocumentNumber), $"Invalid Document Number.");
                            return Envelope<UpdateEinvoiceSubmissionDataResponse>.Result.AddErrors(
                                validationErrors,
                                HttpStatusCode.UnprocessableEntity
                            );
                        }

                        // Only foundInTrans steers the updates below; the first update runs
                        // whichever source was found.
                        bool foundInTrans = source == "TRANS";
                        bool foundInCSM = source == "CSM";

                        // Both updates share this local transaction, so they commit or roll back
                        // together.
                        using (SqlTransaction transaction = con.BeginTransaction())
                        {
                            try
                            {
                                // ACCSM
                                string sqlACCSM = GenerateSQLCommand(1, request.DocumentType);
                                // GenerateSQLCommand with type 1 targets ACCSM for "Cash Sales"
                                // documents and AcCusInvoiceM for any other document type.
                                using (SqlCommand cmd = new SqlCommand(sqlACCSM, con, transaction))
                                {
                                    cmd.CommandTimeout = 300;
                                    // Every statement gets the full parameter set, so the names
                                    // bound there must match the placeholders in
                                    // GenerateSQLCommand.
                                    AddCommonParameters(cmd, request);

                                    // Throws when no row matches, which skips the second update
                                    // and lands in the catch below.
                                    await ExecuteCommandAsync(cmd, cancellationToken);
                                }

                                // AcEInvoiceTransactionM
                                if (foundInTrans)
                                {
                                    // Type 2 targets AcEInvoiceTransactionM by DocumentNumber. It
                                    // runs only when the lookup found the number in the
                                    // transaction tables.
                                    string sqlAcEInvoiceTransactionM = GenerateSQLCommand(2, request.DocumentType);
                                    using (SqlCommand cmd = new SqlCommand(sqlAcEInvoiceTransactionM, con, transaction))
                                    {
                                        cmd.CommandTimeout = 300;
                                        AddCommonParameters(cmd, request);

                                        await ExecuteCommandAsync(cmd, cancellationToken);
                                    }
                                }

                                // Reached only when every update above changed at least one row.
                                transaction.Commit();
                            }
                            catch (Exception ex)
                            {
                                // Undoes any update already applied on this connection, so a
                                // failure in the second update also reverses the first.
                                transaction.Rollback();
                                tranScope.Complete();
                                // The exception and the whole request are logged as JSON; the
                                // caller gets only the fixed resource message below.
                                await _exceptionLogService.LogExceptionError("UpdateEinvoiceSubmissionData", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                                return Envelope<UpdateEinvoiceSubmissionDataResponse>.Result.BadRequest(Resource.ValidationError_FailedToUpdateDataToACCSM, false);
                            }
                        }

                        con.Close();
                    }

                    // The message is set only after the updates have committed and the connection
                    // has closed. Complete then lets the ambient scope commit on disposal.
                    response.message = $"SubmitDocument Response has been updated to GalsaRo.";
                    tranScope.Complete();
                    return Envelope<UpdateEinvoiceSubmissionDataResponse>.Result.Ok(response);
                }
            }
            else
            {
                // Validation failures are returned with status 422 and the dictionary produced by
                // Validate.
                return Envelope<UpdateEinvoiceSubmissionDataResponse>.Result.AddErrors(
                    validationErrors,
                    HttpStatusCode.UnprocessableEntity
                );
            }
        }

        /// <summary>
        /// Runs inside the handler's try block, so any exception thrown here, for example from a
        /// JsonElement accessor, rolls back and returns BadRequest.
        /// </summary>
        private void AddCommonParameters(SqlCommand cmd, UpdateEinvoiceSubmissionDataCommand request)
        {
            // Prepare command parameters (common for both tables)
            var reqObj = request.RequestObj;
            var respObj = request.ResponseObj;
            // Only the first accepted and first rejected documents are read; later entries in
            // either list are ignored. @FlowID is "Accepted" only when that accepted document has
            // a uuid, and is "Rejected" in every other case.
            var respAcceptedDoc = respObj.ResponseBody.acceptedDocuments?.FirstOrDefault();
            var respRejectedDoc = respObj.ResponseBody.rejectedDocuments?.FirstOrDefault();
            // The rejected document's error decides both @RespIsRejected and which invoice code is
            // stored.
            var respRejectedError = respRejectedDoc?.error;

            // --- FLOW ID ---
            cmd.Parameters.AddWithValue("@FlowID", (respAcceptedDoc is not null && respAcceptedDoc.uuid is not null) ? "Accepted" : "Rejected");

            // --- SUBMISSION INFO ---
            cmd.Parameters.AddWithValue("@RespSubmissionUuid", respObj.ResponseBody.submissionUID ?? (object)DBNull.Value);
            // @EInvoiceDate keeps only the date part of the submit time, while @EInvoiceDateTime
            // keeps the full value.
            cmd.Parameters.AddWithValue("@EInvoiceDate", request.SubmitDateTime.Date);
            cmd.Parameters.AddWithValue("@EInvoiceDateTime", request.SubmitDateTime);
            cmd.Parameters.AddWithValue("@EInvoiceVersion", request.EInvoiceVersion);

            // --- ACCEPTED DOCUMENT ---
            cmd.Parameters.AddWithValue("@RespAcceptedUuid", respAcceptedDoc?.uuid ?? (object)DBNull.Value);
            // When the rejected document's error has a code, that document's invoice code number
            // is stored; otherwise the accepted document's number is used. DBNull is stored when
            // the chosen document or its number is null.
            cmd.Parameters.AddWithValue("@RespInvoiceCode", (respRejectedError is not null && respRejectedError.code is not null) ? respRejectedDoc?.invoiceCodeNumber ?? (object)DBNull.Value : respAcceptedDoc?.invoiceCodeNumber ?? (object)DBNull.Value);

            // --- REJECTED ERROR INFO ---
            cmd.Parameters.AddWithValue("@RespIsRejected", (respRejectedError is not null && respRejectedError.code is not null) ? "Y" : "N");
            // Null values become DBNull, because a parameter holding a C# null is treated as not
            // supplied when the command runs.
            cmd.Parameters.AddWithValue("@RespRejectedErrCode", respRejectedError?.code ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@RespRejectedErrMessage", respRejectedError?.message ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@RespRejectedErrTarget", respRejectedError?.target ?? (object)DBNull.Value);

            // Error details: serialize if present
            var respDetailsJson = JsonConvert.SerializeObject(respRejectedError?.details);
            // JsonConvert.SerializeObject turns a null object into the text "null", so that text
            // marks absent details and maps to DBNull.
            if (respDetailsJson != "null") cmd.Parameters.AddWithValue("@RespRejectedErrDetail", respDetailsJson); else cmd.Parameters.AddWithValue("@RespRejectedErrDetail", DBNull.Value);

            // --- REQUEST & RESPONSE FULL CONTENT ---
            cmd.Parameters.AddWithValue("@ReqDate", reqObj.RequestDate);
            cmd.Parameters.AddWithValue("@ReqBy", reqObj.RequestBy);
            cmd.Parameters.AddWithValue("@ReqBody", reqObj.RequestBody);
            cmd.Parameters.AddWithValue("@RespDate", respObj.ResponseDate);
            cmd.Parameters.AddWithValue("@RespBy", respObj.ResponseBy);
            // The response body is re-serialized with Newtonsoft, while the request body is stored
            // exactly as received.
            cmd.Parameters.AddWithValue("@RespBody", JsonConvert.SerializeObject(respObj.ResponseBody));

            // --- TOP-LEVEL ERROR PROPERTIES (object -> string) ---
            var respError = respObj.ResponseBody.error;
            // These defaults describe a response with no top-level error: "N" and every field
            // null.
            string respIsError = "N";
            string? httpStatusStr = null;
            string? respErrCode = null;
            string? respErrMessage = null;
            string? respErrTarget = null;
            string? respErrDetailJson = null;

            // Only a System.Text.Json JsonElement is inspected. Any other runtime type, including
            // null, keeps the defaults.
            if (respError is JsonElement errorElement)
            {
                // A plain string error counts as an error in itself and becomes the message.
                if (errorElement.ValueKind == JsonValueKind.String)
                {
                    respIsError = "Y";
                    respErrMessage = errorElement.GetString();
                }
                else if (errorElement.ValueKind == JsonValueKind.Object)
                {
                    // Each property of an object error is optional. GetInt32 and GetString throw
                    // if a property is present with the wrong JSON kind, for example a string
                    // httpStatusCode.
                    httpStatusStr = errorElement.TryGetProperty("httpStatusCode", out var statusElement)
                        ? statusElement.GetInt32().ToString()
                        : null;
                    respErrCode = errorElement.TryGetProperty("code", out var codeElement)
                        ? codeElement.GetString()
                        : null;
                    respErrMessage = errorElement.TryGetProperty("message", out var messageElement)
                        ? messageElement.GetString()
                        : null;
                    respErrTarget = errorElement.TryGetProperty("target", out var targetElement)
                        ? targetElement.GetString()
                        : null;
                    respErrDetailJson = errorElement.TryGetProperty("details", out var detailsElement)
                        ? detailsElement.GetRawText()
                        : null;

                    // An object error counts as an error only when it has a non-empty code. One
                    // with only a message is stored as "N", but its message is still saved.
                    respIsError = !string.IsNullOrEmpty(respErrCode) ? "Y" : "N";
                }
            }

            cmd.Parameters.AddWithValue("@RespIsError", respIsError);
            // Empty strings and nulls are both written as DBNull.
            cmd.Parameters.AddWithValue("@RespHttpStatusCode", !string.IsNullOrEmpty(httpStatusStr) ? httpStatusStr : (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@RespErrCode", !string.IsNullOrEmpty(respErrCode) ? respErrCode : (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@RespErrMessage", !string.IsNullOrEmpty(respErrMessage) ? respErrMessage : (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@RespErrTarget", !string.IsNullOrEmpty(respErrTarget) ? respErrTarget : (object)DBNull.Value);
            // A details property whose raw text is the JSON literal null is also stored as DBNull.
            cmd.Parameters.AddWithValue("@RespErrDetail", !string.IsNullOrEmpty(respErrDetailJson) && respErrDetailJson != "null" ? respErrDetailJson : (object)DBNull.Value);

            // --- COMMON FOR UPDATE ---
            cmd.Parameters.AddWithValue("@EditBy", "TellaNex");
            // Uses local server time, not UTC; @EditBy is the same fixed literal for every update.
            cmd.Parameters.AddWithValue("@EditDate", DateTime.Now);
            cmd.Parameters.AddWithValue("@DocNo", request.DocumentNumber);
        }

        /// <summary>
        /// Both SQL errors and the zero-row case are logged together with the command text, then
        /// rethrown as a new Exception whose message starts with "SQL execution error:".
        /// </summary>
        private async Task ExecuteCommandAsync(SqlCommand cmd, CancellationToken cancellationToken)
        {
            try
            {
                var rowsAffected = await cmd.ExecuteNonQueryAsync(cancellationToken);
                // For example, a @DocNo that matches no row in the target table returns 0 and
                // throws here. The catch below then logs and wraps it.
                if (rowsAffected == 0)
                {
                    throw new Exception("No rows were updated.");
                }
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("UpdateEinvoiceSubmissionData", "ExecuteCommandAsync", cmd.CommandText + ";" + cmd.Parameters?.ToString() + ";" + JsonConvert.SerializeObject(ex));
                // Only the message is kept; the new exception carries no inner exception.
                throw new Exception($"SQL execution error: {ex.Message}");
            }
        }


        /// <summary>
        /// Builds an UPDATE from a table chosen by type and document type, a shared SET list, and a
        /// matching WHERE clause. Type 1 with "Cash Sales" gives ACCSM keyed by DocumentNo, and
        /// type 1 with any other document type gives AcCusInvoiceM keyed by AcCusInvoiceMID. Every
        /// other type gives AcEInvoiceTransactionM keyed by DocumentNumber.
        /// </summary>
        private string GenerateSQLCommand(int type, string documentType)
        {
            var sqlCommand = string.Empty;

            if (type == 1)
            {
                // The comparison is exact and case-sensitive, so "cash sales" takes the
                // AcCusInvoiceM branch.
                if (documentType == "Cash Sales")
                {
                    sqlCommand = @"
                        UPDATE ACCSM SET ";
                }
                else
                {
                    sqlCommand = @"
                        UPDATE AcCusInvoiceM SET ";
                }

            }

            else
            {
                sqlCommand = @"
                        UPDATE AcEInvoiceTransactionM SET ";
            }


            // Every placeholder here must have a parameter bound by AddCommonParameters. Stamp is
            // incremented on each matched row.
            sqlCommand += @"
                AcEInvoiceDocumentFlowID = @FlowID,
                EInvoiceSubmissionUUID = @RespSubmissionUuid,
                EInvoiceDate = @EInvoiceDate,
                EInvoiceDateTime = @EInvoiceDateTime,
                EInvoiceVersion = @EInvoiceVersion,

                EInvoiceSubmissionDocumentUUID = @RespAcceptedUuid,
                EInvoiceSubmissionDocumentInvoiceCodeNumber = @RespInvoiceCode,
                EInvoiceSubmissionDocumentIsRejected = @RespIsRejected,
                EInvoiceSubmissionDocumentRejectedErrorCode = @RespRejectedErrCode,
                EInvoiceSubmissionDocumentRejectedErrorMessage = @RespRejectedErrMessage,
                EInvoiceSubmissionDocumentRejectedErrorTarget = @RespRejectedErrTarget,
                EInvoiceSubmissionDocumentRejectedErrorDetails = @RespRejectedErrDetail,
                EInvoiceSubmissionRequestDate = @ReqDate,
                EInvoiceSubmissionRequestBy = @ReqBy,
                EInvoiceSubmissionRequestBody = @ReqBody,
                EInvoiceSubmissionResponseDate = @RespDate,
                EInvoiceSubmissionResponseBy = @RespBy,
                EInvoiceSubmissionResponseBody = @RespBody,
                EInvoiceSubmissionResponseIsError = @RespIsError,
                EInvoiceSubmissionResponseErrorHttpStatusCode = @RespHttpStatusCode,
                EInvoiceSubmissionResponseErrorCode = @RespErrCode,
                EInvoiceSubmissionResponseErrorMessage = @RespErrMessage,
                EInvoiceSubmissionResponseErrorTarget = @RespErrTarget,
                EInvoiceSubmissionResponseErrorDetails = @RespErrDetail,

                EditBy = @EditBy,
                EditDate = @EditDate,
                Stamp = Stamp + 1 ";

            // These branches mirror the table branches above, so a table and its key column always
            // come from the same case.
            if (type == 1)
            {
                if (documentType == "Cash Sales")
                {
                    sqlCommand += @"
                        WHERE DocumentNo = @DocNo";
                }
                else
                {
                    sqlCommand += @"
                        WHERE AcCusInvoiceMID = @DocNo";
                }
            }

            else
            {
                sqlCommand += @"
                        WHERE DocumentNumber = @DocNo";
            }

            return sqlCommand;
        }

        /// <summary>
        /// Returns true when errors exist; a null dictionary counts as having no errors.
        /// </summary>
        private static bool CheckValidationErrors(Dictionary<string, string> validationErrors) => validationErrors != null && validationErrors.Any();
    }
}
