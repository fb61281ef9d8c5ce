/*
 * Request naming the tenant and configuration whose locations are wanted, under camel-cased JSON
 * names.
 */
using JalreTro.Application.Common.Models;
using MediatR;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Locations.Queries.GetLocations
{
    public class GetLocationsQuery : IRequest<Envelope<GetLocationsResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
    }
}
