/*
 * Result of the purchase-order request lookup: the supplier header defaults, its company's
 * locations, and one detail row per stock with its UOMs.
 */
using JalreTro.Application.Common.Helpers;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetItemsForPORequestCreation
{
    public class GetItemsForPORequestCreationResponse
    {
        public List<ItemInfo> locationList { get; set; }
        public PORequestMaster poRequestMaster { get; set; }
        public List<PORequestDetail> poRequestDetailList { get; set; }
    }
}
