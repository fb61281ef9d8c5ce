namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomers
{
    /// <summary>
    /// One AcCustomer row of the customer list, with the row count of the whole filtered list.
    /// </summary>
    public class CustomerItem
    {
        public int TotalCustomerRecords { get; set; }
        public string AcCustomerID { get; set; }
        public string AcCustomerName { get; set; }
        public string BillingContact1 { get; set; }
        public string BillingEmail { get; set; }
        public string BillingAddress1 { get; set; }
        public string BillingAddress2 { get; set; }
        public string BillingAddress3 { get; set; }
        public string AcCurrencyID { get; set; }
        public string AcTermID { get; set; }
        public string AcSalesmanID { get; set; }
        public string PriceCode { get; set; }
        public decimal LocalCreditLimit { get; set; }
        public decimal LocalBalanceAmount { get; set; }
    }
}
