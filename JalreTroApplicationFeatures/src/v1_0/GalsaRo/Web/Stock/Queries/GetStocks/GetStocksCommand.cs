/*
 * Stock listing request dispatched through MediatR to GetStocksCommandHandler; IsDetail picks the
 * detailed query over the paged header listing.
 */
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.AcStockObjects;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Stock.Queries.GetStocks
{
    public class GetStocksCommand : IRequest<Envelope<GetStocksResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string galsaroConfigurationsID { get; set; }
        [JsonPropertyName("isDetail")]
        public bool IsDetail { get; set; }
        /// <summary>
        /// The handler needs StockFilter, its PageSort and FilterConditions to be non-null, and it
        /// rewrites PageSort's sort fields in place.
        /// </summary>
        [JsonPropertyName("stockFilter")]
        public StockFilter StockFilter { get; set; }
    }
}
