/*
 * Request for the report formats attached to one object in a tenant database, handled through
 * MediatR by GetReportFormatsQueryHandler.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Report.Queries.GetReportFormats
{
    public class GetReportFormatsQuery : IRequest<Envelope<GetReportFormatsResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
        /// <summary>
        /// Matched exactly against AcObjectID in AcReportFormatCompressed.
        /// </summary>
        [JsonPropertyName("objectID")]
        public string ObjectID { get; set; }
    }
}
