/*
 * Request to fetch stocks for one tenant configuration, carrying the tenant ID, the configuration
 * ID and an item filter under camel-cased JSON names.
 */
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using MediatR;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetStocks
{
    public class GetStocksQuery : IRequest<Envelope<GetStocksResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("itemFilter")]
        public ItemFilter ItemFilter { get; set; }
    }
}
