/*
 * MediatR query for one sales order to edit. The tenant and configuration IDs select the database,
 * and AcCusSalesOrderMID is the order key bound as a parameter in both SQL lookups of its handler.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Queries.GetSalesOrderForEdit
{
    public class GetSalesOrderForEditQuery : IRequest<Envelope<GetSalesOrderForEditResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("acCusSalesOrderMID")]
        public string AcCusSalesOrderMID { get; set; }
    }
}
