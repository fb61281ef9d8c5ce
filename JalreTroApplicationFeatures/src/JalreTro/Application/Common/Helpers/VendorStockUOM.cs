/*
 * Links one stock ID to one unit-of-measure ID, with its decimal rate and last cost.
 */
namespace JalreTro.Application.Common.Helpers
{
    public class VendorStockUOM
    {
        public string AcStockID { get; set; }
        public string AcStockUOMID { get; set; }
        public decimal StockUOMRate { get; set; }
        public decimal LastCost { get; set; }
    }
}
