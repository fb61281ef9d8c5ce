/*
 * Holds the effective tax row for the requested date, or null when no range covers it.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetEffectiveTaxInfoByTaxID
{
    public class GetEffectiveTaxInfoByTaxIDResponse
    {
        public EffectiveTaxInfo effectiveTaxInfo { get; set; }
    }
}
