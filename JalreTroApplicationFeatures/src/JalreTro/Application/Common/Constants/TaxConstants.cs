namespace JalreTro.Application.Common.Constants
{
    public static class TaxConstants
    {
        /// <summary>
        /// Which tax codes a tax picker offers.
        /// </summary>
        public enum TaxSelectionMethod
        {
            ALL,
            PURCHASE_ONLY,
            SUPPLY_ONLY,
            REALIZED_GAIN_LOSS_ONLY,
            SALES_AND_SERVICE_TAX_SUPPLY_ONLY,
            SALES_AND_SERVICE_TAX_PURCHASE_ONLY
        }
    }
}
