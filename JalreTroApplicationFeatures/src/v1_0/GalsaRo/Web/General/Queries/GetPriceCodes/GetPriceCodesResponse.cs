/*
 * Result shape for the price-code query: plain code strings in the order the SQL returns them.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetPriceCodes
{
    public class GetPriceCodesResponse
    {
        public List<string> priceCodeList { get; set; }
    }
}
