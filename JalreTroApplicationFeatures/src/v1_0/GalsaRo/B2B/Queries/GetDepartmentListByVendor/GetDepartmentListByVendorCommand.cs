/*
 * MediatR request that names a tenant, a configuration record and a vendor code. Each property
 * maps to a camel-cased JSON key and holds a null-forgiven default until deserialization fills it.
 */
using MediatR;
using JalreTro.AppResources;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetDepartmentListByVendor
{
    public class GetDepartmentListByVendorCommand : IRequest<Envelope<GetDepartmentListByVendorResponse>> 
    {

        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; } = default!;

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; } = default!;

        [JsonPropertyName("vendorCode")]
        public string VendorCode { get; set; } = default!;
    }
}
