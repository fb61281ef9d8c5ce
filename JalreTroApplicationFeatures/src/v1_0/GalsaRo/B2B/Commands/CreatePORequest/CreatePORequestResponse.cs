/*
 * Returned on success with the request's master id and its final amount.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Commands.CreatePORequest
{
    public class CreatePORequestResponse
    {
        public string AcApprovalSupPurchaseOrderMID { get; set; }
        public decimal DocumentFinalAmount { get; set; }
    }
}
