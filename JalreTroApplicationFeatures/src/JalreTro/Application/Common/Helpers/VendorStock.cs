/*
 * Describes a vendor stock entry. Its unit of measure is held both as a VendorStockUOM object and
 * as a separate UOMID and rate, alongside cost, price and a string GST-inclusive flag.
 */
namespace JalreTro.Application.Common.Helpers
{
    public class VendorStock
    {
        public string Id { get; set; }
        public string AcStockID { get; set; }
        public VendorStockUOM UOM { get; set; }
        public string UOMID { get; set; }
        public decimal StockUOMRate { get; set; }
        public string Description { get; set; }
        public decimal LastCost { get; set; }
        public decimal Price { get; set; }
        public string ItemIsGSTInclusive { get; set; }
    }
}
