/*
 * Carries one document's e-invoice record as a flat set of settable properties. It holds the link
 * to the source document and its flow and status IDs, the submission request and response with any
 * rejection details, the buyer's registration and address, the validation results, and the output
 * of a get-submission call. No logic is present, so every value is set and read by callers. The
 * request and response groups share one shape: date, by, body, an error flag and error fields.
 * Their dates differ in nullability, and that changes what an unset value reads as.
 */
using System;

namespace JalreTro.Application.Common.Helpers
{
    public class MasterData
    {
        /// <summary>
        /// Identifier of this record. Inside this class the property named DocumentType below hides
        /// the DocumentType constants class, so any code added here must qualify that class.
        /// </summary>
        public string AcEInvoiceTransactionMID { get; set; }
        public string DocumentNumber { get; set; }
        public string DocumentType { get; set; }
        /// <summary>
        /// Flow, status and overall status are kept as separate string IDs, and nothing in this
        /// class links them to each other.
        /// </summary>
        public string AcEInvoiceDocumentFlowID { get; set; }
        public string AcEInvoiceDocumentStatusID { get; set; }
        public string AcEInvoiceDocumentOverallStatusID { get; set; }
        public string EInvoiceVersion { get; set; }
        /// <summary>
        /// A date and a date-time are both stored and both nullable, so either one can be absent on
        /// its own.
        /// </summary>
        public DateTime? EInvoiceDate { get; set; }
        public DateTime? EInvoiceDateTime { get; set; }
        /// <summary>
        /// Submission-level UUID, followed by the document-level UUID and the invoice code number.
        /// </summary>
        public string EInvoiceSubmissionUUID { get; set; }
        public string EInvoiceSubmissionDocumentUUID { get; set; }
        public string EInvoiceSubmissionDocumentInvoiceCodeNumber { get; set; }
        /// <summary>
        /// Rejection flag. The four fields after it hold the rejection's error code, message,
        /// target and details.
        /// </summary>
        public bool EInvoiceSubmissionDocumentIsRejected { get; set; }
        public string EInvoiceSubmissionDocumentRejectedErrorCode { get; set; }
        public string EInvoiceSubmissionDocumentRejectedErrorMessage { get; set; }
        public string EInvoiceSubmissionDocumentRejectedErrorTarget { get; set; }
        public string EInvoiceSubmissionDocumentRejectedErrorDetails { get; set; }
        /// <summary>
        /// These request and response dates are non-nullable, so an unset value reads as
        /// DateTime.MinValue rather than null. The get-submission dates further down are nullable
        /// and read as null when unset.
        /// </summary>
        public DateTime EInvoiceSubmissionRequestDate { get; set; }
        public string EInvoiceSubmissionRequestBy { get; set; }
        public string EInvoiceSubmissionRequestBody { get; set; }
        public DateTime EInvoiceSubmissionResponseDate { get; set; }
        public string EInvoiceSubmissionResponseBy { get; set; }
        public string EInvoiceSubmissionResponseBody { get; set; }
        /// <summary>
        /// Error flag for the submission response. The HTTP status code is kept as a string, not a
        /// number, next to the code, message, target and details.
        /// </summary>
        public bool EInvoiceSubmissionResponseIsError { get; set; }
        public string EInvoiceSubmissionResponseErrorHttpStatusCode { get; set; }
        public string EInvoiceSubmissionResponseErrorCode { get; set; }
        public string EInvoiceSubmissionResponseErrorMessage { get; set; }
        public string EInvoiceSubmissionResponseErrorTarget { get; set; }
        public string EInvoiceSubmissionResponseErrorDetails { get; set; }
        /// <summary>
        /// Buyer group: a Malaysian flag, name, TIN and registration number, then a registration
        /// type with a separate number field for each of NRIC, PASSPORT, BRN and ARMY.
        /// </summary>
        public bool EInvoiceBuyerIsMalaysian { get; set; }
        public string EInvoiceRegName_Buyer { get; set; }
        public string EInvoiceRegTIN_Buyer { get; set; }
        public string EInvoiceRegNumber_Buyer { get; set; }
        public string EInvoiceBuyerRegType { get; set; }
        public string EInvoiceBuyerRegNumber_NRIC { get; set; }
        public string EInvoiceBuyerRegNumber_PASSPORT { get; set; }
        public string EInvoiceBuyerRegNumber_BRN { get; set; }
        public string EInvoiceBuyerRegNumber_ARMY { get; set; }
        public string EInvoiceRegSSTNumber_Buyer { get; set; }
        public string EInvoiceRegEmail_Buyer { get; set; }
        public string EInvoiceAddressLine0_Buyer { get; set; }
        public string EInvoiceAddressLine1_Buyer { get; set; }
        public string EInvoiceAddressLine2_Buyer { get; set; }
        public string EInvoiceAddressPostalZone_Buyer { get; set; }
        public string EInvoiceAddressCityName_Buyer { get; set; }
        public string AcEInvoiceAddressStateID_Buyer { get; set; }
        public string AcEInvoiceAddressCountryID_Buyer { get; set; }
        public string EInvoiceRegContactNumber_Buyer { get; set; }
        /// <summary>
        /// Validation results: a UUID, a nullable date-time and date, and a link.
        /// </summary>
        public string EInvoiceValidationUUID { get; set; }
        public DateTime? EInvoiceValidationDateTime { get; set; }
        public DateTime? EInvoiceValidationDate { get; set; }
        public string EInvoiceValidationLink { get; set; }
        /// <summary>
        /// The get-submission request and response follow the same shape as the submission pair
        /// above, except that their dates are nullable.
        /// </summary>
        public DateTime? EInvoiceGetSubmissionRequestDate { get; set; }
        public string EInvoiceGetSubmissionRequestBy { get; set; }
        public string EInvoiceGetSubmissionRequestBody { get; set; }
        public DateTime? EInvoiceGetSubmissionResponseDate { get; set; }
        public string EInvoiceGetSubmissionResponseBy { get; set; }
        public string EInvoiceGetSubmissionResponseBody { get; set; }
        public bool EInvoiceGetSubmissionResponseIsError { get; set; }
        public string EInvoiceGetSubmissionResponseErrorHttpStatusCode { get; set; }
        public string EInvoiceGetSubmissionResponseErrorCode { get; set; }
        public string EInvoiceGetSubmissionResponseErrorMessage { get; set; }
        public string EInvoiceGetSubmissionResponseErrorTarget { get; set; }
        public string EInvoiceGetSubmissionResponseErrorDetails { get; set; }
        /// <summary>
        /// Output of the get-submission response. The submission-level UUID, document count,
        /// received time and overall status come first, then one document's fields. Those
        /// per-document fields are single values, so only one document's output can be held, even
        /// when DocumentCount is above one.
        /// </summary>
        public string EInvoiceGetSubmissionOutputSubmissionUUID { get; set; }
        public int EInvoiceGetSubmissionOutputDocumentCount { get; set; }
        public DateTime? EInvoiceGetSubmissionOutputDateTimeReceived { get; set; }
        public string EInvoiceGetSubmissionOutputOverallStatus { get; set; }
        public string EInvoiceGetSubmissionOutputDocumentUUID { get; set; }
        public string EInvoiceGetSubmissionOutputDocumentSubmissionUUID { get; set; }
        public string EInvoiceGetSubmissionOutputDocumentLongID { get; set; }
        public string EInvoiceGetSubmissionOutputDocumentInternalID { get; set; }
        public string EInvoiceGetSubmissionOutputDocumentTypeName { get; set; }
        public string EInvoiceGetSubmissionOutputDocumentTypeVersionName { get; set; }
        public string EInvoiceGetSubmissionOutputDocumentIssuerTIN { get; set; }
        public string EInvoiceGetSubmissionOutputDocumentIssuerName { get; set; }
        public string EInvoiceGetSubmissionOutputDocumentReceiverID { get; set; }
        public string EInvoiceGetSubmissionOutputDocumentReceiverName { get; set; }
        public DateTime? EInvoiceGetSubmissionOutputDocumentDateTimeIssued { get; set; }
        public DateTime? EInvoiceGetSubmissionOutputDocumentDateTimeReceived { get; set; }
        public DateTime? EInvoiceGetSubmissionOutputDocumentDateTimeValidated { get; set; }
        /// <summary>
        /// Amounts are non-nullable decimals, so an amount that was never set reads as 0.
        /// </summary>
        public decimal EInvoiceGetSubmissionOutputDocumentTotalSales { get; set; }
        public decimal EInvoiceGetSubmissionOutputDocumentTotalDiscount { get; set; }
        public decimal EInvoiceGetSubmissionOutputDocumentNetAmount { get; set; }
        public decimal EInvoiceGetSubmissionOutputDocumentTotal { get; set; }
        public string EInvoiceGetSubmissionOutputDocumentStatus { get; set; }
        /// <summary>
        /// Cancel and reject-request times are nullable, so a missing time is null rather than a
        /// default date.
        /// </summary>
        public DateTime? EInvoiceGetSubmissionOutputCancelDateTime { get; set; }
        public DateTime? EInvoiceGetSubmissionOutputRejectRequestDateTime { get; set; }
        public string EInvoiceGetSubmissionOutputDocumentStatusReason { get; set; }
        public string EInvoiceGetSubmissionOutputDocumentCreatedByUserID { get; set; }
        /// <summary>
        /// The issuer's digital signature is kept as a string, and this class applies no format to
        /// it.
        /// </summary>
        public string EInvoiceIssuerDigitalSignature { get; set; }
    }
}
