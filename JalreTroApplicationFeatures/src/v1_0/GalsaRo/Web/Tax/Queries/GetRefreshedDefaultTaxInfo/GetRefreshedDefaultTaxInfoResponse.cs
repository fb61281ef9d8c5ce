/*
 * Default tax refresh reply; each part is filled independently and stays null when its query found
 * no row.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetRefreshedDefaultTaxInfo
{
    public class GetRefreshedDefaultTaxInfoResponse
    {
        public TaxInfo taxInfo { get; set; }
        public EffectiveTaxInfo effectiveTaxInfo { get; set; }
        public CompanyTaxInfo companyTaxInfo { get; set; }
    }
}
