/*
 * Response returned after an email send; emailStatus is not set.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Report.Commands.SendReportThroughEmail
{
    public class SendReportThroughEmailResponse
    {
        public string emailStatus { get; set; }
    }
}
