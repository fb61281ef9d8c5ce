/*
 * Request message naming a tenant, a configuration and a report, plus a ReportFilter. MediatR
 * passes it to the handler registered for Envelope<GetReportDataResponse>.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Report.Queries.GetReportData
{
    public class GetReportDataQuery : IRequest<Envelope<GetReportDataResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
        [JsonPropertyName("reportID")]
        public string ReportID { get; set; }
        /// <summary>
        /// IsCustomReport is a string rather than a bool, so whoever reads this query decides which
        /// values count as true.
        /// </summary>
        [JsonPropertyName("isCustomReport")]
        public string IsCustomReport { get; set; }
        [JsonPropertyName("reportFiltering")]
        public ReportFilter ReportFiltering { get; set; }
    }
}
