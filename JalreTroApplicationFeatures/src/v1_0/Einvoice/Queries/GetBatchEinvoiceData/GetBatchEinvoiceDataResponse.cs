/*
 * Holds the batch e-invoice query result: transactionData as one string, and notFoundDocuments as
 * a list of strings.
 */
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetBatchEinvoiceData
{
    public class GetBatchEinvoiceDataResponse
    {
        public string transactionData { get; set; }
        public List<string> notFoundDocuments { get; set; }
        
    }
}
