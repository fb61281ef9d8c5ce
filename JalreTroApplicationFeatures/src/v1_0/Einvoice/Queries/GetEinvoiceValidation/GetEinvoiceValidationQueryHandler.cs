/*
 * Answers an e-invoice status query for one document by reading directly from the GalsaRo database
 * whose connection string is stored on the request's configuration row. Handle first checks API
 * access, then runs the configuration ID check through ValidatorHelper, and only with no errors
 * opens a SQL connection inside a read-committed transaction scope. It reads the GalsaRo system
 * version to decide whether the AcCSM cash-sales table may be searched, finds which table holds
 * the document, then reads that table's row and maps its flow value to one of three statuses. A
 * document found in neither table is reported as pending synchronization rather than as an error.
 */
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System.Net;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetEinvoiceValidation
{
    /// <summary>
    /// Reports the e-invoice status of one document in the linked GalsaRo database named by the
    /// request's configuration, checking API access and the configuration ID first.
    /// </summary>
    public class GetEinvoiceValidationQueryHandler : IRequestHandler<GetEinvoiceValidationQuery, Envelope<GetEinvoiceValidationResponse>>
    {
        /// <summary>
        /// Shared with ValidatorHelper and used to look up the configuration row that carries the
        /// GalsaRo connection string.
        /// </summary>
        private readonly IApplicationDbContext _dbContext;

        public GetEinvoiceValidationQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetEinvoiceValidationResponse>> Handle(GetEinvoiceValidationQuery request, CancellationToken cancellationToken)
        {
            ValidatorHelper validatorHelper = new ValidatorHelper(_dbContext);
            // Checked before any other validation; a blocked configuration gets a server error and
            // no database work is done.
            var isApiAccessAllowed = await validatorHelper.ValidateApiAccessAvailability(request.AcGalsaroConfigurationID, cancellationToken);
            if (!isApiAccessAllowed)
                return Envelope<GetEinvoiceValidationResponse>.Result.ServerError(Resource.APIError_APIAccessBlocked, false);

            // Each entry pairs a property name with an async check and the message to report if it
            // fails; the result of Validate is read as an error map keyed by those names.
            var validations = new Dictionary<string, (Func<Task<bool>>, string)>
            {
                {
                    nameof(request.AcGalsaroConfigurationID), (
                        async () => await validatorHelper.ValidateGalsaroConfigurationID(request.AcGalsaroConfigurationID, cancellationToken),
                        Resource.ValidationError_InvalidGalsaroConfigID
                    )
                },
            };

            var validationErrors = await validatorHelper.Validate(validations);
            // CheckValidationErrors is true only when there are errors, so this branch runs when
            // every check passed or no error map came back.
            if (!CheckValidationErrors(validationErrors))
            {
                // On Windows this lets the ambient transaction escalate to a distributed one if a
                // second resource enlists; on other systems the setting is left untouched.
                if (OperatingSystem.IsWindows())
                TransactionManager.ImplicitDistributedTransactions = true;
                var galsaroConfig = _dbContext.AcGalsaroConfigurations.FirstOrDefault(x => x.ID == request.AcGalsaroConfigurationID);
                var response = new GetEinvoiceValidationResponse();
                // Async flow is enabled so the ambient transaction follows across awaits; the
                // connection opened inside enlists in it, and the one-minute timeout caps the
                // whole read.
                using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(1) }, TransactionScopeAsyncFlowOption.Enabled))
                {
                    // The stored connection string is Base64-encoded and is decoded here before
                    // use.
                    using (SqlConnection con = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                    {
                        con.Open();

                        // 1.5 Check whether Cash Sales (AcCSM) is supported in this GalsaRo version
                        bool isCashSalesSupported = false;
                        try
                        {
                            using (SqlCommand cmdVer = new SqlCommand("SELECT TOP 1 SystemVersion FROM AcSystem", con))
                            {
                                cmdVer.CommandTimeout = 30;
                                var verObj = cmdVer.ExecuteScalar();

                                string galsaroCompatibleVersion = verObj?.ToString()?.Trim() ?? string.Empty;
                                if (!string.IsNullOrEmpty(galsaroCompatibleVersion))
                                {
                                    // Only the first space-separated token is parsed, so a value
                                    // like "2025.4.1 build" yields 2025.4.1, which is at least
                                    // 2025.4 and enables cash sales; "2025.3", or a lone "2025"
                                    // that Version.TryParse rejects, leaves it false.
                                    string firstToken = galsaroCompatibleVersion.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                                    if (!string.IsNullOrEmpty(firstToken) && Version.TryParse(firstToken, out Version currentVer))
                                    {
                                        // Cash Sales support starts at 2025.4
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
                            // Ignore errors during version check; default to false to safely query only AcEInvoiceTransactionM
                            isCashSalesSupported = false;
                        }

                        // 1.6 Query to check if document exists in AcEInvoiceTransactionM or AcCSM based on version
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

                        // Returns "TRANS" or "CSM", naming the table that holds the document; when
                        // both match, the ORDER BY makes TRANS win, and a TRANS match needs at
                        // least one detail row through the inner join.
                        SqlCommand cmdDocNo = new SqlCommand(sqlDocNo, con);
                        cmdDocNo.CommandTimeout = 300;
                        cmdDocNo.Parameters.AddWithValue("@DocNo", request.DocumentNumber);
                        string source = cmdDocNo.ExecuteScalar()?.ToString();

                        // Null means the document is in neither searched table; the scope is still
                        // completed and the answer is returned as a normal success.
                        if (string.IsNullOrWhiteSpace(source))
                        {
                            // Not found in AcEInvoiceTransactionM or AcCSM, wait until synchronization to be complete
                            response.status = "Pending Synchronization";
                            response.documentNumber = request.DocumentNumber;
                            con.Close();
                            tranScope.Complete();
                            return Envelope<GetEinvoiceValidationResponse>.Result.Ok(response);
                        }

                        string sql;
                        // Both queries return the same five columns under the same names, so the
                        // reading loop below works for either table; only the document number
                        // column name differs.
                        if (string.Equals(source, "TRANS", StringComparison.OrdinalIgnoreCase))
                        {
                            sql = @"
                        SELECT DocumentDate,
                               EInvoiceEligibleSubmitDateFrom,
                               EInvoiceEligibleSubmitDateTo,
                               AcEInvoiceDocumentFlowID,
                               EInvoiceDocumentNumber_Consolidated
                        FROM AcEInvoiceTransactionM
                        WHERE DocumentNumber = @DocNo";
                        }
                        else
                        {
                            sql = @"
                        SELECT DocumentDate,
                               EInvoiceEligibleSubmitDateFrom,
                               EInvoiceEligibleSubmitDateTo,
                               AcEInvoiceDocumentFlowID,
                               EInvoiceDocumentNumber_Consolidated
                        FROM AcCSM
                        WHERE DocumentNo = @DocNo";
                        }

                        SqlCommand cmd = new SqlCommand(sql, con);
                        cmd.Parameters.AddWithValue("@DocNo", request.DocumentNumber);
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                // If several rows share the document number, each pass overwrites
                                // the response, so the last row read decides the status and date.
                                while (reader.Read())
                                {
                                    DateTime documentDate = Convert.ToDateTime(reader["DocumentDate"]);
                                    string consolidatedDocumentNumber = reader["EInvoiceDocumentNumber_Consolidated"]?.ToString();
                                    // The flow ID column is compared as text against status names;
                                    // a null value becomes an empty string and so maps to Not
                                    // Applicable.
                                    string flowId = reader["AcEInvoiceDocumentFlowID"]?.ToString() ?? "";
                                    // 2. Update Status by using returned data
                                    // 2.1 Get the latest status by using returned data
                                    if (flowId == "Ready to Submit" || flowId == "Open" || flowId == "Rejected" || flowId == "Validated - Failed" || flowId == "Submitted")
                                    {
                                        response.status = "Ready to Submit";
                                    }
                                    else if (flowId == "Validated - Success" || flowId == "Accepted")
                                    {
                                        response.status = "Validated - Success";
                                    }
                                    else
                                    {
                                        response.status = "Not Applicable";
                                    }
                                    response.documentDate = documentDate;
                                    response.documentNumber = request.DocumentNumber;
                                }
                            }
                            else
                            {
                                // Reached when the lookup above named a source table but the
                                // detail read of that table returned no rows.
                                return Envelope<GetEinvoiceValidationResponse>.Result.BadRequest(Resource.ValidationError_FailedToGetDataFromGalsaRoAcEInvoiceTransactionM, false);
                            }
                            reader.Close();
                        }
                        con.Close();
                    }
                    tranScope.Complete();
                    return Envelope<GetEinvoiceValidationResponse>.Result.Ok(response);
                }
            }

            // Reached only when validation produced errors; they are returned with HTTP 422.
            return Envelope<GetEinvoiceValidationResponse>.Result.AddErrors(validationErrors, HttpStatusCode.UnprocessableEntity);
        }
        /// <summary>
        /// True when the error map is non-null and holds at least one entry.
        /// </summary>
        private static bool CheckValidationErrors(Dictionary<string, string>? validationErrors)
        {
            return validationErrors != null && validationErrors.Any();
        }
    }
}
