/*
 * Writes e-invoice submission results from a batch request into the SQL Server database named by a
 * configuration row. Handle first checks API access and the configuration ID. It then decodes that
 * configuration's connection string and looks up each requested document number in two tables. For
 * each found document whose stored flow ID differs from the request, it runs two UPDATE statements
 * built by GenerateSQLCommand, all inside one SqlTransaction. ExecuteCommandAsync runs each batch
 * and turns a zero-row result into an exception, which makes Handle roll back every update and
 * return a bad request; document numbers never found are returned to the caller.
 */
using System.Net;
using FluentValidation;
using MediatR;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;

using Microsoft.Data.SqlClient;
using Azure;
using Newtonsoft.Json;
using System.Transactions;
using System.Globalization;

namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateBatchEinvoiceSubmissionData;

/// <summary>
/// MediatR handler for the batch command; the database context is used for validation and for
/// reading the configuration row, and the exception logger records failures.
/// </summary>
public class UpdateBatchEinvoiceSubmissionDataCommandHandler : IRequestHandler<UpdateBatchEinvoiceSubmissionDataCommand, Envelope<UpdateBatchEinvoiceSubmissionDataResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    private readonly ExceptionLogService _exceptionLogService;

    public UpdateBatchEinvoiceSubmissionDataCommandHandler(IApplicationDbContext dbContext, ExceptionLogService exceptionLogService)
    {
        _dbContext = dbContext;
        _exceptionLogService = exceptionLogService;
    }

    public async Task<Envelope<UpdateBatchEinvoiceSubmissionDataResponse>> Handle(UpdateBatchEinvoiceSubmissionDataCommand request, CancellationToken cancellationToken)
    {
        // The helper is built per call around the application context, so its checks read the
        // application database, not the configuration's target database.
        ValidatorHelper _validatorHelper = new(_dbContext);

        // Access is checked before any other validation; a blocked configuration gets a server
        // error with no contact-support prompt.
        bool _isApiAccessAllowed = await _validatorHelper.ValidateApiAccessAvailability(request.AcGalsaroConfigurationID, cancellationToken);
        if (!_isApiAccessAllowed)
        {
            return Envelope<UpdateBatchEinvoiceSubmissionDataResponse>.Result.ServerError(Resource.APIError_APIAccessBlocked, IsShowContactSupport: false);
        }


        // Each check is wrapped in a lambda keyed by the request field name, so nothing is queried
        // until Validate runs it.
        Dictionary<string, (Func<Task<bool>> ValidationFunction, string ErrorMessage)> _validations = new()
        {
            { nameof(request.AcGalsaroConfigurationID), (() => _validatorHelper.ValidateGalsaroConfigurationID(request.AcGalsaroConfigurationID, cancellationToken), Resource.ValidationError_InvalidGalsaroConfigID) },
        };
        Dictionary<string, string> _validationErrors = await _validatorHelper.Validate(_validations);

        // CheckValidationErrors is true only when errors exist, so this branch runs when
        // validation passed; otherwise control drops to the 422 response at the end.
        if (!CheckValidationErrors(_validationErrors))
        {
            // START TRANSACTION SCOPE
            if (OperatingSystem.IsWindows())
            TransactionManager.ImplicitDistributedTransactions = true;
            // Document numbers from the request that neither lookup query returns; it stays empty
            // if every number is found.
            List<string> notFoundDocuments = [];

            // The configuration row supplies the encoded connection string of the database that
            // gets updated.
            AcGalsaroConfigurations galsaroConfig = _dbContext.AcGalsaroConfigurations.FirstOrDefault(x => x.ID == request.AcGalsaroConfigurationID);

            UpdateBatchEinvoiceSubmissionDataResponse response = new();

            // On Windows, implicit distributed transactions were switched on just above, so this
            // scope may escalate. RequiresNew keeps it apart from any ambient transaction, the
            // scope rolls back after five minutes, and async flow keeps it attached across the
            // awaits inside.
            using (var tranScope = new TransactionScope(TransactionScopeOption.RequiresNew, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(5) /* Will rollback after this time interval */ }, TransactionScopeAsyncFlowOption.Enabled))
            {
                // The stored connection string is decoded by EncryptionService before the
                // connection opens.
                using (SqlConnection con = new(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    con.Open();

                    // Document No
                    var documentNumbers = request.EInvoiceTransactions.Select(x => x.DocumentNumber).Select(dn => $"'{dn.Replace("'", "''")}'"); // comma separated document number
                    // CSD does not have AcEInvoiceDocumentFlowID hence need union with query from AcCSM
                    string sqlDocNo = $@"
                        SELECT DISTINCT a.DocumentNumber, a.AcEInvoiceDocumentFlowID
                        FROM AcEInvoiceTransactionM a
                        INNER JOIN AcEInvoiceTransactionD b ON b.AcEInvoiceTransactionMID = a.AcEInvoiceTransactionMID
                        WHERE a.DocumentNumber IN ({string.Join(",", documentNumbers)})

                        UNION ALL

                        SELECT DISTINCT c.DocumentNo AS DocumentNumber, c.AcEInvoiceDocumentFlowID
                        FROM AcCSM c
                        WHERE c.DocumentNo IN ({string.Join(",", documentNumbers)})";

                    using SqlCommand cmdDocNo = new(sqlDocNo, con);
                    // 300 seconds, matching the five-minute scope timeout.
                    cmdDocNo.CommandTimeout = 300; // Seconds
                    // One (document number, flow ID) pair per row returned by either half of the
                    // UNION ALL, so a number can appear twice.
                    List<(string docNo, string currentFlowID)> foundDocuments = [];
                    using (SqlDataReader reader = cmdDocNo.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string docNo = reader["DocumentNumber"].ToString();
                            // A NULL column is read as DBNull, whose ToString gives an empty
                            // string, so a missing flow ID compares as "".
                            string flowId = reader["AcEInvoiceDocumentFlowID"]?.ToString() ?? "";
                            foundDocuments.Add((docNo, flowId));
                        }
                    }
                    // Keeps one pair per document number, whichever row the reader returned first.
                    // Without this, a number found in both tables would be updated twice.
                    foundDocuments = foundDocuments.GroupBy(x => x.docNo).Select(g => g.First()).ToList();

                    // Calculate not found documents
                    notFoundDocuments = request.EInvoiceTransactions.Select(x => x.DocumentNumber).Except(foundDocuments.Select(fd => fd.docNo)).ToList();

                    // The found numbers are quoted again here with inner quotes doubled; the loop
                    // below strips the quotes before it matches them against the request.
                    List<string> foundDocumentNumbers = foundDocuments.Select(fd => fd.docNo).Select(dn => $"'{dn.Replace("'", "''")}'").ToList(); // comma separated document number
                    // When nothing was found, no SqlTransaction is opened and the response only
                    // lists the not-found numbers.
                    if (foundDocumentNumbers.Count > 0)
                    {
                        // Update with transaction
                        using (SqlTransaction transaction = con.BeginTransaction())
                        {
                            try
                            {
                                // Updates run one document at a time, in the order the lookup
                                // returned them.
                                foreach (var transDocNo in foundDocumentNumbers)
                                {
                                    // Removes every quote character to get back a bare number,
                                    // e.g. 'A1' becomes A1 for the exact match against the request
                                    // below.
                                    var cleanDocNo = transDocNo.Replace("'", string.Empty);

                                    // Lookup MasterData by DocumentNumber
                                    var masterData = request.EInvoiceTransactions.FirstOrDefault(x => x.DocumentNumber == cleanDocNo);
                                    // A found number with no exactly equal request entry is
                                    // skipped without an update.
                                    if (masterData == null)
                                        continue;

                                    // Get the current FlowID from the initial DB query
                                    var dbFlowID = foundDocuments.FirstOrDefault(x => x.docNo == cleanDocNo).currentFlowID;

                                    // The compare ignores case, so a request flow ID of "validated
                                    // - success" against a stored "Validated - Success" counts as
                                    // unchanged and that document is left alone.
                                    bool flowIDSame = string.Equals(masterData.AcEInvoiceDocumentFlowID, dbFlowID, StringComparison.OrdinalIgnoreCase);
                                    if (flowIDSame)
                                        continue;


                                    // Two statements go in one batch: first the source document
                                    // table (cash sale or customer invoice), then
                                    // AcEInvoiceTransactionM, separated by blank lines.
                                    string updateSql = string.Empty;
                                    updateSql += GenerateSQLCommand(1, masterData) + "\n\n";
                                    updateSql += GenerateSQLCommand(2, masterData) + "\n\n";

                                    // The command must carry the open SqlTransaction, because
                                    // SqlClient rejects commands on a connection with a pending
                                    // local transaction unless they are enlisted in it.
                                    using (var cmd = new SqlCommand(updateSql, con, transaction))
                                    {
                                        // Throws if the batch changed no rows, which sends control
                                        // to the catch below.
                                        await ExecuteCommandAsync(cmd, cancellationToken);
                                    }
                                }

                                // Commits only after every document is processed, so one failed
                                // document undoes the updates to all the others.
                                transaction.Commit();
                            }
                            catch(Exception e)
                            {
                                // Rolls back all updates done so far, and the scope is still
                                // marked complete before the early return.
                                transaction.Rollback();
                                tranScope.Complete();
                                // Log exception error
                                await _exceptionLogService.LogExceptionError(nameof(UpdateBatchEinvoiceSubmissionData), "Handle", JsonConvert.SerializeObject(e), JsonConvert.SerializeObject(request));

                                // Errors from ExecuteCommandAsync were already logged there with
                                // the SQL text; this log adds the serialized request.
                                return Envelope<UpdateBatchEinvoiceSubmissionDataResponse>.Result.BadRequest(Resource.ValidationError_FailedToUpdateDataToACCSM, IsShowContactSupport: false);
                            }
                        }
                    }
                    // Closes the connection before the scope completes; the using block would also
                    // dispose it.
                    con.Close();
                }

                // Only numbers missing from both lookup tables are reported; found documents
                // skipped for an unchanged flow ID are not.
                response.notFoundDocuments = notFoundDocuments;

                // Reached only when the local transaction committed or no document was found.
                tranScope.Complete();
            }
            // END TRANSACTION SCOPE

            return Envelope<UpdateBatchEinvoiceSubmissionDataResponse>.Result.Ok(response);
        }

        // Validation failures come back as 422 with the error dictionary.
        return Envelope<UpdateBatchEinvoiceSubmissionDataResponse>.Result.AddErrors(_validationErrors, HttpStatusCode.UnprocessableEntity, null, IsShowContactSupport: false);
    }

    /// <summary>
    /// Runs one update batch and treats zero changed rows as a failure. The failure is logged with
    /// the command text, then rethrown as a plain Exception that carries only the message, for
    /// Handle to catch.
    /// </summary>
    private async Task ExecuteCommandAsync(SqlCommand cmd, CancellationToken cancellationToken)
    {
        try
        {
            // 300 seconds, the same limit as the lookup query.
            cmd.CommandTimeout = (int)TimeSpan.FromMinutes(5).TotalSeconds;

            // For a batch, the count is the total over both UPDATE statements.
            int rowsAffected = await cmd.ExecuteNonQueryAsync(cancellationToken);

            // Zero means neither the source table nor AcEInvoiceTransactionM had a row matching
            // the document number.
            if (rowsAffected == 0)
            {
                throw new Exception("No rows were updated.");
            }
        }
        catch (Exception ex)
        {
            await _exceptionLogService.LogExceptionError(nameof(UpdateBatchEinvoiceSubmissionData), "ExecuteCommandAsync", 
                $"{cmd.CommandText};{cmd.Parameters}" + ";" + JsonConvert.SerializeObject(ex), 
                null);
            // The original exception type and stack trace are dropped here and kept only in the
            // log entry above.
            throw new Exception($"SQL execution error: {ex.Message}");
        }
    }

    /// <summary>
    /// Builds one UPDATE statement as text with every value inlined as a literal. Type 1 targets
    /// the source document: ACCSM for "Cash Sales", otherwise AcCusInvoiceM. Any other type targets
    /// AcEInvoiceTransactionM. All three share the same SET list.
    /// </summary>
    private string GenerateSQLCommand(int type, MasterData masterData)
    {
        string sqlCol = string.Empty;
        // Any value other than 1 falls to the AcEInvoiceTransactionM branch.
        if(type == 1) //MH INVOICE
        {
            if(masterData.DocumentType == "Cash Sales")
                sqlCol = " UPDATE ACCSM SET ";
            else
                sqlCol = " UPDATE AcCusInvoiceM SET ";
        }
        else
        {
            sqlCol = " UPDATE AcEInvoiceTransactionM SET ";
        }
        // Booleans become 'Y' or 'N', and decimals use invariant culture, so 12.5 is written
        // '12.5' and never '12,5'. The four request and response bodies are written as NULL once
        // the flow ID is "Validated - Success". Error details that are blank or the literal text
        // "null" become NULL. Stamp and EInvoiceProcessStamp go up by one from their stored
        // values. The process and edit dates use the server's local clock.
        sqlCol +=
    $@"
        AcEInvoiceDocumentFlowID = {stQuotedStr(masterData.AcEInvoiceDocumentFlowID)},
        EInvoiceRegName_Buyer = {stQuotedStr(masterData.EInvoiceRegName_Buyer)},
        EInvoiceRegTIN_Buyer = {stQuotedStr(masterData.EInvoiceRegTIN_Buyer)},
        EInvoiceRegNumber_Buyer = {stQuotedStr(masterData.EInvoiceRegNumber_Buyer)},
        EInvoiceBuyerIsMalaysian = {stQuotedStr(masterData.EInvoiceBuyerIsMalaysian ? "Y" : "N")},
        EInvoiceBuyerRegType = {stQuotedStr(masterData.EInvoiceBuyerRegType)},
        EInvoiceBuyerRegNumber_NRIC = {stQuotedStr(masterData.EInvoiceBuyerRegNumber_NRIC)},
        EInvoiceBuyerRegNumber_PASSPORT = {stQuotedStr(masterData.EInvoiceBuyerRegNumber_PASSPORT)},
        EInvoiceBuyerRegNumber_BRN = {stQuotedStr(masterData.EInvoiceBuyerRegNumber_BRN)},
        EInvoiceBuyerRegNumber_ARMY = {stQuotedStr(masterData.EInvoiceBuyerRegNumber_ARMY)},
        EInvoiceRegSSTNumber_Buyer = {stQuotedStr(masterData.EInvoiceRegSSTNumber_Buyer)},
        EInvoiceRegEmail_Buyer = {stQuotedStr(masterData.EInvoiceRegEmail_Buyer)},
        EInvoiceAddressLine0_Buyer = {stQuotedStr(masterData.EInvoiceAddressLine0_Buyer)},
        EInvoiceAddressLine1_Buyer = {stQuotedStr(masterData.EInvoiceAddressLine1_Buyer)},
        EInvoiceAddressLine2_Buyer = {stQuotedStr(masterData.EInvoiceAddressLine2_Buyer)},
        EInvoiceAddressPostalZone_Buyer = {stQuotedStr(masterData.EInvoiceAddressPostalZone_Buyer)},
        EInvoiceAddressCityName_Buyer = {stQuotedStr(masterData.EInvoiceAddressCityName_Buyer)},
        AcEInvoiceAddressStateID_Buyer = {stQuotedStr(masterData.AcEInvoiceAddressStateID_Buyer)},
        AcEInvoiceAddressCountryID_Buyer = {stQuotedStr(masterData.AcEInvoiceAddressCountryID_Buyer)},
        EInvoiceRegContactNumber_Buyer = {stQuotedStr(masterData.EInvoiceRegContactNumber_Buyer)},
        AcEInvoiceDocumentStatusID = {stQuotedStr(masterData.AcEInvoiceDocumentStatusID)},
        AcEInvoiceDocumentOverallStatusID = {stQuotedStr(masterData.AcEInvoiceDocumentOverallStatusID)},
        EInvoiceValidationLink = {stQuotedStr(masterData.EInvoiceValidationLink)},
        EInvoiceValidationUUID = {stQuotedStr(masterData.EInvoiceValidationUUID)},
        EInvoiceValidationDate = {stDateStr(masterData.EInvoiceValidationDate)},
        EInvoiceValidationDateTime = {stDateStr(masterData.EInvoiceValidationDateTime)},
        EInvoiceSubmissionUUID = {stQuotedStr(masterData.EInvoiceSubmissionUUID)},
        EInvoiceDate = {stDateStr(masterData.EInvoiceDate)},
        EInvoiceDateTime = {stDateStr(masterData.EInvoiceDateTime)},
        EInvoiceVersion = {stQuotedStr(masterData.EInvoiceVersion)},
        EInvoiceSubmissionDocumentUUID = {stQuotedStr(masterData.EInvoiceSubmissionDocumentUUID)},
        EInvoiceSubmissionDocumentInvoiceCodeNumber = {stQuotedStr(masterData.EInvoiceSubmissionDocumentInvoiceCodeNumber)},
        EInvoiceSubmissionDocumentIsRejected = {stQuotedStr(masterData.EInvoiceSubmissionDocumentIsRejected ? "Y" : "N")},
        EInvoiceSubmissionDocumentRejectedErrorCode = {stQuotedStr(masterData.EInvoiceSubmissionDocumentRejectedErrorCode)},
        EInvoiceSubmissionDocumentRejectedErrorMessage = {stQuotedStr(masterData.EInvoiceSubmissionDocumentRejectedErrorMessage)},
        EInvoiceSubmissionDocumentRejectedErrorTarget = {stQuotedStr(masterData.EInvoiceSubmissionDocumentRejectedErrorTarget)},
        EInvoiceSubmissionDocumentRejectedErrorDetails = {stQuotedStr(masterData.EInvoiceSubmissionDocumentRejectedErrorDetails)},
        EInvoiceSubmissionRequestDate = {stDateStr(masterData.EInvoiceSubmissionRequestDate)},
        EInvoiceSubmissionRequestBy = {stQuotedStr(masterData.EInvoiceSubmissionRequestBy)},
        EInvoiceSubmissionRequestBody = {(masterData.AcEInvoiceDocumentFlowID == "Validated - Success" ? "NULL" : stQuotedStr(masterData.EInvoiceSubmissionRequestBody))},
        EInvoiceSubmissionResponseDate = {stDateStr(masterData.EInvoiceSubmissionResponseDate)},
        EInvoiceSubmissionResponseBy = {stQuotedStr(masterData.EInvoiceSubmissionResponseBy)},
        EInvoiceSubmissionResponseBody = {(masterData.AcEInvoiceDocumentFlowID == "Validated - Success" ? "NULL" : stQuotedStr(masterData.EInvoiceSubmissionResponseBody))},
        EInvoiceSubmissionResponseIsError = {stQuotedStr(masterData.EInvoiceSubmissionResponseIsError ? "Y" : "N")},
        EInvoiceSubmissionResponseErrorHttpStatusCode = {stQuotedStr(masterData.EInvoiceSubmissionResponseErrorHttpStatusCode)},
        EInvoiceSubmissionResponseErrorCode = {stQuotedStr(masterData.EInvoiceSubmissionResponseErrorCode)},
        EInvoiceSubmissionResponseErrorMessage = {stQuotedStr(masterData.EInvoiceSubmissionResponseErrorMessage)},
        EInvoiceSubmissionResponseErrorTarget = {stQuotedStr(masterData.EInvoiceSubmissionResponseErrorTarget)},
        EInvoiceSubmissionResponseErrorDetails = {(string.IsNullOrWhiteSpace(masterData.EInvoiceSubmissionResponseErrorDetails) || masterData.EInvoiceSubmissionResponseErrorDetails == "null" ? "NULL" : stQuotedStr(masterData.EInvoiceSubmissionResponseErrorDetails))},
        EInvoiceGetSubmissionRequestDate = {stDateStr(masterData.EInvoiceGetSubmissionRequestDate)},
        EInvoiceGetSubmissionRequestBy = {stQuotedStr(masterData.EInvoiceGetSubmissionRequestBy)},
        EInvoiceGetSubmissionRequestBody = {(masterData.AcEInvoiceDocumentFlowID == "Validated - Success" ? "NULL" : stQuotedStr(masterData.EInvoiceGetSubmissionRequestBody))},
        EInvoiceGetSubmissionResponseDate = {stDateStr(masterData.EInvoiceGetSubmissionResponseDate)},
        EInvoiceGetSubmissionResponseBy = {stQuotedStr(masterData.EInvoiceGetSubmissionResponseBy)},
        EInvoiceGetSubmissionResponseBody = {(masterData.AcEInvoiceDocumentFlowID == "Validated - Success" ? "NULL" : stQuotedStr(masterData.EInvoiceGetSubmissionResponseBody))},
        EInvoiceGetSubmissionResponseIsError = {stQuotedStr(masterData.EInvoiceGetSubmissionResponseIsError ? "Y" : "N")},
        EInvoiceGetSubmissionResponseErrorHttpStatusCode = {stQuotedStr(masterData.EInvoiceGetSubmissionResponseErrorHttpStatusCode)},
        EInvoiceGetSubmissionResponseErrorCode = {stQuotedStr(masterData.EInvoiceGetSubmissionResponseErrorCode)},
        EInvoiceGetSubmissionResponseErrorMessage = {stQuotedStr(masterData.EInvoiceGetSubmissionResponseErrorMessage)},
        EInvoiceGetSubmissionResponseErrorTarget = {stQuotedStr(masterData.EInvoiceGetSubmissionResponseErrorTarget)},
        EInvoiceGetSubmissionResponseErrorDetails = {(string.IsNullOrWhiteSpace(masterData.EInvoiceGetSubmissionResponseErrorDetails) || masterData.EInvoiceGetSubmissionResponseErrorDetails == "null" ? "NULL" : stQuotedStr(masterData.EInvoiceGetSubmissionResponseErrorDetails))},
        EInvoiceGetSubmissionOutputSubmissionUUID = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputSubmissionUUID)},
        EInvoiceGetSubmissionOutputDocumentCount = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentCount.ToString())},
        EInvoiceGetSubmissionOutputDateTimeReceived = {stDateStr(masterData.EInvoiceGetSubmissionOutputDateTimeReceived)},
        EInvoiceGetSubmissionOutputOverallStatus = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputOverallStatus)},
        EInvoiceGetSubmissionOutputDocumentUUID = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentUUID)},
        EInvoiceGetSubmissionOutputDocumentSubmissionUUID = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentSubmissionUUID)},
        EInvoiceGetSubmissionOutputDocumentLongID = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentLongID)},
        EInvoiceGetSubmissionOutputDocumentInternalID = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentInternalID)},
        EInvoiceGetSubmissionOutputDocumentTypeName = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentTypeName)},
        EInvoiceGetSubmissionOutputDocumentTypeVersionName = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentTypeVersionName)},
        EInvoiceGetSubmissionOutputDocumentIssuerTIN = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentIssuerTIN)},
        EInvoiceGetSubmissionOutputDocumentIssuerName = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentIssuerName)},
        EInvoiceGetSubmissionOutputDocumentReceiverID = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentReceiverID)},
        EInvoiceGetSubmissionOutputDocumentReceiverName = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentReceiverName)},
        EInvoiceGetSubmissionOutputDocumentDateTimeIssued = {stDateStr(masterData.EInvoiceGetSubmissionOutputDocumentDateTimeIssued)},
        EInvoiceGetSubmissionOutputDocumentDateTimeReceived = {stDateStr(masterData.EInvoiceGetSubmissionOutputDocumentDateTimeReceived)},
        EInvoiceGetSubmissionOutputDocumentDateTimeValidated = {stDateStr(masterData.EInvoiceGetSubmissionOutputDocumentDateTimeValidated)},
        EInvoiceGetSubmissionOutputDocumentTotalSales = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentTotalSales.ToString(CultureInfo.InvariantCulture))},
        EInvoiceGetSubmissionOutputDocumentTotalDiscount = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentTotalDiscount.ToString(CultureInfo.InvariantCulture))},
        EInvoiceGetSubmissionOutputDocumentNetAmount = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentNetAmount.ToString(CultureInfo.InvariantCulture))},
        EInvoiceGetSubmissionOutputDocumentTotal = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentTotal.ToString(CultureInfo.InvariantCulture))},
        EInvoiceGetSubmissionOutputDocumentStatus = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentStatus)},
        EInvoiceGetSubmissionOutputCancelDateTime = {stDateStr(masterData.EInvoiceGetSubmissionOutputCancelDateTime)},
        EInvoiceGetSubmissionOutputRejectRequestDateTime = {stDateStr(masterData.EInvoiceGetSubmissionOutputRejectRequestDateTime)},
        EInvoiceGetSubmissionOutputDocumentStatusReason = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentStatusReason)},
        EInvoiceGetSubmissionOutputDocumentCreatedByUserID = {stQuotedStr(masterData.EInvoiceGetSubmissionOutputDocumentCreatedByUserID)},

        EInvoiceProcessStamp = EInvoiceProcessStamp + 1,
        EInvoiceProcessName = 'TellaNex',
        EInvoiceProcessBy = 'TellaNex',
        EInvoiceProcessStartDate = {stDateStr(DateTime.Now)},
        EInvoiceProcessEndDate = {stDateStr(DateTime.Now)},
        EInvoiceProcessLog = '',

        EditBy = 'TellaNex',
        EditDate = {stDateStr(DateTime.Now)},
        Stamp = Stamp + 1";
        
        // The WHERE column depends on the table: ACCSM matches DocumentNo, AcCusInvoiceM matches
        // AcCusInvoiceMID against the document number, and AcEInvoiceTransactionM matches
        // DocumentNumber.
        if(type == 1)
        {
            if (masterData.DocumentType == "Cash Sales")
                sqlCol += " WHERE DocumentNo = " + stQuotedStr(masterData.DocumentNumber);
            else
                sqlCol += " WHERE AcCusInvoiceMID = " + stQuotedStr(masterData.DocumentNumber);
        }
        else
        {
            sqlCol += " WHERE DocumentNumber = " + stQuotedStr(masterData.DocumentNumber);
        }

        return sqlCol;
    }

    /// <summary>
    /// Returns true when there is at least one error; a null dictionary counts as no errors.
    /// </summary>
    private static bool CheckValidationErrors(Dictionary<string, string>? validationErrors)
    {
        return validationErrors is not null && validationErrors.Any();
    }

    /// <summary>
    /// Turns a date-like value into a SQL literal. DateTime uses the form yyyy-MM-ddTHH:mm:ss.fff.
    /// DateTimeOffset uses its clock time and drops the offset. A non-blank string is quoted as is.
    /// Null, blank strings and any other type give NULL.
    /// </summary>
    private static string stDateStr(object value)
    {
        return value switch
        {
            DateTime dt => "'" + dt.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'",
            DateTimeOffset dto => "'" + dto.DateTime.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'",
            string s when !string.IsNullOrWhiteSpace(s) => stQuotedStr(s),
            _ => "NULL"
        };
    }

    /// <summary>
    /// Wraps text in single quotes and doubles any inner quote, so it's becomes 'it''s'; null gives
    /// '' rather than NULL.
    /// </summary>
    public static string stQuotedStr(string sStr) 
    {
        sStr ??= string.Empty;
        sStr = sStr.Replace("'", "''");
        return "'" + sStr + "'";
    }

}
