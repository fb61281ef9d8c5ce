/*
 * Response for the email group query, holding one ItemInfo for each ID and description pair the
 * handler reads.
 */
using JalreTro.Application.Common.Helpers;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetEmailGroups
{
    public class GetEmailGroupsResponse
    {
        public List<ItemInfo> emailGroupList { get; set; }
    }
}
