/*
 * Response for the shipping address query, holding the customer's Address rows in ItemDisplaySeq
 * order.
 */
using JalreTro.Application.Common.Helpers;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetShippingAddresses
{
   public class GetShippingAddressesResponse
    {
        public List<Address> shippingAddresses { get; set; }
    }
}
