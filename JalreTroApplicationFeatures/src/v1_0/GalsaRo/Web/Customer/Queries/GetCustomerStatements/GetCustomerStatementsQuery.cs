/*
 * Request message for a customer statement lookup. Its JSON uses camelCase names, and MediatR
 * sends it to the handler that returns an Envelope of GetCustomerStatementsResponse.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using System;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerStatements
{
    public class GetCustomerStatementsQuery : IRequest<Envelope<GetCustomerStatementsResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
        [JsonPropertyName("customerID")]
        public string CustomerID { get; set; }

        /// <summary>
        /// Carried as a string rather than a bool, so the JSON has to send it as a quoted value.
        /// </summary>
        [JsonPropertyName("isOpenBalance")]
        public string IsOpenBalance { get; set; }

        [JsonPropertyName("dateFrom")]
        public DateTime DateFrom { get; set; }

        [JsonPropertyName("dateTo")]
        public DateTime DateTo { get; set; }
    }

}
