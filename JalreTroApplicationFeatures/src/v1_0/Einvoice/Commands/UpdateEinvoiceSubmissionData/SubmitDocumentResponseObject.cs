/*
 * Models the result of a document submission. The wrapper adds the response time and the receiver
 * to the body. The body splits the documents into accepted ones, each with a uuid and an invoice
 * code, and rejected ones, each with an invoice code and an error.
 */
namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateEinvoiceSubmissionData
{
    /// <summary>
    /// The e-invoice platform's answer to a document submission, with when and by whom it was
    /// received.
    /// </summary>
    public class SubmitDocumentResponseObject
    {
        public DateTime? ResponseDate { get; set; }
        public string ResponseBy { get; set; }
        public SubmitDocumentResponseBody ResponseBody { get; set; }
    }

    public class SubmitDocumentResponseBody
    {
        public string? submissionUID { get; set; }
        /// <summary>
        /// Both lists are nullable and start as null, so a body without one of them holds null, not
        /// an empty list; GetSubmissionResponseBody's list, by contrast, starts empty.
        /// </summary>
        public List<SubmitDocumentAccepted>? acceptedDocuments { get; set; }
        public List<SubmitDocumentRejected>? rejectedDocuments { get; set; }
        /// <summary>
        /// The body-level error is typed object, while each rejected document's error uses
        /// SubmitDocumentError.
        /// </summary>
        public object? error { get; set; }
    }

    public class SubmitDocumentAccepted
    {
        public string? uuid { get; set; }
        public string? invoiceCodeNumber { get; set; }
    }

    public class SubmitDocumentRejected
    {
        public string? invoiceCodeNumber { get; set; }
        public SubmitDocumentError? error { get; set; }
    }

    public class SubmitDocumentError
    {
        public string? code { get; set; }
        public string? message { get; set; }
        public string? target { get; set; }
        public object? details { get; set; }
    }
}
