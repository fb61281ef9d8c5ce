/*
 * Holds the tax codes returned by the selection-method query, each an ItemInfo with ID and
 * percent.
 */
using System.Collections.Generic;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxCodesBySelectionMethod
{
    public class GetTaxCodesBySelectionMethodResponse
    {
        public List<ItemInfo> taxCodeList { get; set; }
    }
}
