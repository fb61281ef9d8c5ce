/*
 * Flat row for dashboard figures, naming a customer, currency, company and document, and carrying
 * amounts such as balance, sales before GST, revenue, sales and returns.
 */
namespace JalreTro.Application.Common.Helpers.GalsaRo.Web.AcDashboardObjects
{
    /// <summary>
    /// One row of a dashboard figure: a sales, document or aging amount.
    /// </summary>
    public class AcDashboard
    {
        public string AcCustomerName { get; set; }
        public string AcCurrencyID { get; set; }
        public string AcCompanyID { get; set; }
        public DateTime DocumentDate { get; set; }
        public string DocumentType { get; set; }
        public string DocumentNumber { get; set; }
        public decimal BalanceAmount { get; set; }
        public decimal SalesBeforeGST { get; set; }
        public decimal TotalRevenue { get; set; }
        public decimal TotalSales { get; set; }
        public decimal TotalReturn { get; set; }
        /// <summary>
        /// The order and quotation counts are integers, unlike the decimal amounts above.
        /// </summary>
        public int TotalOrder { get; set; }
        public int TotalQuotation { get; set; }
    }
}
