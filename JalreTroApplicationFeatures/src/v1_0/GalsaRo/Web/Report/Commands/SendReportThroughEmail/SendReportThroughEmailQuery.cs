/*
 * Request to email a report. It names the tenant configuration, the report attachment, the
 * recipient, subject and body, and the company email setting and company used to send it.
 */
using JalreTro.Application.Common.Models;
using MediatR;
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Report.Commands.SendReportThroughEmail
{
    public class SendReportThroughEmailQuery : IRequest<Envelope<SendReportThroughEmailResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("reportInfo")]
        public ReportInfo ReportInfoToSend { get; set; }

        [JsonPropertyName("emailInfo")]
        public ReportEmailInfo EmailInfo { get; set; }

        [JsonPropertyName("emailSettingID")]
        public string EmailSettingID { get; set; }

        [JsonPropertyName("companyID")]
        public string CompanyID { get; set; }
    }
}
