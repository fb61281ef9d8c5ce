/*
 * Response for the customer search: the current page of CustomerItem rows, plus totalRecords,
 * which counts matches across all pages.
 */
using JalreTro.Application.Common.Helpers;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomers
{
    public class GetCustomersResponse
    {      
        public List<CustomerItem> customerList { get; set; }
        public int totalRecords { get; set; }

    }
}
