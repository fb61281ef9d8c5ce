/*
 * Response holding a report's raw bytes, which may be null.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Report.Queries.GetReportData
{
    public class GetReportDataResponse
    {
        public byte[]? reportStream { get; set; }
    }
}
