/*
 * Result of the report-format lookup; the handler sets an empty list when nothing matches.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Report.Queries.GetReportFormats
{
    public class GetReportFormatsResponse
    {
        public List<ReportFormatItem> reportFormats { get; set; }
    }
}
