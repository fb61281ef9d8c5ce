/*
 * Emails a report to a recipient through the SMTP server set up for the company. The tenant
 * configuration gives the connection string for the tenant's database. There the company's email
 * setting row provides the sender address, server, port, SSL flag, credentials and timeout. The
 * report arrives Base64-encoded, is decoded into an in-memory attachment and sent synchronously.
 * Any exception along the way becomes a BadRequest carrying its message.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using System.IO;
using System.Net.Mail;
using System.Net;
using Microsoft.Data.SqlClient;
using System.Text;
using JalreTro.Application.Common.Helpers;
using Dapper;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Report.Commands.SendReportThroughEmail
{
    public class SendReportThroughEmailQueryHandler : IRequestHandler<SendReportThroughEmailQuery, Envelope<SendReportThroughEmailResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private GalsaRoReportFilter galsaRoReportFIlter { get; set; } = new GalsaRoReportFilter();

        public SendReportThroughEmailQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<SendReportThroughEmailResponse>> Handle(SendReportThroughEmailQuery request, CancellationToken cancellationToken)
        {
            try
            {
                SendReportThroughEmailResponse response = new SendReportThroughEmailResponse();
                CompanyEmailSettings emailSettings = new CompanyEmailSettings();

                // The IDs are matched ignoring letter case on both sides.
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

                // The setting must belong to both the given setting ID and the given company.
                string emailSql = "SELECT * FROM AcCompanyEmailSetting" +
                    " WHERE AcCompanyEmailSettingID = @CompanyEmailSettingID" +
                    " AND AcCompanyID = @CompanyID";

                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    var queryResult = await conn.QueryFirstOrDefaultAsync<CompanyEmailSettings>
                        (emailSql, new { CompanyEmailSettingID = request.EmailSettingID, CompanyID = request.CompanyID });

                    if (queryResult != null)
                    {
                        // If no row matches, emailSettings stays a fresh CompanyEmailSettings, and
                        // the sender and SMTP values come from its defaults.
                        emailSettings = queryResult;
                    }
                }

                MailAddress fromSend = new MailAddress(emailSettings.CompanyEmailAddress);
                MailAddress sendTo = new MailAddress(request.EmailInfo.EmailTo);

                using (var message = new MailMessage(fromSend, sendTo))
                {
                    var stream = request.ReportInfoToSend.ReportStream;

                    // Text that is not valid Base64 throws here, and the catch turns that into a
                    // BadRequest.
                    var byteStream = Convert.FromBase64String(stream);

                    message.Subject = request.EmailInfo.Subject;
                    message.Body = request.EmailInfo.Body;
                    message.IsBodyHtml = false;

                    // The attachment reads from the decoded bytes; disposing the message at the
                    // end of the using block disposes the attachment too.
                    var attachment = new Attachment(new MemoryStream(byteStream), request.ReportInfoToSend.AttachmentName, request.ReportInfoToSend.AttachmentMediaType);

                    message.Attachments.Add(attachment);

                    using (var client = new SmtpClient())
                    {
                        client.Host = emailSettings.OutgoingMailServerSMTP;
                        client.Port = emailSettings.OutgoingMailServerPort;
                        // Only the exact string "Y" turns SSL on; "y", "N" or null leave it off.
                        client.EnableSsl = emailSettings.IsEnableSSL == "Y" ? true : false;
                        client.UseDefaultCredentials = false;
                        client.Credentials = new NetworkCredential(emailSettings.LoginUserName, emailSettings.LoginPassword);
                        // The stored timeout is in seconds and SmtpClient wants milliseconds, so a
                        // stored 30 becomes 30000.
                        client.Timeout = emailSettings.MailServerTimeout * 1000;

                        client.Send(message);
                    }
                }


                return Envelope<SendReportThroughEmailResponse>.Result.Ok(response);
            }
            catch (Exception e)
            {
                return Envelope<SendReportThroughEmailResponse>.Result.BadRequest(e.Message, false);
            }
        }

    }
}
