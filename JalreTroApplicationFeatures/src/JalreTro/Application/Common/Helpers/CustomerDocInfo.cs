namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// One document of a customer as the customer detail lists it.
    /// </summary>
    public class CustomerDocInfo
    {
        public DateTime DocumentDate { get; set; }
        public string Location { get; set; }
        public string InvoiceNo { get; set; }
        public decimal Amount { get; set; }
        public string DocType { get; set; }
    }
}
