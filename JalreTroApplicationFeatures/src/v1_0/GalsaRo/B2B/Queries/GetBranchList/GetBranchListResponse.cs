/*
 * Wraps the tenant's branches as a list of ItemInfo entries.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetBranchList;

public class GetBranchListResponse
{
    public List<ItemInfo> branchList { get; set; }

}
