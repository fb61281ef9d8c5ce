/*
 * Holds string constants for document type labels. The values contain spaces and capitals, so any
 * exact match must use them as written.
 */
namespace JalreTro.Application.Common.Helpers
{
    public class DocumentType
    {
        public const string CashSales = "Cash Sales";
        public const string PurchaseOrder = "Purchase Order";
        public const string CustomerInvoice = "Customer Invoice";
        public const string STK = "STOCK TAKE";
        public const string STKCYC = "STOCK TAKE CYCLE";
    }
}
