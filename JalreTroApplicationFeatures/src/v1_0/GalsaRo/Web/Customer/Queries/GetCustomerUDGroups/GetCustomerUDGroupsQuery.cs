/*
 * Request for the customer UD group list. It carries only the two IDs that pick a tenant's Galsaro
 * configuration row, and MediatR routes it to its handler.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerUDGroups
{
    public class GetCustomerUDGroupsQuery : IRequest<Envelope<GetCustomerUDGroupsResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
    }
}
