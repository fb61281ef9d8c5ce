/*
 * MediatR request to update a customer: it carries a tenant ID, a configurations ID and the
 * changed details, and its handler answers with an Envelope wrapping an UpdateCustomerResponse.
 */
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;
using MediatR;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Commands.UpdateCustomer
{
    /// <summary>
    /// JSON DataType
    /// </summary>
    public class UpdateCustomerCommand : IRequest<Envelope<UpdateCustomerResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
        /// <summary>
        /// Uses the same customerInfo JSON key as the create command.
        /// </summary>
        [JsonPropertyName("customerInfo")]
        public CustomerInfo UpdatedCustomerInfo { get; set; }

    }
}
