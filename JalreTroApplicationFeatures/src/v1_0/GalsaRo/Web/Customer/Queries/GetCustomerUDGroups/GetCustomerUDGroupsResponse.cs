/*
 * Response body for the UD group query, holding one ItemInfo for each ID and description row the
 * handler reads.
 */
using JalreTro.Application.Common.Helpers;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerUDGroups
{
   public class GetCustomerUDGroupsResponse
    {      
        public List<ItemInfo> cusUDGroupList { get; set; }
    }
}
