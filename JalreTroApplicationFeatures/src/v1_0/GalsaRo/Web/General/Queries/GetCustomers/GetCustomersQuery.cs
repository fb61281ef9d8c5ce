using MediatR;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetCustomers
{
    /// <summary>
    /// Query for Getting Customers
    /// </summary>
    public class GetCustomersQuery : IRequest<Envelope<GetCustomersResponse>>
    {
        /// <summary>
        /// ERP Tenant ID
        /// </summary>
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        /// <summary>
        /// GalsaRo Configurations ID
        /// </summary>
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
    }
}
