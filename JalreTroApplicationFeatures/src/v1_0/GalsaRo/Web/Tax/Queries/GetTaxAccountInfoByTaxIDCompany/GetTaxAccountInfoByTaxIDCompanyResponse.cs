/*
 * Holds the single mapping row found by the company tax account query, or null when none matched.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxAccountInfoByTaxIDCompany
{
    public class GetTaxAccountInfoByTaxIDCompanyResponse
    {
        public CompanyTaxInfo companyTaxInfo { get; set; }
    }
}
