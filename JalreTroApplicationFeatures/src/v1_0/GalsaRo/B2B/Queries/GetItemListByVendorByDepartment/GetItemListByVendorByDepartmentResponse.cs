/*
 * Holds the vendor stock rows gathered across the requested departments; the handler always sets
 * stockList before returning.
 */
using JalreTro.Application.Common.Helpers;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetItemListByVendorByDepartment
{
    public class GetItemListByVendorByDepartmentResponse
    {
        public List<VendorStock> stockList { get; set; }
    }
}
