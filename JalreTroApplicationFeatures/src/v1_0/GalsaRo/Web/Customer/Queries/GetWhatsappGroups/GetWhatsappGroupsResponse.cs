/*
 * Response for the WhatsApp group query, holding one ItemInfo for each ID and description pair
 * read.
 */
using System.Collections.Generic;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetWhatsappGroups
{
   public class GetWhatsappGroupsResponse
    {
        public List<ItemInfo> whatsappGroupList { get; set; }
    }
}
