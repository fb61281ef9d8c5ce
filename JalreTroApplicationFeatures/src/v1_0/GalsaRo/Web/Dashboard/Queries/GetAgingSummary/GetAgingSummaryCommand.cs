/*
 * MediatR request handled by GetAgingSummaryCommandHandler, which returns aging rows in an
 * envelope. The tenant and configuration IDs choose the database to query, and customerFilter
 * narrows the rows by customer name and by document type.
 */
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using Dapper;
using MediatR;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Dashboard.Queries.GetAgingSummary
{
    public class GetAgingSummaryCommand : IRequest<Envelope<GetAgingSummaryResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }


        [JsonPropertyName("galsaroConfigurationsID")]
        public string galsaroConfigurationsID { get; set; }

        [JsonPropertyName("overviewTypeId")]
        public string overviewTypeId { get; set; }

        [JsonPropertyName("dateFrom")]
        public string dateFrom { get; set; }

        [JsonPropertyName("dateTo")]
        public string dateTo { get; set; }

        [JsonPropertyName("dateFilter")]
        public string dateFilter { get; set; }

        /// <summary>
        /// This property has no JsonPropertyName, so it is bound by the serializer's naming rules
        /// for the property name customerFilter.
        /// </summary>
        public CustomerFilter customerFilter { get; set; }
    }
}
