/*
 * Holds one purchase-order approval step: the flow, tier and tier-level IDs, the tier number, an
 * amount-from and amount-to range, and the approval level and rule text.
 */
namespace JalreTro.Application.Common.Helpers
{
    public class POApprovalRecord
    {
        public string AcApprovalSupPurchaseOrderMID { get; set; }
        public string AcApprovalFlowTierLevelID { get; set; }
        public string AcApprovalFlowTierID { get; set; }
        public string AcApprovalFlowID { get; set; }
        public int ApprovalTier { get; set; }
        public decimal AmountFrom { get; set; }
        public decimal AmountTo { get; set; }
        public int ApprovalLevel { get; set; }
        public string ApprovalRule { get; set; }
    }
}
