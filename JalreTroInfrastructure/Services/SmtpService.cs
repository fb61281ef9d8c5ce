/*
 * Binds mail sender settings from the "AppMailSenderOptions" configuration section, or returns a
 * default instance when the section is missing.
 */
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Infrastructure.SMTP;
using JalreTro.Application.Common.Models.ApplicationMailSenderOptions;

namespace JalreTro.Infrastructure.Services;

public class SmtpService(IConfiguration configuration) : ISmtpService
{
    public AppMailSenderOptions LoadConfiguration()
        => configuration.GetSection(nameof(AppMailSenderOptions)).Get<AppMailSenderOptions>() ?? new AppMailSenderOptions();
}
