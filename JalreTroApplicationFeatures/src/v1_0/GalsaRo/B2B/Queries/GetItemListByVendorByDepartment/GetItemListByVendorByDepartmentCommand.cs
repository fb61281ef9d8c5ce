/*
 * MediatR request for a vendor's stock items within a department tree. The tenant and
 * configuration IDs select the connection settings, and VendorCode filters rows by supplier. The
 * handler flattens departmentList into department IDs and queries each one separately.
 */
using MediatR;
using JalreTro.AppResources;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetItemListByVendorByDepartment
{
    public class GetItemListByVendorByDepartmentCommand : IRequest<Envelope<GetItemListByVendorByDepartmentResponse>>
    {
       
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; } = default!;

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; } = default!;

        [JsonPropertyName("vendorCode")]
        public string VendorCode { get; set; } = default!;

        [JsonPropertyName("departmentList")]
        public List<DepartmentInfo> departmentList { get; set; } = default!;
    }
}
