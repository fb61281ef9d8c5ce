/*
 * Handles a batch request for e-invoice data. It runs an API-access check and a configuration-ID
 * validation, then opens a SQL Server connection from the stored configuration and gathers master
 * and detail rows for each requested document number. Numbers are first looked up in
 * AcEInvoiceTransactionM/AcEInvoiceTransactionD. Those still unmatched are looked up in
 * AcCSM/AcCSD, but only when the database's AcSystem version parses to at least 2025.4. Both paths
 * map rows into EInvoiceTransM objects, each holding its EInvoiceTransD lines, and append them to
 * one shared list while the not-found list shrinks. All reads share one ambient TransactionScope
 * and one MARS connection, and the list is returned as encrypted JSON beside the numbers that
 * matched neither source.
 */
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using Microsoft.Data.SqlClient;
using System.Net;
using Newtonsoft.Json;
using JalreTro.AppResources;
using Microsoft.EntityFrameworkCore;
using System.Transactions;
using System.Data;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetBatchEinvoiceData
{
	/// <summary>
	/// Answers GetBatchEinvoiceDataQuery through MediatR with an Envelope that holds either an
	/// error result or a GetBatchEinvoiceDataResponse. All the work happens in Handle, which
	/// returns at the first failing check and otherwise builds one response for the whole batch of
	/// document numbers.
	/// </summary>
	public class GetBatchEinvoiceDataQueryHandler : IRequestHandler<GetBatchEinvoiceDataQuery, Envelope<GetBatchEinvoiceDataResponse>>
	{
		/// <summary>
		/// Application database context, used for three things: the API-access check, the
		/// configuration-ID validation, and reading the AcGalsaroConfigurations row whose encoded
		/// connection string leads to the database that holds the documents.
		/// </summary>
		private readonly IApplicationDbContext _dbContext;

		/// <summary>
		/// Takes the context from the caller or container and only stores it; no query runs until
		/// Handle is called.
		/// </summary>
		public GetBatchEinvoiceDataQueryHandler(IApplicationDbContext dbContext)
		{
			_dbContext = dbContext;
		}

		/// <summary>
		/// Returns ServerError when API access is blocked and 422 with the validation messages when
		/// the configuration ID fails. It returns BadRequest when the matched masters or any one
		/// master's detail lines cannot be read, and Ok with the encrypted data otherwise. The
		/// cancellation token is passed only to the two validator calls; the SQL work after them is
		/// synchronous and does not observe it.
		/// </summary>
		public async Task<Envelope<GetBatchEinvoiceDataResponse>> Handle(GetBatchEinvoiceDataQuery request, CancellationToken cancellationToken)
		{
			// A new ValidatorHelper over the same context is built for each call and used for both
			// checks below.
			ValidatorHelper validatorHelper = new ValidatorHelper(_dbContext);

			// The access check comes first. When it returns false the handler stops here with
			// ServerError and the access-blocked message, and the field validation below never
			// runs.
			var isApiAccessAllowed = await validatorHelper.ValidateApiAccessAvailability(request.AcGalsaroConfigurationID, cancellationToken);
			if (!isApiAccessAllowed)
				return Envelope<GetBatchEinvoiceDataResponse>.Result.ServerError(Resource.APIError_APIAccessBlocked, false);

			// Each entry maps a field name to a deferred check and the message reported if that
			// check fails. Because the check is wrapped in a lambda, the database call happens
			// only when Validate invokes it. Another check would be added as another entry with
			// its own key.
			var validations = new Dictionary<string, (Func<Task<bool>>, string)>
			{
				{ "AcGalsaroConfigurationID", (() => validatorHelper.ValidateGalsaroConfigurationID(request.AcGalsaroConfigurationID, cancellationToken), Resource.ValidationError_InvalidGalsaroConfigID)},
			};

			// The result is a dictionary of failing keys and messages, or null. It is handed to
			// CheckValidationErrors to decide whether to stop.
			var validationErrors = await validatorHelper.Validate(validations);

			// A null or empty dictionary counts as success. Any entry stops the request with
			// UnprocessableEntity and the collected messages, before any connection to the
			// document database is opened.
			if (CheckValidationErrors(validationErrors))
			{
				return Envelope<GetBatchEinvoiceDataResponse>.Result.AddErrors(validationErrors, HttpStatusCode.UnprocessableEntity);
			}

			// Lets System.Transactions escalate the scope below to a distributed transaction,
			// which .NET supports only on Windows. On other platforms the flag stays at its
			// default and an escalation would throw instead of proceeding. The setting is a
			// process-wide static, so it also applies to every other scope in the process once
			// set.
			if (OperatingSystem.IsWindows())
			TransactionManager.ImplicitDistributedTransactions = true;
			// Reads the configuration row synchronously. Only its GalsaroConStr is used below,
			// decoded from Base64 into the connection string for the document database.
			var galsaroConfig = _dbContext.AcGalsaroConfigurations
				.FirstOrDefault(x => x.ID == request.AcGalsaroConfigurationID);

			// Shared result list: the AcEInvoiceTransaction path appends first, then the
			// cash-sales path, so output order is regular documents in reader order followed by
			// cash-sales documents in csFoundDocuments order.
			List<EInvoiceTransM> transactionList = new List<EInvoiceTransM>();
			// Replaced rather than filled: first by the numbers missing from the
			// AcEInvoiceTransaction tables, then by what is still missing after the cash-sales
			// lookup.
			List<string> notFoundDocuments = new List<string>();
			GetBatchEinvoiceDataResponse response = new GetBatchEinvoiceDataResponse();

			// ReadCommitted keeps the reads from seeing uncommitted changes. The one-minute
			// Timeout bounds the ambient transaction as a whole and is separate from each
			// command's own CommandTimeout set below.
			var transactionOptions = new TransactionOptions
			{
				IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
				Timeout = TimeSpan.FromMinutes(1)
			};

			// Required joins an ambient transaction if one exists or starts a new one. Enabled
			// lets that transaction flow across awaits, although no await follows inside the
			// scope. Every return inside the scope calls Complete first, so disposal at the end of
			// the using commits instead of rolling back; only SELECTs run, so committing just ends
			// the transaction. An exception skips Complete, and disposal then rolls back.
			using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions, TransactionScopeAsyncFlowOption.Enabled))
			{
				// The decoded string is concatenated straight onto the MARS keyword, so it must
				// already end with a ';' for the result to parse. MARS is required because each
				// master's detail reader is opened on this same connection while readerTransM is
				// still open; without it the second ExecuteReader throws. Opening inside the scope
				// enlists the connection in the ambient transaction.
				using (SqlConnection con = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr) + "MultipleActiveResultSets=true"))
				{
					con.Open();

					// Starts false. Only a version read and parsed at or above the minimum below
					// turns on the cash-sales lookup.
					bool isCashSalesSupported = false;
					// Any failure of the version probe, such as a missing AcSystem table or column
					// or a timeout, is caught below and leaves the flag false. That database is
					// then searched through the AcEInvoiceTransaction tables only.
					try
					{
						// TOP 1 without ORDER BY takes whichever row the server returns first, so
						// if AcSystem held several rows the one chosen would not be fixed.
						using (var cmdVer = new SqlCommand("SELECT TOP 1 SystemVersion FROM AcSystem", con))
						{
							// The probe gets 30 seconds, shorter than the 300 used for the
							// document queries below.
							cmdVer.CommandTimeout = 30;
							// ExecuteScalar gives null when AcSystem has no rows and DBNull when
							// the value is NULL.
							object? verObj = cmdVer.ExecuteScalar();
							// DBNull converts to an empty string, so both the no-row case and the
							// NULL case end as an empty string and skip the parsing below.
							string galsaroCompatibleVersion = verObj?.ToString()?.Trim() ?? string.Empty;

							if (!string.IsNullOrEmpty(galsaroCompatibleVersion))
							{
								// Keeps only the first space-separated token, so trailing text is
								// ignored. For example "2025.4.1 build7" yields "2025.4.1", and
								// leading spaces are dropped by RemoveEmptyEntries.
								var firstToken = galsaroCompatibleVersion.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
								// Version.TryParse needs two to four dot-separated integers.
								// "2025.4.1" parses; "v2025.4" or a bare "2025" does not, and an
								// unparsable token leaves the flag false.
								if (!string.IsNullOrEmpty(firstToken) && Version.TryParse(firstToken, out var currentVer))
								{
									// System.Version ordering treats the missing build part of
									// Version(2025, 4) as lower than any present one. So 2025.4
									// passes by equality, 2025.4.0 and 2025.4.7 pass as greater,
									// and 2025.3.99 or 2024.12 fail.
									var minSupported = new Version(2025, 4);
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
						// The exception is discarded, making the probe non-fatal; the handler
						// carries on with the regular lookup only.
						isCashSalesSupported = false;
					}

					// Builds a SQL string literal for each requested number by doubling every
					// apostrophe and wrapping the result in single quotes. For example ["INV1",
					// "O'NEIL"] becomes 'INV1','O''NEIL'. Duplicated request values are kept here
					// and cause only repeated IN entries.
					var documentNumbers = request.DocumentNumbers.Select(dn => $"'{dn.Replace("'", "''")}'");
					// The INNER JOIN to AcEInvoiceTransactionD means a master with no detail lines
					// counts as not found here and becomes a candidate for the cash-sales lookup.
					// DISTINCT collapses the one row per detail line back to one row per number.
					var sqlDocNo = $@"
						SELECT DISTINCT a.DocumentNumber
						FROM AcEInvoiceTransactionM a
						INNER JOIN AcEInvoiceTransactionD b ON b.AcEInvoiceTransactionMID = a.AcEInvoiceTransactionMID
						WHERE a.DocumentNumber IN ({string.Join(",", documentNumbers)})";

					// Five-minute command timeout, the same value used for every document query
					// that follows.
					var cmdDocNo = new SqlCommand(sqlDocNo, con);
					cmdDocNo.CommandTimeout = 300;

					var foundDocuments = new List<string>();
					// Collects each matched number as stored in the database; the number column is
					// selected directly, so its ToString gives the stored text.
					using (SqlDataReader reader = cmdDocNo.ExecuteReader())
					{
						while (reader.Read())
						{
							foundDocuments.Add(reader["DocumentNumber"].ToString()!);
						}
					}

					// Enumerable.Except removes duplicates and compares with ordinal string
					// equality. A requested value leaves the list only when the database returns
					// exactly the same characters. Example: request [A, B, B, C] and found [A]
					// give [B, C].
					notFoundDocuments = request.DocumentNumbers.Except(foundDocuments).ToList();

					// Numbers matched in AcCSM that have at least one AcCSD line; they drive the
					// cash-sales section further down.
					var csFoundDocuments = new List<string>();
					// The cash-sales tables are queried only when the version check passed and
					// something is still unmatched. Otherwise csFoundDocuments stays empty and the
					// whole cash-sales section is skipped.
					if (isCashSalesSupported && notFoundDocuments.Count > 0)
					{
						// Same apostrophe-doubling quoting as above, applied only to the
						// still-unmatched numbers.
						var csDocNumbers = notFoundDocuments.Select(dn => $"'{dn.Replace("'", "''")}'");
						// The INNER JOIN to AcCSD again requires at least one line per document;
						// DISTINCT returns each matched DocumentNo once.
						var sqlCsDocNo = $@"
                        SELECT DISTINCT m.DocumentNo
                        FROM AcCSM m
                        INNER JOIN AcCSD d ON d.DocumentNo = m.DocumentNo
                        WHERE m.DocumentNo IN ({string.Join(",", csDocNumbers)})";

						var cmdCsDocNo = new SqlCommand(sqlCsDocNo, con);
						cmdCsDocNo.CommandTimeout = 300;

						using (SqlDataReader reader = cmdCsDocNo.ExecuteReader())
						{
							while (reader.Read())
							{
								csFoundDocuments.Add(reader["DocumentNo"].ToString()!);
							}
						}
						// Continues the example: if AcCSM matches B, csFoundDocuments is [B] and
						// the not-found list shrinks from [B, C] to [C].
						notFoundDocuments = notFoundDocuments.Except(csFoundDocuments).ToList();
					}

					// Re-quotes the numbers as the database returned them, not as they were sent,
					// so the master query matches the stored values. The count check skips the
					// master query entirely when nothing matched, which avoids building an empty
					// IN list.
					var foundDocumentNumbers = foundDocuments.Select(dn => $"'{dn.Replace("'", "''")}'").ToList();
					// When no regular document matched, the handler goes straight to the
					// cash-sales section without opening the master reader.
					if (foundDocumentNumbers.Count > 0)
					{
            // Selects every master row for the matched numbers. The INNER JOIN to AcLocation drops
            // a master whose location has no AcLocation row. The LEFT JOIN to
            // AcEInvoiceDocumentType keeps masters without a type, whose description then reads as
            // an empty string. A number with several master rows yields one EInvoiceTransM per
            // row.
            var sqlTransM = $@"
							SELECT a.AcEInvoiceTransactionMID, a.YearMonthID, a.AcCompanyID, a.AcLocationID, a.DocumentSource, a.DocumentType, a.DocumentDate, a.DocumentCardID, a.DocumentNumber, 
							a.ReferenceNumber, a.IsEnableEInvoiceMYS, a.AcEInvoiceDocumentFlowID, a.AcEInvoiceDocumentStatusID, a.AcEInvoiceDocumentOverallStatusID, a.ConsolidatedEInvoiceEligibleSubmitDateFrom, 
							a.ConsolidatedEInvoiceEligibleSubmitDateTo, a.ConsolidatedEInvoiceScheduledSubmitDate, a.EInvoiceEligibleSubmitDateFrom, a.EInvoiceEligibleSubmitDateTo, a.EInvoiceEligibleScheduledSubmitDate, 
							a.EInvoiceEligibleRequestRejectDateFrom, a.EInvoiceEligibleRequestRejectDateTo, a.EInvoiceEligibleCancelDateFrom, a.EInvoiceEligibleCancelDateTo, a.IsConsolidatedEInvoice, 
							a.EInvoiceDocumentNumber_Consolidated, a.EInvoiceVersion, a.AcEInvoiceDocumentTypeID, a.EInvoiceDocumentNumber, 
							a.EInvoiceValidationUUID_Original, a.EInvoiceCancelReason, a.EInvoiceDate, a.EInvoiceDateTime, a.EInvoiceIssuerDigitalSignature, a.AcEInvoiceCurrencyID, a.EInvoiceCurrencyRate, a.AcEInvoiceBillingFrequencyID, 
							a.EInvoiceBillingPeriodStartDate, a.EInvoiceBillingPeriodEndDate, a.AcEInvoiceItemTaxTypeID_Document, a.EInvoiceDocumentTaxAmountPerTaxType, a.EInvoiceDocumentTotalTaxableAmountPerTaxType, 
							a.EInvoiceDocumentTaxExemptionDetails, a.EInvoiceDocumentAmountExemptedFromTax, a.EInvoiceTotalExcludingTax, a.EInvoiceTotalIncludingTax, a.EInvoiceTotalNetAmount, a.EInvoiceTotalDiscountValue, 
							a.EInvoiceTotalFeeChargeAmount, a.EInvoiceTotalTaxAmount, a.EInvoiceTotalPayableAmount, a.EInvoiceRoundingAmount, a.AcEInvoicePaymentModeID, a.EInvoiceSupplierBankAccountNumber, a.EInvoicePaymentTerms, 
							a.EInvoicePrePaymentAmount, a.EInvoicePrePaymentDate, a.EInvoicePrePaymentDateTime, a.EInvoicePrePaymentReferenceNumber, a.EInvoiceBillReferenceNumber, a.EInvoiceIsShippingRecipientApplicable, 
							a.EInvoiceIsBillingSameAsShipping, a.EInvoiceShippingRecipientName, a.EInvoiceShippingRecipientAddressLine0, a.EInvoiceShippingRecipientAddressLine1, a.EInvoiceShippingRecipientAddressLine2, 
							a.EInvoiceShippingRecipientAddressPostalZone, a.EInvoiceShippingRecipientAddressCityName, a.AcEInvoiceAddressStateID_ShippingRecipient, a.AcEInvoiceAddressCountryID_ShippingRecipient, 
							a.EInvoiceShippingRecipientTIN, a.EInvoiceShippingRecipientRegNumber, a.EInvoiceShippingRecipientIsMalaysian, a.EInvoiceShippingRecipientRegType, a.EInvoiceShippingRecipientRegNumber_NRIC, 
							a.EInvoiceShippingRecipientRegNumber_PASSPORT, a.EInvoiceShippingRecipientRegNumber_BRN, a.EInvoiceShippingRecipientRegNumber_ARMY, a.EInvoiceCustomsFormReferenceNumber, a.EInvoiceIncoterms, 
							a.EInvoiceFreeTradeAgreement, a.EInvoiceAuthorisationNumberForCertifiedExporter, a.EInvoiceCustomsFormNo2ReferenceNumber, a.EInvoiceAdditionalDiscountAmount, a.EInvoiceAdditionalFeeAmount, 
							a.EInvoiceOtherChargesIsEnabled, a.EInvoiceOtherChargesAmount, a.EInvoiceOtherChargesReason, a.EInvoiceSubmissionUUID, a.EInvoiceValidationUUID, a.EInvoiceValidationDateTime, a.EInvoiceValidationDate, 
							a.EInvoiceValidationLink, 
							a.EInvoiceRegName_Buyer, a.EInvoiceRegTIN_Buyer, a.EInvoiceRegNumber_Buyer, a.EInvoiceBuyerIsMalaysian, a.EInvoiceBuyerRegType, a.EInvoiceBuyerRegNumber_NRIC, 
							a.EInvoiceBuyerRegNumber_PASSPORT, a.EInvoiceBuyerRegNumber_BRN, a.EInvoiceBuyerRegNumber_ARMY, a.EInvoiceRegSSTNumber_Buyer, a.EInvoiceRegEmail_Buyer, a.EInvoiceAddressLine0_Buyer, 
							a.EInvoiceAddressLine1_Buyer, a.EInvoiceAddressLine2_Buyer, a.EInvoiceAddressPostalZone_Buyer, a.EInvoiceAddressCityName_Buyer, a.AcEInvoiceAddressStateID_Buyer, a.AcEInvoiceAddressCountryID_Buyer, 
							a.EInvoiceRegContactNumber_Buyer, 
							a.EInvoiceRegName_Supplier, a.EInvoiceRegTIN_Supplier, a.EInvoiceRegNumber_Supplier, a.EInvoiceSupplierIsMalaysian, a.EInvoiceSupplierRegType, a.EInvoiceSupplierRegNumber_NRIC, 
							a.EInvoiceSupplierRegNumber_PASSPORT, a.EInvoiceSupplierRegNumber_BRN, a.EInvoiceSupplierRegNumber_ARMY, a.EInvoiceRegSSTNumber_Supplier, 
							a.EInvoiceRegTourismTaxRegNumber_Supplier, a.EInvoiceRegEmail_Supplier, a.AcEInvoiceSupplierMSICID_Supplier, a.EInvoiceRegBusinessActivityDescription_Supplier, 
							a.EInvoiceAddressLine0_Supplier, a.EInvoiceAddressLine1_Supplier, a.EInvoiceAddressLine2_Supplier, a.EInvoiceAddressPostalZone_Supplier, a.EInvoiceAddressCityName_Supplier, 
							a.AcEInvoiceAddressStateID_Supplier, a.AcEInvoiceAddressCountryID_Supplier, a.EInvoiceRegContactNumber_Supplier, 
							b.AcLocationDesc, c.AcEInvoiceDocumentTypeDesc 
							FROM AcEInvoiceTransactionM a 
							JOIN AcLocation b ON b.AcLocationID = a.AcLocationID 
							LEFT JOIN AcEInvoiceDocumentType c ON c.AcEInvoiceDocumentTypeID = a.AcEInvoiceDocumentTypeID 
							WHERE a.DocumentNumber IN ({string.Join(",", foundDocumentNumbers)})";

						// Same 300-second timeout. The reader opened from this command stays open
						// for the whole loop, while a detail command runs beside it for each row.
						var cmdTransM = new SqlCommand(sqlTransM, con);
						cmdTransM.CommandTimeout = 300;

						using (SqlDataReader readerTransM = cmdTransM.ExecuteReader())
						{
							// HasRows is false when the AcLocation join removes every matched
							// master. The handler then completes the scope and fails the whole
							// batch with the master-data BadRequest.
							if (readerTransM.HasRows)
							{
								while (readerTransM.Read())
								{
									// Mapping rules for the block below: text columns go through
									// ToString, so a NULL becomes an empty string, and the
									// trailing ! only silences nullable warnings. Nullable dates
									// become null, decimals fall back to 0, and Y/N flags become
									// bools.
									EInvoiceTransM transactionM = new EInvoiceTransM();
									transactionM.AcEInvoiceTransactionMID = readerTransM["AcEInvoiceTransactionMID"].ToString()!;
									transactionM.AcEInvoiceDocumentFlowID = readerTransM["AcEInvoiceDocumentFlowID"].ToString()!;
									// YearMonthID and DocumentDate are converted without a NULL
									// check. Convert throws InvalidCastException on DBNull, so
									// these columns must hold values. An exception leaves Handle
									// uncaught, and the scope is then disposed without Complete.
									transactionM.YearMonthID = Convert.ToInt32(readerTransM["YearMonthID"]);
									transactionM.AcCompanyID = readerTransM["AcCompanyID"].ToString()!;
									transactionM.AcLocationID = readerTransM["AcLocationID"].ToString()!;
									transactionM.DocumentSource = readerTransM["DocumentSource"].ToString()!;
									transactionM.DocumentType = readerTransM["DocumentType"].ToString()!;
									transactionM.DocumentDate = Convert.ToDateTime(readerTransM["DocumentDate"]);
									transactionM.DocumentCardID = readerTransM["DocumentCardID"].ToString()!;
									transactionM.DocumentNumber = readerTransM["DocumentNumber"].ToString()!;
									transactionM.ReferenceNumber = readerTransM["ReferenceNumber"].ToString()!;
									transactionM.AcEInvoiceDocumentStatusID = readerTransM["AcEInvoiceDocumentStatusID"].ToString()!;
									transactionM.AcEInvoiceDocumentOverallStatusID = readerTransM["AcEInvoiceDocumentOverallStatusID"].ToString()!;
									// The name-based IsDBNull is the System.Data reader extension,
									// hence that using directive. A NULL date yields null rather
									// than DateTime.MinValue, so callers can tell an unset date
									// from a set one.
									transactionM.ConsolidatedEInvoiceEligibleSubmitDateFrom = readerTransM.IsDBNull("ConsolidatedEInvoiceEligibleSubmitDateFrom")
										? null : Convert.ToDateTime(readerTransM["ConsolidatedEInvoiceEligibleSubmitDateFrom"]);
									transactionM.ConsolidatedEInvoiceEligibleSubmitDateTo = readerTransM.IsDBNull("ConsolidatedEInvoiceEligibleSubmitDateTo")
										? null : Convert.ToDateTime(readerTransM["ConsolidatedEInvoiceEligibleSubmitDateTo"]);
									transactionM.ConsolidatedEInvoiceScheduledSubmitDate = readerTransM.IsDBNull("ConsolidatedEInvoiceScheduledSubmitDate")
										? null : Convert.ToDateTime(readerTransM["ConsolidatedEInvoiceScheduledSubmitDate"]);
									transactionM.EInvoiceEligibleSubmitDateFrom = readerTransM.IsDBNull("EInvoiceEligibleSubmitDateFrom")
										? null : Convert.ToDateTime(readerTransM["EInvoiceEligibleSubmitDateFrom"]);
									transactionM.EInvoiceEligibleSubmitDateTo = readerTransM.IsDBNull("EInvoiceEligibleSubmitDateTo")
										? null : Convert.ToDateTime(readerTransM["EInvoiceEligibleSubmitDateTo"]);
									transactionM.EInvoiceEligibleScheduledSubmitDate = readerTransM.IsDBNull("EInvoiceEligibleScheduledSubmitDate")
										? null : Convert.ToDateTime(readerTransM["EInvoiceEligibleScheduledSubmitDate"]);
									transactionM.EInvoiceEligibleRequestRejectDateFrom = readerTransM.IsDBNull("EInvoiceEligibleRequestRejectDateFrom")
										? null : Convert.ToDateTime(readerTransM["EInvoiceEligibleRequestRejectDateFrom"]);
									transactionM.EInvoiceEligibleRequestRejectDateTo = readerTransM.IsDBNull("EInvoiceEligibleRequestRejectDateTo")
										? null : Convert.ToDateTime(readerTransM["EInvoiceEligibleRequestRejectDateTo"]);
									transactionM.EInvoiceEligibleCancelDateFrom = readerTransM.IsDBNull("EInvoiceEligibleCancelDateFrom")
										? null : Convert.ToDateTime(readerTransM["EInvoiceEligibleCancelDateFrom"]);
									transactionM.EInvoiceEligibleCancelDateTo = readerTransM.IsDBNull("EInvoiceEligibleCancelDateTo")
										? null : Convert.ToDateTime(readerTransM["EInvoiceEligibleCancelDateTo"]);
									// Only the exact text "Y" gives true. "N", lower-case "y", an
									// empty string and NULL (which reads as "") all give false,
									// because the ternary feeds 1 or 0 into Convert.ToBoolean.
									transactionM.IsConsolidatedEInvoice = Convert.ToBoolean(readerTransM["IsConsolidatedEInvoice"].ToString() == "Y" ? 1 : 0);
									transactionM.EInvoiceDocumentNumber_Consolidated = readerTransM["EInvoiceDocumentNumber_Consolidated"].ToString()!;
									transactionM.EInvoiceVersion = readerTransM["EInvoiceVersion"].ToString()!;
									transactionM.AcEInvoiceDocumentTypeID = readerTransM["AcEInvoiceDocumentTypeID"].ToString()!;
									transactionM.EInvoiceDocumentNumber = readerTransM["EInvoiceDocumentNumber"].ToString()!;
									transactionM.EInvoiceValidationUUID_Original = readerTransM["EInvoiceValidationUUID_Original"].ToString()!;
									transactionM.EInvoiceCancelReason = readerTransM["EInvoiceCancelReason"].ToString()!;
									transactionM.EInvoiceDate = readerTransM.IsDBNull("EInvoiceDate") ? null
										: Convert.ToDateTime(readerTransM["EInvoiceDate"]);
									transactionM.EInvoiceDateTime = readerTransM.IsDBNull("EInvoiceDateTime") ? null
										: Convert.ToDateTime(readerTransM["EInvoiceDateTime"]);
									transactionM.EInvoiceIssuerDigitalSignature = readerTransM["EInvoiceIssuerDigitalSignature"].ToString()!;
									transactionM.AcEInvoiceCurrencyID = readerTransM["AcEInvoiceCurrencyID"].ToString()!;
									// NULL decimals become 0, the same pattern used for every
									// amount, rate and total below. A zero in the output therefore
									// does not show whether the column was NULL or actually zero.
									transactionM.EInvoiceCurrencyRate = readerTransM.IsDBNull("EInvoiceCurrencyRate") ? 0 : Convert.ToDecimal(readerTransM["EInvoiceCurrencyRate"]);
									transactionM.AcEInvoiceBillingFrequencyID = readerTransM["AcEInvoiceBillingFrequencyID"].ToString()!;
									transactionM.EInvoiceBillingPeriodStartDate = readerTransM.IsDBNull("EInvoiceBillingPeriodStartDate") ? null
										: Convert.ToDateTime(readerTransM["EInvoiceBillingPeriodStartDate"]);
									transactionM.EInvoiceBillingPeriodEndDate = readerTransM.IsDBNull("EInvoiceBillingPeriodEndDate") ? null
										: Convert.ToDateTime(readerTransM["EInvoiceBillingPeriodEndDate"]);
									transactionM.AcEInvoiceItemTaxTypeID_Document = readerTransM["AcEInvoiceItemTaxTypeID_Document"].ToString()!;
									transactionM.EInvoiceDocumentTaxAmountPerTaxType = readerTransM.IsDBNull("EInvoiceDocumentTaxAmountPerTaxType") ? 0 : Convert.ToDecimal(readerTransM["EInvoiceDocumentTaxAmountPerTaxType"]);
									transactionM.EInvoiceDocumentTotalTaxableAmountPerTaxType = readerTransM.IsDBNull("EInvoiceDocumentTotalTaxableAmountPerTaxType") ? 0 : Convert.ToDecimal(readerTransM["EInvoiceDocumentTotalTaxableAmountPerTaxType"]);
									transactionM.EInvoiceDocumentTaxExemptionDetails = readerTransM["EInvoiceDocumentTaxExemptionDetails"].ToString()!;
									transactionM.EInvoiceDocumentAmountExemptedFromTax = readerTransM.IsDBNull("EInvoiceDocumentAmountExemptedFromTax") ? 0 : Convert.ToDecimal(readerTransM["EInvoiceDocumentAmountExemptedFromTax"]);
									transactionM.EInvoiceTotalExcludingTax = readerTransM.IsDBNull("EInvoiceTotalExcludingTax") ? 0 : Convert.ToDecimal(readerTransM["EInvoiceTotalExcludingTax"]);
									transactionM.EInvoiceTotalIncludingTax = readerTransM.IsDBNull("EInvoiceTotalIncludingTax") ? 0 : Convert.ToDecimal(readerTransM["EInvoiceTotalIncludingTax"]);
									transactionM.EInvoiceTotalNetAmount = readerTransM.IsDBNull("EInvoiceTotalNetAmount") ? 0 : Convert.ToDecimal(readerTransM["EInvoiceTotalNetAmount"]);
									transactionM.EInvoiceTotalDiscountValue = readerTransM.IsDBNull("EInvoiceTotalDiscountValue") ? 0 : Convert.ToDecimal(readerTransM["EInvoiceTotalDiscountValue"]);
									transactionM.EInvoiceTotalFeeChargeAmount = readerTransM.IsDBNull("EInvoiceTotalFeeChargeAmount") ? 0 : Convert.ToDecimal(readerTransM["EInvoiceTotalFeeChargeAmount"]);
									transactionM.EInvoiceTotalTaxAmount = readerTransM.IsDBNull("EInvoiceTotalTaxAmount") ? 0 : Convert.ToDecimal(readerTransM["EInvoiceTotalTaxAmount"]);
									transactionM.EInvoiceTotalPayableAmount = readerTransM.IsDBNull("EInvoiceTotalPayableAmount") ? 0 : Convert.ToDecimal(readerTransM["EInvoiceTotalPayableAmount"]);
									transactionM.EInvoiceRoundingAmount = readerTransM.IsDBNull("EInvoiceRoundingAmount") ? 0 : Convert.ToDecimal(readerTransM["EInvoiceRoundingAmount"]);
									transactionM.AcEInvoicePaymentModeID = readerTransM["AcEInvoicePaymentModeID"].ToString()!;
									transactionM.EInvoiceSupplierBankAccountNumber = readerTransM["EInvoiceSupplierBankAccountNumber"].ToString()!;
									transactionM.EInvoicePaymentTerms = readerTransM["EInvoicePaymentTerms"].ToString()!;
									transactionM.EInvoicePrePaymentAmount = readerTransM.IsDBNull("EInvoicePrePaymentAmount") ? 0 : Convert.ToDecimal(readerTransM["EInvoicePrePaymentAmount"]);
									transactionM.EInvoicePrePaymentDate = readerTransM.IsDBNull("EInvoicePrePaymentDate") ? null
										: Convert.ToDateTime(readerTransM["EInvoicePrePaymentDate"]);
									transactionM.EInvoicePrePaymentDateTime = readerTransM.IsDBNull("EInvoicePrePaymentDateTime") ? null
										: Convert.ToDateTime(readerTransM["EInvoicePrePaymentDateTime"]);
									transactionM.EInvoicePrePaymentReferenceNumber = readerTransM["EInvoicePrePaymentReferenceNumber"].ToString()!;
									transactionM.EInvoiceBillReferenceNumber = readerTransM["EInvoiceBillReferenceNumber"].ToString()!;
									// Same "Y"-only rule as IsConsolidatedEInvoice: each of these
									// yes/no columns becomes true only for the exact text "Y".
									transactionM.EInvoiceIsShippingRecipientApplicable = Convert.ToBoolean(readerTransM["EInvoiceIsShippingRecipientApplicable"].ToString() == "Y" ? 1 : 0);
									transactionM.EInvoiceIsBillingSameAsShipping = Convert.ToBoolean(readerTransM["EInvoiceIsBillingSameAsShipping"].ToString() == "Y" ? 1 : 0);
									transactionM.EInvoiceShippingRecipientName = readerTransM["EInvoiceShippingRecipientName"].ToString()!;
									transactionM.EInvoiceShippingRecipientAddressLine0 = readerTransM["EInvoiceShippingRecipientAddressLine0"].ToString()!;
									transactionM.EInvoiceShippingRecipientAddressLine1 = readerTransM["EInvoiceShippingRecipientAddressLine1"].ToString()!;
									transactionM.EInvoiceShippingRecipientAddressLine2 = readerTransM["EInvoiceShippingRecipientAddressLine2"].ToString()!;
									transactionM.EInvoiceShippingRecipientAddressPostalZone = readerTransM["EInvoiceShippingRecipientAddressPostalZone"].ToString()!;
									transactionM.EInvoiceShippingRecipientAddressCityName = readerTransM["EInvoiceShippingRecipientAddressCityName"].ToString()!;
									transactionM.AcEInvoiceAddressStateID_ShippingRecipient = readerTransM["AcEInvoiceAddressStateID_ShippingRecipient"].ToString()!;
									transactionM.AcEInvoiceAddressCountryID_ShippingRecipient = readerTransM["AcEInvoiceAddressCountryID_ShippingRecipient"].ToString()!;
									transactionM.EInvoiceShippingRecipientTIN = readerTransM["EInvoiceShippingRecipientTIN"].ToString()!;
									transactionM.EInvoiceShippingRecipientRegNumber = readerTransM["EInvoiceShippingRecipientRegNumber"].ToString()!;
									transactionM.EInvoiceShippingRecipientIsMalaysian = Convert.ToBoolean(readerTransM["EInvoiceShippingRecipientIsMalaysian"].ToString() == "Y" ? 1 : 0);
									transactionM.EInvoiceShippingRecipientRegType = readerTransM["EInvoiceShippingRecipientRegType"].ToString()!;
									transactionM.EInvoiceShippingRecipientRegNumber_NRIC = readerTransM["EInvoiceShippingRecipientRegNumber_NRIC"].ToString()!;
									transactionM.EInvoiceShippingRecipientRegNumber_PASSPORT = readerTransM["EInvoiceShippingRecipientRegNumber_PASSPORT"].ToString()!;
									transactionM.EInvoiceShippingRecipientRegNumber_BRN = readerTransM["EInvoiceShippingRecipientRegNumber_BRN"].ToString()!;
									transactionM.EInvoiceShippingRecipientRegNumber_ARMY = readerTransM["EInvoiceShippingRecipientRegNumber_ARMY"].ToString()!;
									transactionM.EInvoiceCustomsFormReferenceNumber = readerTransM["EInvoiceCustomsFormReferenceNumber"].ToString()!;
									transactionM.EInvoiceIncoterms = readerTransM["EInvoiceIncoterms"].ToString()!;
									transactionM.EInvoiceFreeTradeAgreement = readerTransM["EInvoiceFreeTradeAgreement"].ToString()!;
									transactionM.EInvoiceAuthorisationNumberForCertifiedExporter = readerTransM["EInvoiceAuthorisationNumberForCertifiedExporter"].ToString()!;
									transactionM.EInvoiceCustomsFormNo2ReferenceNumber = readerTransM["EInvoiceCustomsFormNo2ReferenceNumber"].ToString()!;
									transactionM.EInvoiceAdditionalDiscountAmount = readerTransM.IsDBNull("EInvoiceAdditionalDiscountAmount") ? 0 : Convert.ToDecimal(readerTransM["EInvoiceAdditionalDiscountAmount"]);
									transactionM.EInvoiceAdditionalFeeAmount = readerTransM.IsDBNull("EInvoiceAdditionalFeeAmount") ? 0 : Convert.ToDecimal(readerTransM["EInvoiceAdditionalFeeAmount"]);
									transactionM.EInvoiceOtherChargesIsEnabled = Convert.ToBoolean(readerTransM["EInvoiceOtherChargesIsEnabled"].ToString() == "Y" ? 1 : 0);
									transactionM.EInvoiceOtherChargesAmount = readerTransM.IsDBNull("EInvoiceOtherChargesAmount") ? 0 : Convert.ToDecimal(readerTransM["EInvoiceOtherChargesAmount"]);
									transactionM.EInvoiceOtherChargesReason = readerTransM["EInvoiceOtherChargesReason"].ToString()!;
									transactionM.EInvoiceSubmissionUUID = readerTransM["EInvoiceSubmissionUUID"].ToString()!;
									transactionM.EInvoiceValidationUUID = readerTransM["EInvoiceValidationUUID"].ToString()!;
									transactionM.EInvoiceValidationDateTime = readerTransM.IsDBNull("EInvoiceValidationDateTime") ? null
										: Convert.ToDateTime(readerTransM["EInvoiceValidationDateTime"]);
									transactionM.EInvoiceValidationDate = readerTransM.IsDBNull("EInvoiceValidationDate") ? null
										: Convert.ToDateTime(readerTransM["EInvoiceValidationDate"]);
									transactionM.EInvoiceValidationLink = readerTransM["EInvoiceValidationLink"].ToString()!;
									transactionM.EInvoiceRegName_Buyer = readerTransM["EInvoiceRegName_Buyer"].ToString()!;
									transactionM.EInvoiceRegTIN_Buyer = readerTransM["EInvoiceRegTIN_Buyer"].ToString()!;
									transactionM.EInvoiceRegNumber_Buyer = readerTransM["EInvoiceRegNumber_Buyer"].ToString()!;
									transactionM.EInvoiceBuyerIsMalaysian = Convert.ToBoolean(readerTransM["EInvoiceBuyerIsMalaysian"].ToString() == "Y" ? 1 : 0);
									transactionM.EInvoiceBuyerRegType = readerTransM["EInvoiceBuyerRegType"].ToString()!;
									transactionM.EInvoiceBuyerRegNumber_NRIC = readerTransM["EInvoiceBuyerRegNumber_NRIC"].ToString()!;
									transactionM.EInvoiceBuyerRegNumber_PASSPORT = readerTransM["EInvoiceBuyerRegNumber_PASSPORT"].ToString()!;
									transactionM.EInvoiceBuyerRegNumber_BRN = readerTransM["EInvoiceBuyerRegNumber_BRN"].ToString()!;
									transactionM.EInvoiceBuyerRegNumber_ARMY = readerTransM["EInvoiceBuyerRegNumber_ARMY"].ToString()!;
									transactionM.EInvoiceRegSSTNumber_Buyer = readerTransM["EInvoiceRegSSTNumber_Buyer"].ToString()!;
									transactionM.EInvoiceRegEmail_Buyer = readerTransM["EInvoiceRegEmail_Buyer"].ToString()!;
									transactionM.EInvoiceAddressLine0_Buyer = readerTransM["EInvoiceAddressLine0_Buyer"].ToString()!;
									transactionM.EInvoiceAddressLine1_Buyer = readerTransM["EInvoiceAddressLine1_Buyer"].ToString()!;
									transactionM.EInvoiceAddressLine2_Buyer = readerTransM["EInvoiceAddressLine2_Buyer"].ToString()!;
									transactionM.EInvoiceAddressPostalZone_Buyer = readerTransM["EInvoiceAddressPostalZone_Buyer"].ToString()!;
									transactionM.EInvoiceAddressCityName_Buyer = readerTransM["EInvoiceAddressCityName_Buyer"].ToString()!;
									transactionM.AcEInvoiceAddressStateID_Buyer = readerTransM["AcEInvoiceAddressStateID_Buyer"].ToString()!;
									transactionM.AcEInvoiceAddressCountryID_Buyer = readerTransM["AcEInvoiceAddressCountryID_Buyer"].ToString()!;
									transactionM.EInvoiceRegContactNumber_Buyer = readerTransM["EInvoiceRegContactNumber_Buyer"].ToString()!;
									transactionM.EInvoiceRegName_Supplier = readerTransM["EInvoiceRegName_Supplier"].ToString()!;
									transactionM.EInvoiceRegTIN_Supplier = readerTransM["EInvoiceRegTIN_Supplier"].ToString()!;
									transactionM.EInvoiceRegNumber_Supplier = readerTransM["EInvoiceRegNumber_Supplier"].ToString()!;
									transactionM.EInvoiceSupplierIsMalaysian = Convert.ToBoolean(readerTransM["EInvoiceSupplierIsMalaysian"].ToString() == "Y" ? 1 : 0);
									transactionM.EInvoiceSupplierRegType = readerTransM["EInvoiceSupplierRegType"].ToString()!;
									transactionM.EInvoiceSupplierRegNumber_NRIC = readerTransM["EInvoiceSupplierRegNumber_NRIC"].ToString()!;
									transactionM.EInvoiceSupplierRegNumber_PASSPORT = readerTransM["EInvoiceSupplierRegNumber_PASSPORT"].ToString()!;
									transactionM.EInvoiceSupplierRegNumber_BRN = readerTransM["EInvoiceSupplierRegNumber_BRN"].ToString()!;
									transactionM.EInvoiceSupplierRegNumber_ARMY = readerTransM["EInvoiceSupplierRegNumber_ARMY"].ToString()!;
									transactionM.EInvoiceRegSSTNumber_Supplier = readerTransM["EInvoiceRegSSTNumber_Supplier"].ToString()!;
									transactionM.EInvoiceRegTourismTaxRegNumber_Supplier = readerTransM["EInvoiceRegTourismTaxRegNumber_Supplier"].ToString()!;
									transactionM.EInvoiceRegEmail_Supplier = readerTransM["EInvoiceRegEmail_Supplier"].ToString()!;
									transactionM.AcEInvoiceSupplierMSICID_Supplier = readerTransM["AcEInvoiceSupplierMSICID_Supplier"].ToString()!;
									transactionM.EInvoiceRegBusinessActivityDescription_Supplier = readerTransM["EInvoiceRegBusinessActivityDescription_Supplier"].ToString()!;
									transactionM.EInvoiceAddressLine0_Supplier = readerTransM["EInvoiceAddressLine0_Supplier"].ToString()!;
									transactionM.EInvoiceAddressLine1_Supplier = readerTransM["EInvoiceAddressLine1_Supplier"].ToString()!;
									transactionM.EInvoiceAddressLine2_Supplier = readerTransM["EInvoiceAddressLine2_Supplier"].ToString()!;
									transactionM.EInvoiceAddressPostalZone_Supplier = readerTransM["EInvoiceAddressPostalZone_Supplier"].ToString()!;
									transactionM.EInvoiceAddressCityName_Supplier = readerTransM["EInvoiceAddressCityName_Supplier"].ToString()!;
									transactionM.AcEInvoiceAddressStateID_Supplier = readerTransM["AcEInvoiceAddressStateID_Supplier"].ToString()!;
									transactionM.AcEInvoiceAddressCountryID_Supplier = readerTransM["AcEInvoiceAddressCountryID_Supplier"].ToString()!;
									transactionM.EInvoiceRegContactNumber_Supplier = readerTransM["EInvoiceRegContactNumber_Supplier"].ToString()!;
									transactionM.AcEInvoiceDocumentTypeDesc = readerTransM["AcEInvoiceDocumentTypeDesc"].ToString()!;

									// A fresh list for this master's lines, attached only after
									// every line has been read.
									List<EInvoiceTransD> transactionDList = new List<EInvoiceTransD>();
									// Fetches the lines by document number, not by master ID,
									// joining the master to its detail rows. The LEFT JOIN to
									// AcCSD on document number and item number brings in
									// PositionNo when a cash-sales line with the same number and
									// item exists, and NULL otherwise.
									string sqlTransD = @"
										SELECT a.AcEInvoiceTransactionMID, b.AcEInvoiceTransactionDID, b.YearMonthID, b.AcCompanyID, b.AcLocationID, b.DocumentSource, b.DocumentType, b.DocumentDate, 
										b.DocumentCardID, b.DocumentNumber, b.DocumentItemNo, b.ReferenceNumber, b.AcEInvoiceItemClassificationID, b.EInvoiceItemDescription, b.EInvoiceItemUnitPrice, 
										b.AcEInvoiceItemTaxTypeID, b.EInvoiceItemTaxRate, b.EInvoiceItemTaxAmount, b.EInvoiceItemTaxExemptionDetails, b.EInvoiceItemAmountExemptedFromTax, b.EInvoiceItemSubTotal, 
										b.EInvoiceItemTotalExcludingTax, b.EInvoiceItemQuantity, b.EInvoiceItemMeasurement, b.EInvoiceItemDiscountRate, b.EInvoiceItemDiscountAmount, b.EInvoiceItemFeeChargeRate, 
										b.EInvoiceItemFeeChargeAmount, b.EInvoiceItemProductTariffCode, b.AcEInvoiceItemOriginCountryID, c.PositionNo
										FROM AcEInvoiceTransactionM a 
										JOIN AcEInvoiceTransactionD b ON b.AcEInvoiceTransactionMID = a.AcEInvoiceTransactionMID 
										LEFT JOIN AcCSD c ON c.DocumentNo = a.DocumentNumber and c.ItemNo = b.DocumentItemNo
										WHERE a.DocumentNumber = @DocumentNumber";

									// Unlike the IN lists above, the document number is bound as a
									// parameter. The command runs while readerTransM is still
									// positioned on the current master, which is why the
									// connection needs MARS.
									SqlCommand cmdTransD = new SqlCommand(sqlTransD, con);
									cmdTransD.CommandTimeout = 300;
									cmdTransD.Parameters.AddWithValue("@DocumentNumber", transactionM.DocumentNumber);

									using (SqlDataReader readerTransD = cmdTransD.ExecuteReader())
									{
										// A master with no lines aborts the entire batch. Masters
										// already collected are discarded and the response is a
										// BadRequest with the detail-data message. The cash-sales
										// path below skips such a document instead.
										if (readerTransD.HasRows)
										{
											while (readerTransD.Read())
											{
												EInvoiceTransD transactionD = new EInvoiceTransD();
												transactionD.AcEInvoiceTransactionDID = readerTransD["AcEInvoiceTransactionDID"].ToString()!;
												transactionD.AcEInvoiceTransactionMID = readerTransD["AcEInvoiceTransactionMID"].ToString()!;
												transactionD.EInvoiceDocumentNumber = readerTransD["DocumentNumber"].ToString()!;
												// DocumentItemNo has no NULL check, so like
												// YearMonthID it must hold a value or Convert
												// throws.
												transactionD.DocumentItemNo = Convert.ToInt32(readerTransD["DocumentItemNo"]);
												transactionD.AcEInvoiceItemClassificationID = readerTransD["AcEInvoiceItemClassificationID"].ToString()!;
												transactionD.EInvoiceItemDescription = readerTransD["EInvoiceItemDescription"].ToString()!;
												// Written with a negated test but equivalent to the
												// other amounts: a NULL unit price becomes 0.
												transactionD.EInvoiceItemUnitPrice = !readerTransD.IsDBNull("EInvoiceItemUnitPrice") ? Convert.ToDecimal(readerTransD["EInvoiceItemUnitPrice"]) : 0;
												transactionD.AcEInvoiceItemTaxTypeID = readerTransD["AcEInvoiceItemTaxTypeID"].ToString()!;
												transactionD.EInvoiceItemTaxRate = readerTransD.IsDBNull("EInvoiceItemTaxRate") ? 0 : Convert.ToDecimal(readerTransD["EInvoiceItemTaxRate"]);
												transactionD.EInvoiceItemTaxAmount = readerTransD.IsDBNull("EInvoiceItemTaxAmount") ? 0 : Convert.ToDecimal(readerTransD["EInvoiceItemTaxAmount"]);
												transactionD.EInvoiceItemTaxExemptionDetails = readerTransD["EInvoiceItemTaxExemptionDetails"].ToString()!;
												transactionD.EInvoiceItemAmountExemptedFromTax = readerTransD.IsDBNull("EInvoiceItemAmountExemptedFromTax") ? 0 : Convert.ToDecimal(readerTransD["EInvoiceItemAmountExemptedFromTax"]);
												transactionD.EInvoiceItemSubTotal = readerTransD.IsDBNull("EInvoiceItemSubTotal") ? 0 : Convert.ToDecimal(readerTransD["EInvoiceItemSubTotal"]);
												transactionD.EInvoiceItemTotalExcludingTax = readerTransD.IsDBNull("EInvoiceItemTotalExcludingTax") ? 0 : Convert.ToDecimal(readerTransD["EInvoiceItemTotalExcludingTax"]);
												transactionD.EInvoiceItemQuantity = readerTransD.IsDBNull("EInvoiceItemQuantity") ? 0 : Convert.ToDecimal(readerTransD["EInvoiceItemQuantity"]);
												transactionD.EInvoiceItemMeasurement = readerTransD["EInvoiceItemMeasurement"].ToString()!;
												transactionD.EInvoiceItemDiscountRate = readerTransD.IsDBNull("EInvoiceItemDiscountRate") ? 0 : Convert.ToDecimal(readerTransD["EInvoiceItemDiscountRate"]);
												transactionD.EInvoiceItemDiscountAmount = readerTransD.IsDBNull("EInvoiceItemDiscountAmount") ? 0 : Convert.ToDecimal(readerTransD["EInvoiceItemDiscountAmount"]);
												transactionD.EInvoiceItemFeeChargeRate = readerTransD.IsDBNull("EInvoiceItemFeeChargeRate") ? 0 : Convert.ToDecimal(readerTransD["EInvoiceItemFeeChargeRate"]);
												transactionD.EInvoiceItemFeeChargeAmount = readerTransD.IsDBNull("EInvoiceItemFeeChargeAmount") ? 0 : Convert.ToDecimal(readerTransD["EInvoiceItemFeeChargeAmount"]);
												transactionD.EInvoiceItemProductTariffCode = readerTransD["EInvoiceItemProductTariffCode"].ToString()!;
												transactionD.AcEInvoiceItemOriginCountryID = readerTransD["AcEInvoiceItemOriginCountryID"].ToString()!;
												// A NULL PositionNo reads as "", the ternary turns
												// that into a null string, and Convert.ToInt32 of a
												// null string returns 0. "3" becomes 3, while
												// non-numeric text would throw FormatException.
												transactionD.PositionNo = Convert.ToInt32(!string.IsNullOrEmpty(readerTransD["PositionNo"].ToString()) ? readerTransD["PositionNo"].ToString() : null);
												transactionDList.Add(transactionD);
											}
										}
										else
										{
											tranScope.Complete();
											return Envelope<GetBatchEinvoiceDataResponse>.Result.BadRequest(Resource.ValidationError_FailedToGetDataFromGalsaRoAcEInvoiceTransactionD, false);
										}
										readerTransD.Close();
										// The lines are attached only after the reader finishes,
										// so a master is never added with a partial list.
										transactionM.EInvoiceTransDList = transactionDList;
									}

									// The master joins the shared list only once its lines are in
									// place; an abort above returns before this point.
									transactionList.Add(transactionM);
								}
							}
							else
							{
								tranScope.Complete();
								return Envelope<GetBatchEinvoiceDataResponse>.Result.BadRequest(Resource.ValidationError_FailedToGetDataFromGalsaRoAcEInvoiceTransactionM, false);
							}
							readerTransM.Close();
						}
					}

					// Each cash-sales document costs two round trips, one master query and one
					// line query, run one after the other on the same connection. Documents that
					// yield no master row or no lines are skipped instead of failing the batch.
					if (csFoundDocuments.Count > 0)
					{
            // Walks the numbers returned by the AcCSM lookup, so each one is known to have at
            // least one AcCSD line at the time of that check.
            foreach (var docNo in csFoundDocuments)
						{
              // Reshapes an AcCSM row into the same column names the AcEInvoiceTransactionM query
              // returns, so the mapping below reads identical names. DocumentSource and
              // DocumentType are the fixed literals 'AR' and 'Cash Sales', DocumentNo serves as
              // both DocumentNumber and ReferenceNumber, and AcCustomerID becomes DocumentCardID.
              // YearMonthID comes from the fiscal month whose inclusive BETWEEN range contains
              // DocumentDate, or NULL when none does; with overlapping ranges TOP 1 picks an
              // unfixed one.
              var sqlCSM = @"
                            SELECT 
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

							// Bound as a parameter; the master reader is closed before the line
							// command runs, so this path does not depend on MARS.
							var cmdCSM = new SqlCommand(sqlCSM, con);
							cmdCSM.CommandTimeout = 300;
							cmdCSM.Parameters.AddWithValue("@DocNo", docNo);

							// Null marks "no master row"; it stays null when the query returns
							// nothing, and the check after the reader relies on that.
							EInvoiceTransM transactionM = null!;

							using (var rM = cmdCSM.ExecuteReader())
							{
								// Only the first row is read. If DocNo matched several AcCSM rows,
								// the rest are ignored.
								if (rM.HasRows && rM.Read())
								{
									transactionM = new EInvoiceTransM();

									// AcCSM has no master ID, so a new GUID is made each time. The
									// same document therefore gets a different
									// AcEInvoiceTransactionMID on every request. The GUID is
									// passed below as @MID so every line carries its master's ID.
									transactionM.AcEInvoiceTransactionMID = Guid.NewGuid().ToString();
									transactionM.DocumentNumber = rM["DocumentNumber"].ToString()!;

									object yearMonthObj = rM["YearMonthID"];
									// A NULL from the fiscal-month subquery, meaning no month
									// covers DocumentDate, becomes 0 rather than throwing as in
									// the regular path.
									transactionM.YearMonthID = (yearMonthObj == DBNull.Value) ? 0 : Convert.ToInt32(yearMonthObj);
									transactionM.AcCompanyID = rM["AcCompanyID"].ToString()!;
									transactionM.AcLocationID = rM["AcLocationID"].ToString()!;
									transactionM.DocumentSource = rM["DocumentSource"].ToString()!;
									transactionM.DocumentType = rM["DocumentType"].ToString()!;
									transactionM.DocumentDate = Convert.ToDateTime(rM["DocumentDate"]);
									transactionM.DocumentCardID = rM["DocumentCardID"].ToString()!;
									transactionM.DocumentNumber = rM["DocumentNumber"].ToString()!;
									transactionM.ReferenceNumber = rM["ReferenceNumber"].ToString()!;
									transactionM.AcEInvoiceDocumentFlowID = rM["AcEInvoiceDocumentFlowID"].ToString()!;
									transactionM.AcEInvoiceDocumentStatusID = rM["AcEInvoiceDocumentStatusID"].ToString()!;
									transactionM.AcEInvoiceDocumentOverallStatusID = rM["AcEInvoiceDocumentOverallStatusID"].ToString()!;
									transactionM.ConsolidatedEInvoiceEligibleSubmitDateFrom = rM.IsDBNull(rM.GetOrdinal("ConsolidatedEInvoiceEligibleSubmitDateFrom")) ? null : Convert.ToDateTime(rM["ConsolidatedEInvoiceEligibleSubmitDateFrom"]);
									transactionM.ConsolidatedEInvoiceEligibleSubmitDateTo = rM.IsDBNull(rM.GetOrdinal("ConsolidatedEInvoiceEligibleSubmitDateTo")) ? null : Convert.ToDateTime(rM["ConsolidatedEInvoiceEligibleSubmitDateTo"]);
									transactionM.ConsolidatedEInvoiceScheduledSubmitDate = rM.IsDBNull(rM.GetOrdinal("ConsolidatedEInvoiceScheduledSubmitDate")) ? null : Convert.ToDateTime(rM["ConsolidatedEInvoiceScheduledSubmitDate"]);
									transactionM.EInvoiceEligibleSubmitDateFrom = rM.IsDBNull(rM.GetOrdinal("EInvoiceEligibleSubmitDateFrom")) ? null : Convert.ToDateTime(rM["EInvoiceEligibleSubmitDateFrom"]);
									transactionM.EInvoiceEligibleSubmitDateTo = rM.IsDBNull(rM.GetOrdinal("EInvoiceEligibleSubmitDateTo")) ? null : Convert.ToDateTime(rM["EInvoiceEligibleSubmitDateTo"]);
									transactionM.EInvoiceEligibleScheduledSubmitDate = rM.IsDBNull(rM.GetOrdinal("EInvoiceEligibleScheduledSubmitDate")) ? null : Convert.ToDateTime(rM["EInvoiceEligibleScheduledSubmitDate"]);
									transactionM.EInvoiceEligibleRequestRejectDateFrom = rM.IsDBNull(rM.GetOrdinal("EInvoiceEligibleRequestRejectDateFrom")) ? null : Convert.ToDateTime(rM["EInvoiceEligibleRequestRejectDateFrom"]);
									transactionM.EInvoiceEligibleRequestRejectDateTo = rM.IsDBNull(rM.GetOrdinal("EInvoiceEligibleRequestRejectDateTo")) ? null : Convert.ToDateTime(rM["EInvoiceEligibleRequestRejectDateTo"]);
									transactionM.EInvoiceEligibleCancelDateFrom = rM.IsDBNull(rM.GetOrdinal("EInvoiceEligibleCancelDateFrom")) ? null : Convert.ToDateTime(rM["EInvoiceEligibleCancelDateFrom"]);
									transactionM.EInvoiceEligibleCancelDateTo = rM.IsDBNull(rM.GetOrdinal("EInvoiceEligibleCancelDateTo")) ? null : Convert.ToDateTime(rM["EInvoiceEligibleCancelDateTo"]);
									// Passes the comparison's bool straight to Convert.ToBoolean,
									// which returns it unchanged; the outcome is the same "Y"-only
									// rule as the regular path.
									transactionM.IsConsolidatedEInvoice = Convert.ToBoolean(rM["IsConsolidatedEInvoice"].ToString() == "Y");
									transactionM.EInvoiceDocumentNumber_Consolidated = rM["EInvoiceDocumentNumber_Consolidated"].ToString()!;
									transactionM.EInvoiceVersion = rM["EInvoiceVersion"].ToString()!;
									transactionM.AcEInvoiceDocumentTypeID = rM["AcEInvoiceDocumentTypeID"].ToString()!;
									transactionM.EInvoiceDocumentNumber = rM["EInvoiceDocumentNumber"].ToString()!;
									transactionM.EInvoiceValidationUUID_Original = rM["EInvoiceValidationUUID_Original"].ToString()!;
									transactionM.EInvoiceCancelReason = rM["EInvoiceCancelReason"].ToString()!;
									transactionM.EInvoiceDate = rM.IsDBNull(rM.GetOrdinal("EInvoiceDate")) ? null : Convert.ToDateTime(rM["EInvoiceDate"]);
									transactionM.EInvoiceDateTime = rM.IsDBNull(rM.GetOrdinal("EInvoiceDateTime")) ? null : Convert.ToDateTime(rM["EInvoiceDateTime"]);
									transactionM.EInvoiceIssuerDigitalSignature = rM["EInvoiceIssuerDigitalSignature"].ToString()!;
									transactionM.AcEInvoiceCurrencyID = rM["AcEInvoiceCurrencyID"].ToString()!;
									// Amounts follow the regular path's rule: NULL becomes 0,
									// looked up by ordinal through GetOrdinal instead of by name.
									transactionM.EInvoiceCurrencyRate = rM.IsDBNull(rM.GetOrdinal("EInvoiceCurrencyRate")) ? 0 : Convert.ToDecimal(rM["EInvoiceCurrencyRate"]);
									transactionM.AcEInvoiceBillingFrequencyID = rM["AcEInvoiceBillingFrequencyID"].ToString()!;
									transactionM.EInvoiceBillingPeriodStartDate = rM.IsDBNull(rM.GetOrdinal("EInvoiceBillingPeriodStartDate")) ? null : Convert.ToDateTime(rM["EInvoiceBillingPeriodStartDate"]);
									transactionM.EInvoiceBillingPeriodEndDate = rM.IsDBNull(rM.GetOrdinal("EInvoiceBillingPeriodEndDate")) ? null : Convert.ToDateTime(rM["EInvoiceBillingPeriodEndDate"]);
									transactionM.AcEInvoiceItemTaxTypeID_Document = rM["AcEInvoiceItemTaxTypeID_Document"].ToString()!;
									transactionM.EInvoiceDocumentTaxAmountPerTaxType = rM.IsDBNull(rM.GetOrdinal("EInvoiceDocumentTaxAmountPerTaxType")) ? 0 : Convert.ToDecimal(rM["EInvoiceDocumentTaxAmountPerTaxType"]);
									transactionM.EInvoiceDocumentTotalTaxableAmountPerTaxType = rM.IsDBNull(rM.GetOrdinal("EInvoiceDocumentTotalTaxableAmountPerTaxType")) ? 0 : Convert.ToDecimal(rM["EInvoiceDocumentTotalTaxableAmountPerTaxType"]);
									transactionM.EInvoiceDocumentTaxExemptionDetails = rM["EInvoiceDocumentTaxExemptionDetails"].ToString()!;
									transactionM.EInvoiceDocumentAmountExemptedFromTax = rM.IsDBNull(rM.GetOrdinal("EInvoiceDocumentAmountExemptedFromTax")) ? 0 : Convert.ToDecimal(rM["EInvoiceDocumentAmountExemptedFromTax"]);
									transactionM.EInvoiceTotalExcludingTax = rM.IsDBNull(rM.GetOrdinal("EInvoiceTotalExcludingTax")) ? 0 : Convert.ToDecimal(rM["EInvoiceTotalExcludingTax"]);
									transactionM.EInvoiceTotalIncludingTax = rM.IsDBNull(rM.GetOrdinal("EInvoiceTotalIncludingTax")) ? 0 : Convert.ToDecimal(rM["EInvoiceTotalIncludingTax"]);
									transactionM.EInvoiceTotalNetAmount = rM.IsDBNull(rM.GetOrdinal("EInvoiceTotalNetAmount")) ? 0 : Convert.ToDecimal(rM["EInvoiceTotalNetAmount"]);
									transactionM.EInvoiceTotalDiscountValue = rM.IsDBNull(rM.GetOrdinal("EInvoiceTotalDiscountValue")) ? 0 : Convert.ToDecimal(rM["EInvoiceTotalDiscountValue"]);
									transactionM.EInvoiceTotalFeeChargeAmount = rM.IsDBNull(rM.GetOrdinal("EInvoiceTotalFeeChargeAmount")) ? 0 : Convert.ToDecimal(rM["EInvoiceTotalFeeChargeAmount"]);
									transactionM.EInvoiceTotalTaxAmount = rM.IsDBNull(rM.GetOrdinal("EInvoiceTotalTaxAmount")) ? 0 : Convert.ToDecimal(rM["EInvoiceTotalTaxAmount"]);
									transactionM.EInvoiceTotalPayableAmount = rM.IsDBNull(rM.GetOrdinal("EInvoiceTotalPayableAmount")) ? 0 : Convert.ToDecimal(rM["EInvoiceTotalPayableAmount"]);
									transactionM.EInvoiceRoundingAmount = rM.IsDBNull(rM.GetOrdinal("EInvoiceRoundingAmount")) ? 0 : Convert.ToDecimal(rM["EInvoiceRoundingAmount"]);
									transactionM.AcEInvoicePaymentModeID = rM["AcEInvoicePaymentModeID"].ToString()!;
									transactionM.EInvoiceSupplierBankAccountNumber = rM["EInvoiceSupplierBankAccountNumber"].ToString()!;
									transactionM.EInvoicePaymentTerms = rM["EInvoicePaymentTerms"].ToString()!;
									transactionM.EInvoicePrePaymentAmount = rM.IsDBNull(rM.GetOrdinal("EInvoicePrePaymentAmount")) ? 0 : Convert.ToDecimal(rM["EInvoicePrePaymentAmount"]);
									transactionM.EInvoicePrePaymentDate = rM.IsDBNull(rM.GetOrdinal("EInvoicePrePaymentDate")) ? null : Convert.ToDateTime(rM["EInvoicePrePaymentDate"]);
									transactionM.EInvoicePrePaymentDateTime = rM.IsDBNull(rM.GetOrdinal("EInvoicePrePaymentDateTime")) ? null : Convert.ToDateTime(rM["EInvoicePrePaymentDateTime"]);
									transactionM.EInvoicePrePaymentReferenceNumber = rM["EInvoicePrePaymentReferenceNumber"].ToString()!;
									transactionM.EInvoiceBillReferenceNumber = rM["EInvoiceBillReferenceNumber"].ToString()!;
									transactionM.EInvoiceIsShippingRecipientApplicable = Convert.ToBoolean(rM["EInvoiceIsShippingRecipientApplicable"].ToString() == "Y");
									transactionM.EInvoiceIsBillingSameAsShipping = Convert.ToBoolean(rM["EInvoiceIsBillingSameAsShipping"].ToString() == "Y");
									transactionM.EInvoiceShippingRecipientName = rM["EInvoiceShippingRecipientName"].ToString()!;
									transactionM.EInvoiceShippingRecipientAddressLine0 = rM["EInvoiceShippingRecipientAddressLine0"].ToString()!;
									transactionM.EInvoiceShippingRecipientAddressLine1 = rM["EInvoiceShippingRecipientAddressLine1"].ToString()!;
									transactionM.EInvoiceShippingRecipientAddressLine2 = rM["EInvoiceShippingRecipientAddressLine2"].ToString()!;
									transactionM.EInvoiceShippingRecipientAddressPostalZone = rM["EInvoiceShippingRecipientAddressPostalZone"].ToString()!;
									transactionM.EInvoiceShippingRecipientAddressCityName = rM["EInvoiceShippingRecipientAddressCityName"].ToString()!;
									transactionM.AcEInvoiceAddressStateID_ShippingRecipient = rM["AcEInvoiceAddressStateID_ShippingRecipient"].ToString()!;
									transactionM.AcEInvoiceAddressCountryID_ShippingRecipient = rM["AcEInvoiceAddressCountryID_ShippingRecipient"].ToString()!;
									transactionM.EInvoiceShippingRecipientTIN = rM["EInvoiceShippingRecipientTIN"].ToString()!;
									transactionM.EInvoiceShippingRecipientRegNumber = rM["EInvoiceShippingRecipientRegNumber"].ToString()!;
									transactionM.EInvoiceShippingRecipientIsMalaysian = Convert.ToBoolean(rM["EInvoiceShippingRecipientIsMalaysian"].ToString() == "Y");
									transactionM.EInvoiceShippingRecipientRegType = rM["EInvoiceShippingRecipientRegType"].ToString()!;
									transactionM.EInvoiceShippingRecipientRegNumber_NRIC = rM["EInvoiceShippingRecipientRegNumber_NRIC"].ToString()!;
									transactionM.EInvoiceShippingRecipientRegNumber_PASSPORT = rM["EInvoiceShippingRecipientRegNumber_PASSPORT"].ToString()!;
									transactionM.EInvoiceShippingRecipientRegNumber_BRN = rM["EInvoiceShippingRecipientRegNumber_BRN"].ToString()!;
									transactionM.EInvoiceShippingRecipientRegNumber_ARMY = rM["EInvoiceShippingRecipientRegNumber_ARMY"].ToString()!;
									transactionM.EInvoiceCustomsFormReferenceNumber = rM["EInvoiceCustomsFormReferenceNumber"].ToString()!;
									transactionM.EInvoiceIncoterms = rM["EInvoiceIncoterms"].ToString()!;
									transactionM.EInvoiceFreeTradeAgreement = rM["EInvoiceFreeTradeAgreement"].ToString()!;
									transactionM.EInvoiceAuthorisationNumberForCertifiedExporter = rM["EInvoiceAuthorisationNumberForCertifiedExporter"].ToString()!;
									transactionM.EInvoiceCustomsFormNo2ReferenceNumber = rM["EInvoiceCustomsFormNo2ReferenceNumber"].ToString()!;
									transactionM.EInvoiceAdditionalDiscountAmount = rM.IsDBNull(rM.GetOrdinal("EInvoiceAdditionalDiscountAmount")) ? 0 : Convert.ToDecimal(rM["EInvoiceAdditionalDiscountAmount"]);
									transactionM.EInvoiceAdditionalFeeAmount = rM.IsDBNull(rM.GetOrdinal("EInvoiceAdditionalFeeAmount")) ? 0 : Convert.ToDecimal(rM["EInvoiceAdditionalFeeAmount"]);
									transactionM.EInvoiceOtherChargesIsEnabled = Convert.ToBoolean(rM["EInvoiceOtherChargesIsEnabled"].ToString() == "Y");
									transactionM.EInvoiceOtherChargesAmount = rM.IsDBNull(rM.GetOrdinal("EInvoiceOtherChargesAmount")) ? 0 : Convert.ToDecimal(rM["EInvoiceOtherChargesAmount"]);
									transactionM.EInvoiceOtherChargesReason = rM["EInvoiceOtherChargesReason"].ToString()!;
									transactionM.EInvoiceSubmissionUUID = rM["EInvoiceSubmissionUUID"].ToString()!;
									transactionM.EInvoiceValidationUUID = rM["EInvoiceValidationUUID"].ToString()!;
									transactionM.EInvoiceValidationDateTime = rM.IsDBNull(rM.GetOrdinal("EInvoiceValidationDateTime")) ? null : Convert.ToDateTime(rM["EInvoiceValidationDateTime"]);
									transactionM.EInvoiceValidationDate = rM.IsDBNull(rM.GetOrdinal("EInvoiceValidationDate")) ? null : Convert.ToDateTime(rM["EInvoiceValidationDate"]);
									transactionM.EInvoiceValidationLink = rM["EInvoiceValidationLink"].ToString()!;
									transactionM.EInvoiceRegName_Buyer = rM["EInvoiceRegName_Buyer"].ToString()!;
									transactionM.EInvoiceRegTIN_Buyer = rM["EInvoiceRegTIN_Buyer"].ToString()!;
									transactionM.EInvoiceRegNumber_Buyer = rM["EInvoiceRegNumber_Buyer"].ToString()!;
									transactionM.EInvoiceBuyerIsMalaysian = Convert.ToBoolean(rM["EInvoiceBuyerIsMalaysian"].ToString() == "Y");
									transactionM.EInvoiceBuyerRegType = rM["EInvoiceBuyerRegType"].ToString()!;
									transactionM.EInvoiceBuyerRegNumber_NRIC = rM["EInvoiceBuyerRegNumber_NRIC"].ToString()!;
									transactionM.EInvoiceBuyerRegNumber_PASSPORT = rM["EInvoiceBuyerRegNumber_PASSPORT"].ToString()!;
									transactionM.EInvoiceBuyerRegNumber_BRN = rM["EInvoiceBuyerRegNumber_BRN"].ToString()!;
									transactionM.EInvoiceBuyerRegNumber_ARMY = rM["EInvoiceBuyerRegNumber_ARMY"].ToString()!;
									transactionM.EInvoiceRegSSTNumber_Buyer = rM["EInvoiceRegSSTNumber_Buyer"].ToString()!;
									transactionM.EInvoiceRegEmail_Buyer = rM["EInvoiceRegEmail_Buyer"].ToString()!;
									transactionM.EInvoiceAddressLine0_Buyer = rM["EInvoiceAddressLine0_Buyer"].ToString()!;
									transactionM.EInvoiceAddressLine1_Buyer = rM["EInvoiceAddressLine1_Buyer"].ToString()!;
									transactionM.EInvoiceAddressLine2_Buyer = rM["EInvoiceAddressLine2_Buyer"].ToString()!;
									transactionM.EInvoiceAddressPostalZone_Buyer = rM["EInvoiceAddressPostalZone_Buyer"].ToString()!;
									transactionM.EInvoiceAddressCityName_Buyer = rM["EInvoiceAddressCityName_Buyer"].ToString()!;
									transactionM.AcEInvoiceAddressStateID_Buyer = rM["AcEInvoiceAddressStateID_Buyer"].ToString()!;
									transactionM.AcEInvoiceAddressCountryID_Buyer = rM["AcEInvoiceAddressCountryID_Buyer"].ToString()!;
									transactionM.EInvoiceRegContactNumber_Buyer = rM["EInvoiceRegContactNumber_Buyer"].ToString()!;
									transactionM.EInvoiceRegName_Supplier = rM["EInvoiceRegName_Supplier"].ToString()!;
									transactionM.EInvoiceRegTIN_Supplier = rM["EInvoiceRegTIN_Supplier"].ToString()!;
									transactionM.EInvoiceRegNumber_Supplier = rM["EInvoiceRegNumber_Supplier"].ToString()!;
									transactionM.EInvoiceSupplierIsMalaysian = Convert.ToBoolean(rM["EInvoiceSupplierIsMalaysian"].ToString() == "Y");
									transactionM.EInvoiceSupplierRegType = rM["EInvoiceSupplierRegType"].ToString()!;
									transactionM.EInvoiceSupplierRegNumber_NRIC = rM["EInvoiceSupplierRegNumber_NRIC"].ToString()!;
									transactionM.EInvoiceSupplierRegNumber_PASSPORT = rM["EInvoiceSupplierRegNumber_PASSPORT"].ToString()!;
									transactionM.EInvoiceSupplierRegNumber_BRN = rM["EInvoiceSupplierRegNumber_BRN"].ToString()!;
									transactionM.EInvoiceSupplierRegNumber_ARMY = rM["EInvoiceSupplierRegNumber_ARMY"].ToString()!;
									transactionM.EInvoiceRegSSTNumber_Supplier = rM["EInvoiceRegSSTNumber_Supplier"].ToString()!;
									transactionM.EInvoiceRegTourismTaxRegNumber_Supplier = rM["EInvoiceRegTourismTaxRegNumber_Supplier"].ToString()!;
									transactionM.EInvoiceRegEmail_Supplier = rM["EInvoiceRegEmail_Supplier"].ToString()!;
									transactionM.AcEInvoiceSupplierMSICID_Supplier = rM["AcEInvoiceSupplierMSICID_Supplier"].ToString()!;
									transactionM.EInvoiceRegBusinessActivityDescription_Supplier = rM["EInvoiceRegBusinessActivityDescription_Supplier"].ToString()!;
									transactionM.EInvoiceAddressLine0_Supplier = rM["EInvoiceAddressLine0_Supplier"].ToString()!;
									transactionM.EInvoiceAddressLine1_Supplier = rM["EInvoiceAddressLine1_Supplier"].ToString()!;
									transactionM.EInvoiceAddressLine2_Supplier = rM["EInvoiceAddressLine2_Supplier"].ToString()!;
									transactionM.EInvoiceAddressPostalZone_Supplier = rM["EInvoiceAddressPostalZone_Supplier"].ToString()!;
									transactionM.EInvoiceAddressCityName_Supplier = rM["EInvoiceAddressCityName_Supplier"].ToString()!;
									transactionM.AcEInvoiceAddressStateID_Supplier = rM["AcEInvoiceAddressStateID_Supplier"].ToString()!;
									transactionM.AcEInvoiceAddressCountryID_Supplier = rM["AcEInvoiceAddressCountryID_Supplier"].ToString()!;
									transactionM.EInvoiceRegContactNumber_Supplier = rM["EInvoiceRegContactNumber_Supplier"].ToString()!;
									transactionM.AcEInvoiceDocumentTypeDesc = rM["AcEInvoiceDocumentTypeDesc"].ToString()!;
								}
							}

							// Null here means the master query returned no row, for example when
							// AcLocation has no match for the document's location. The document is
							// skipped without an error. It was already removed from
							// notFoundDocuments, so it appears in neither output list.
							if (transactionM == null) continue;

							// Builds the lines from AcCSD. NEWID() gives each line its own ID,
							// @MID stamps every line with the master's GUID, and ORDER BY ItemNo
							// returns lines in item order, whereas the regular line query sets no
							// order. PositionNo is read from AcCSD itself.
							var sqlCSD = @"
                            SELECT
                                AcEInvoiceTransactionDID = NEWID(),
                                AcEInvoiceTransactionMID = @MID,
                                a.AcCompanyID,
                                'AR' AS DocumentSource,
                                'Cash Sales' AS DocumentType,
                                a.DocumentNo AS DocumentNumber,
                                a.ItemNo AS DocumentItemNo,
                                a.DocumentNo AS ReferenceNumber,

                                a.AcEInvoiceItemClassificationID,
                                a.EInvoiceItemDescription,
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

							// Both values are bound as parameters: the generated master ID and the
							// document number from the outer loop.
							var cmdCSD = new SqlCommand(sqlCSD, con);
							cmdCSD.CommandTimeout = 300;
							cmdCSD.Parameters.AddWithValue("@MID", transactionM.AcEInvoiceTransactionMID);
							cmdCSD.Parameters.AddWithValue("@DocNo", docNo);

							// Per-document line list, filled only from this reader and discarded
							// if it stays empty.
							var transactionDList = new List<EInvoiceTransD>();
							using (var rD = cmdCSD.ExecuteReader())
							{
								if (rD.HasRows)
								{
									while (rD.Read())
									{
										EInvoiceTransD transactionD = new EInvoiceTransD();
										transactionD.AcEInvoiceTransactionMID = rD["AcEInvoiceTransactionMID"].ToString()!;
										transactionD.AcEInvoiceTransactionDID = rD["AcEInvoiceTransactionDID"].ToString()!;
										transactionD.EInvoiceDocumentNumber = rD["DocumentNumber"].ToString()!;
										// ItemNo has no NULL check, so a NULL would make Convert
										// throw and end the request with an exception.
										transactionD.DocumentItemNo = Convert.ToInt32(rD["DocumentItemNo"]);
										transactionD.AcEInvoiceItemClassificationID = rD["AcEInvoiceItemClassificationID"].ToString()!;
										transactionD.EInvoiceItemDescription = rD["EInvoiceItemDescription"].ToString()!;
										transactionD.EInvoiceItemUnitPrice = !rD.IsDBNull(rD.GetOrdinal("EInvoiceItemUnitPrice")) ? Convert.ToDecimal(rD["EInvoiceItemUnitPrice"]) : 0m;
										transactionD.AcEInvoiceItemTaxTypeID = rD["AcEInvoiceItemTaxTypeID"].ToString()!;
										transactionD.EInvoiceItemTaxRate = rD.IsDBNull(rD.GetOrdinal("EInvoiceItemTaxRate")) ? 0 : Convert.ToDecimal(rD["EInvoiceItemTaxRate"]);
										transactionD.EInvoiceItemTaxAmount = rD.IsDBNull(rD.GetOrdinal("EInvoiceItemTaxAmount")) ? 0 : Convert.ToDecimal(rD["EInvoiceItemTaxAmount"]);
										transactionD.EInvoiceItemTaxExemptionDetails = rD["EInvoiceItemTaxExemptionDetails"].ToString()!;
										transactionD.EInvoiceItemAmountExemptedFromTax = rD.IsDBNull(rD.GetOrdinal("EInvoiceItemAmountExemptedFromTax")) ? 0 : Convert.ToDecimal(rD["EInvoiceItemAmountExemptedFromTax"]);
										transactionD.EInvoiceItemSubTotal = rD.IsDBNull(rD.GetOrdinal("EInvoiceItemSubTotal")) ? 0 : Convert.ToDecimal(rD["EInvoiceItemSubTotal"]);
										transactionD.EInvoiceItemTotalExcludingTax = rD.IsDBNull(rD.GetOrdinal("EInvoiceItemTotalExcludingTax")) ? 0 : Convert.ToDecimal(rD["EInvoiceItemTotalExcludingTax"]);
										transactionD.EInvoiceItemQuantity = rD.IsDBNull(rD.GetOrdinal("EInvoiceItemQuantity")) ? 0 : Convert.ToDecimal(rD["EInvoiceItemQuantity"]);
										transactionD.EInvoiceItemMeasurement = rD["EInvoiceItemMeasurement"].ToString()!;
										transactionD.EInvoiceItemDiscountRate = rD.IsDBNull(rD.GetOrdinal("EInvoiceItemDiscountRate")) ? 0 : Convert.ToDecimal(rD["EInvoiceItemDiscountRate"]);
										transactionD.EInvoiceItemDiscountAmount = rD.IsDBNull(rD.GetOrdinal("EInvoiceItemDiscountAmount")) ? 0 : Convert.ToDecimal(rD["EInvoiceItemDiscountAmount"]);
										transactionD.EInvoiceItemFeeChargeRate = rD.IsDBNull(rD.GetOrdinal("EInvoiceItemFeeChargeRate")) ? 0 : Convert.ToDecimal(rD["EInvoiceItemFeeChargeRate"]);
										transactionD.EInvoiceItemFeeChargeAmount = rD.IsDBNull(rD.GetOrdinal("EInvoiceItemFeeChargeAmount")) ? 0 : Convert.ToDecimal(rD["EInvoiceItemFeeChargeAmount"]);
										transactionD.EInvoiceItemProductTariffCode = rD["EInvoiceItemProductTariffCode"].ToString()!;
										transactionD.AcEInvoiceItemOriginCountryID = rD["AcEInvoiceItemOriginCountryID"].ToString()!;

										// int.TryParse replaces the regular path's Convert here:
										// NULL (read as ""), empty or non-numeric text all give 0,
										// and "12" gives 12. The ?. never applies, because the
										// indexer returns DBNull rather than null.
										string posStr = rD["PositionNo"]?.ToString()!;
										transactionD.PositionNo = int.TryParse(posStr, out int pos) ? pos : 0;

										transactionDList.Add(transactionD);
									}
								}
							}

							// A document whose lines disappeared since the AcCSD check is skipped
							// instead of failing the batch, and like the no-master case it is
							// listed in neither output.
							if (transactionDList.Count == 0)
							{
								continue;
							}

							// The lines are attached before the master joins the shared list, so
							// every cash-sales entry carries at least one line.
							transactionM.EInvoiceTransDList = transactionDList;
							transactionList.Add(transactionM);

							transactionM = null!;
						}
					}
					con.Close();
				}

				// Serializes the combined list with Newtonsoft's default settings and encrypts it
				// with the DataSecurityMethod.TripleDES_EldeNix method. An empty list yields an
				// empty string instead of encrypting "[]", so callers can test for "" to see that
				// nothing was returned.
				response.transactionData = transactionList.Count > 0
					? EncryptionService.EncryptData(JsonConvert.SerializeObject(transactionList), DataSecurityMethod.TripleDES_EldeNix)
					: string.Empty; 
				// The requested numbers, deduplicated, that matched neither the
				// AcEInvoiceTransaction tables nor, when enabled, the cash-sales tables.
				response.notFoundDocuments = notFoundDocuments;

				// Marks the scope as successful; disposal at the end of the using then commits,
				// which for these reads just ends the transaction.
				tranScope.Complete();

				return Envelope<GetBatchEinvoiceDataResponse>.Result.Ok(response);
			}
		}

		/// <summary>
		/// True only for a non-null dictionary with at least one entry. For example null and an
		/// empty dictionary both give false, and one entry gives true.
		/// </summary>
		private static bool CheckValidationErrors(Dictionary<string, string>? validationErrors)
		{
			return validationErrors != null && validationErrors.Any();
		}
	}
}
