/*
 * Contract whose single method returns AppMailSenderOptions for sending mail.
 */
using JalreTro.Application.Common.Models.ApplicationMailSenderOptions;

namespace JalreTro.Application.Common.Contracts.Infrastructure.SMTP;

public interface ISmtpService
{
    AppMailSenderOptions LoadConfiguration();
}
