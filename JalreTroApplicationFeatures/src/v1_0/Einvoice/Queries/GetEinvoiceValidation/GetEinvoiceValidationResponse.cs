/*
 * Carries the mapped status, document date and requested number; documentDate stays default while
 * synchronization is pending.
 */
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetEinvoiceValidation
{
    public class GetEinvoiceValidationResponse
    {
        public string status { get; set; }
        public DateTime documentDate { get; set; }
        public string documentNumber { get; set; }
    }
}
