/*
 * Carries customerList, one ItemInfo per AcCustomer row with AcCustomerID as ID and AcCustomerName
 * as Description; it is empty when there are none.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetCustomers
{
    public class GetCustomersResponse
    {
        // ERP Items 
        public List<ItemInfo> customerList { get; set; }
    }
}
