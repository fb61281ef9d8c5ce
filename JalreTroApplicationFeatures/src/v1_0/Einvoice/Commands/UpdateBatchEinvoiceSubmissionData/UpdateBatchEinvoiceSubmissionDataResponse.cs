namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateBatchEinvoiceSubmissionData;

/// <summary>
/// Carries the requested document numbers that neither lookup query found.
/// </summary>
public class UpdateBatchEinvoiceSubmissionDataResponse
{
    public List<string> notFoundDocuments { get; set; }
}
