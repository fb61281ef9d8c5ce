/*
 * Request for a tenant's vendor list, carrying the tenant ID and configuration ID as strings,
 * which map to the camel-case JSON names given in the attributes.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetVendorListByBranch;

public class GetVendorListByBranchCommand : IRequest<Envelope<GetVendorListByBranchResponse>> {
    [JsonPropertyName("erpTenantID")]
    public string ERPTenantID { get; set; }

    [JsonPropertyName("galsaroConfigurationsID")]
    public string GalsaroConfigurationsID { get; set; }


}
