/*
 * Request for one tenant configuration's sidebar menu, dispatched through MediatR to
 * GetSidebarMenuCommandHandler.
 */
using JalreTro.Application.Common.Models;
using MediatR;
using Microsoft.AspNetCore.Mvc;

using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.SidebarMenu.Queries.GetSidebarMenu
{
    public class GetSidebarMenuCommand : IRequest<Envelope<GetSidebarMenuResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string galsaroConfigurationsID { get; set; }
        [JsonPropertyName("overviewTypeId")]
        public string overviewTypeId { get; set; }
        /// <summary>
        /// Dates arrive as strings, so any parsing or format check is up to whoever reads them.
        /// </summary>
        [JsonPropertyName("dateFrom")]
        public string dateFrom { get; set; }
        [JsonPropertyName("dateTo")]
        public string dateTo { get; set; }
    }
}
