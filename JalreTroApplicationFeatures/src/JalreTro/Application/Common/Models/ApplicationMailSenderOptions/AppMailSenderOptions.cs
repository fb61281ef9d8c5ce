namespace JalreTro.Application.Common.Models.ApplicationMailSenderOptions;

/// <summary>
/// SMTP settings for the account emails (activation and password reset).
/// </summary>
public class AppMailSenderOptions
{
    public string Host { get; set; }

    public int Port { get; set; }

    public bool EnableSsl { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }

    public string SenderEmail { get; set; }

    public string SenderName { get; set; }
}
