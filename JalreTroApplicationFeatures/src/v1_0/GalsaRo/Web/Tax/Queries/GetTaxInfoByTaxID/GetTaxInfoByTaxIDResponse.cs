/*
 * Holds the tax definition found by ID, or null when no AcTax row matched.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxInfoByTaxID
{
    public class GetTaxInfoByTaxIDResponse
    {
        public TaxInfo taxInfo { get; set; }
    }
}
