/*
 * Models the result of a get-submission call. GetSubmissionResponseObject wraps the platform's
 * body together with the response time and who received it. The body carries the submission's
 * overall status, one GetSubmissionDocumentSummary per document and an optional
 * GetSubmissionError.
 */
namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateEinvoiceGetSubmissionData
{
    /// <summary>
    /// The e-invoice platform's answer to a get-submission call, with when and by whom it was
    /// received.
    /// </summary>
    public class GetSubmissionResponseObject
    {
        public DateTime? ResponseDate { get; set; }
        public string ResponseBy { get; set; }
        public GetSubmissionResponseBody ResponseBody { get; set; }
    }

    public class GetSubmissionResponseBody
    {
        public string? submissionUid { get; set; }
        /// <summary>
        /// A non-nullable int, so an absent count reads as 0.
        /// </summary>
        public int documentCount { get; set; }
        public DateTime? dateTimeReceived { get; set; }
        public string? overallStatus { get; set; }
        public string? issuerSignature { get; set; }
        /// <summary>
        /// Starts as an empty list, so code reading it needs no null check unless a null is
        /// assigned explicitly.
        /// </summary>
        public List<GetSubmissionDocumentSummary> documentSummary { get; set; } = new();
        /// <summary>
        /// Stays null unless an error is set.
        /// </summary>
        public GetSubmissionError? error { get; set; }
    }

    /// <summary>
    /// One document of the submission as the platform summarises it, with its own status,
    /// timestamps and amounts.
    /// </summary>
    public class GetSubmissionDocumentSummary
    {
        public string? uuid { get; set; }
        public string? submissionUid { get; set; }
        public string? longId { get; set; }
        public string? internalId { get; set; }
        public string? typeName { get; set; }
        public string? typeVersionName { get; set; }
        public string? issuerTin { get; set; }
        public string? issuerName { get; set; }
        public string? receiverId { get; set; }
        public string? receiverName { get; set; }
        public DateTime? dateTimeIssued { get; set; }
        public DateTime? dateTimeReceived { get; set; }
        public DateTime? dateTimeValidated { get; set; }
        /// <summary>
        /// The four amounts are non-nullable decimals, so an absent value reads as 0 rather than
        /// null.
        /// </summary>
        public decimal totalSales { get; set; }
        public decimal totalDiscount { get; set; }
        public decimal netAmount { get; set; }
        public decimal total { get; set; }
        public string? status { get; set; }
        public DateTime? cancelDateTime { get; set; }
        public DateTime? rejectRequestDateTime { get; set; }
        public string? documentStatusReason { get; set; }
        public string? createdByUserId { get; set; }
        public string? EInvoiceValidationLink { get; set; }
    }

    /// <summary>
    /// httpStatusCode is nullable, so an error object can exist without a status code.
    /// </summary>
    public class GetSubmissionError
    {
        public int? httpStatusCode { get; set; }
        public string? code { get; set; }
        public string? message { get; set; }
        public string? target { get; set; }
        /// <summary>
        /// details is typed object, so its shape is left to whatever fills it.
        /// </summary>
        public object? details { get; set; }
    }
}
