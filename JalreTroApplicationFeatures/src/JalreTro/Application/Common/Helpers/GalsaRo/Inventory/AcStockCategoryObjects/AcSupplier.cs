/*
 * Declares the same nine properties, with the same defaults, as AcStockCategory, including the
 * category ID and description fields, so it carries the shape of a stock category record under a
 * different type.
 */
using System;

namespace JalreTro.Application.Common.Helpers.GalsaRo.Inventory.AcStockCategoryObjects
{
    public class AcSupplier
    {
        public string AcStockCategoryID { get; set; } = null;
        public string AcStockCategoryDesc { get; set; } = null;
        public string MatrixCategoryStockID { get; set; } = null;
        public string MatrixCategoryBarcode { get; set; } = null;
        public string CreateBy { get; set; }
        public DateTime? CreateDate { get; set; }
        public string EditBy { get; set; }
        public DateTime? EditDate { get; set; }
        public int Stamp { get; set; }
    }
}
