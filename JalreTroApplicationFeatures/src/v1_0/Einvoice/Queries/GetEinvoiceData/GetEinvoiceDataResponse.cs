/*
 * Holds the transaction data for one e-invoice as two strings.
 */
namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetEinvoiceData
{
    public class GetEinvoiceDataResponse
    {
        public string transactionData { get; set; }

        public string transactionJsonString { get; set; }

    }
}
