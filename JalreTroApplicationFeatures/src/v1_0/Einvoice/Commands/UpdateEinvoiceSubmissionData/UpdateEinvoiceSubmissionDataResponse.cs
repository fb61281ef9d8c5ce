/*
 * Result object for the submission-data update, holding only a message string.
 */
namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateEinvoiceSubmissionData
{
    public class UpdateEinvoiceSubmissionDataResponse
    {
        public string message { get; set; }
    }
}
