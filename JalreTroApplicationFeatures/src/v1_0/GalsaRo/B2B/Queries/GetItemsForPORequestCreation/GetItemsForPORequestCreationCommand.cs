/*
 * A MediatR request with camelCase JSON property names that carries a tenant ID, a configuration
 * ID, a vendor code and a list of department IDs as strings; its handler answers with an Envelope
 * of GetItemsForPORequestCreationResponse.
 */
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using JalreTro.AppResources;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetItemsForPORequestCreation;
public class GetItemsForPORequestCreationCommand : IRequest<Envelope<GetItemsForPORequestCreationResponse>>
{
    [JsonPropertyName("erpTenantID")]
    public string ERPTenantID { get; set; }
    [JsonPropertyName("galsaroConfigurationsID")]
    public string GalsaroConfigurationsID { get; set; }
    [JsonPropertyName("vendorCode")]
    public string VendorCode { get; set; }

    [JsonPropertyName("departmentList")]
    public List<string> departmentList { get; set; }

}
