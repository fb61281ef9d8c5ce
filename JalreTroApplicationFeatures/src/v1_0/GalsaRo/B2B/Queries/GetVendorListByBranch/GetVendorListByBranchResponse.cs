/*
 * Holds the vendor list returned by the vendor-list query as ItemInfo entries.
 */
using JalreTro.Application.Common.Helpers;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetVendorListByBranch;

public class GetVendorListByBranchResponse {

    public List<ItemInfo> vendorList { get; set; }

}
