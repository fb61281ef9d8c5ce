/*
 * MediatR request for a sales-order listing. It names the ERP tenant and the configuration record,
 * and carries a DocumentItemFilter that is bound from the JSON key documentListingFilter.
 */
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using Dapper;
using MediatR;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Queries.GetSalesOrders
{
    public class GetSalesOrdersQuery : IRequest<Envelope<GetSalesOrdersResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("documentListingFilter")]
        public DocumentItemFilter DocFilter { get; set; }
    }
}
