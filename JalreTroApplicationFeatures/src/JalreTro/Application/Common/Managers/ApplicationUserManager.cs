/*
 * Each Send method asks the base UserManager for a token of its purpose and Base64Url-encodes the
 * token's UTF-8 bytes. It then hands a subject from Resource and a BuildBody text to
 * SendEmailAsync, which builds a plain-text MailMessage and an SmtpClient from the settings
 * ISmtpService returns. Reset and activation mail go to user.Email, and change-email mail goes to
 * the new address. CheckForConcurrencyConflict stands apart and compares the stored stamp with the
 * one the client sent.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using JalreTro.Application.Common.Contracts.Infrastructure.SMTP;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace JalreTro.Application.Common.Managers;

/// <summary>
/// UserManager with the account emails and the concurrency check the identity handlers use.
/// Emails carry the user ID and a Base64Url-encoded token, which the confirm and reset requests
/// send back.
/// </summary>
public class ApplicationUserManager : UserManager<ApplicationUser>
{
    private readonly ISmtpService _smtpService;

    public ApplicationUserManager(IUserStore<ApplicationUser> store,
                                  IOptions<IdentityOptions> optionsAccessor,
                                  IPasswordHasher<ApplicationUser> passwordHasher,
                                  IEnumerable<IUserValidator<ApplicationUser>> userValidators,
                                  IEnumerable<IPasswordValidator<ApplicationUser>> passwordValidators,
                                  ILookupNormalizer keyNormalizer,
                                  IdentityErrorDescriber errors,
                                  IServiceProvider services,
                                  ILogger<UserManager<ApplicationUser>> logger,
                                  ISmtpService smtpService)
        : base(store, optionsAccessor, passwordHasher, userValidators, passwordValidators, keyNormalizer, errors, services, logger)
    {
        _smtpService = smtpService;
    }

    public async Task SendResetPasswordAsync(ApplicationUser user)
    {
        var token = await GeneratePasswordResetTokenAsync(user);
        // The verifying side must reverse this, Base64Url-decoding and then UTF-8-decoding, to
        // recover the exact token the base class checks.
        var code = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(token));

        // The ! only quiets the compiler; a user without an email fails when the MailAddress is
        // built.
        await SendEmailAsync(user.Email!, Resource.General_ResetPassword, BuildBody(Resource.General_ToResetYourPassword, user.Id, code));
    }

    public async Task SendActivationEmailAsync(ApplicationUser user)
    {
        var token = await GenerateEmailConfirmationTokenAsync(user);
        var code = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(token));

        await SendEmailAsync(user.Email!, Resource.General_ConfirmEmail, BuildBody(Resource.General_PleaseCheckYourEmailToConfirmYourAccount, user.Id, code));
    }

    public async Task SendChangeEmailAsync(ApplicationUser user, string newEmail)
    {
        var token = await GenerateChangeEmailTokenAsync(user, newEmail);
        var code = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(token));

        // Sent to newEmail, not the current address, and the token is bound to that address, so
        // the change must be confirmed with the same newEmail.
        await SendEmailAsync(newEmail, Resource.General_EmailChangeConfirmation, BuildBody(Resource.General_ConfirmLinkToChangeEmail, user.Id, code));
    }

    /// <summary>
    /// Throws when the stamp the client loaded no longer matches the stored one, meaning someone
    /// else saved the user in between.
    /// </summary>
    public void CheckForConcurrencyConflict(string currentConcurrencyStamp, string requestConcurrencyStamp)
    {
        // The comparison is ordinal, so stamps that differ only in case conflict, and two null
        // stamps count as equal and pass.
        if (!string.Equals(currentConcurrencyStamp, requestConcurrencyStamp, StringComparison.Ordinal))
            throw new DbUpdateConcurrencyException("The record was modified by another user after it was loaded.");
    }

    private static string BuildBody(string text, string userId, string code)
    {
        // With text "Reset", userId "7" and code "abc", the body is "Reset", a blank line,
        // "UserId: 7" and "Code: abc", each break being Environment.NewLine.
        return $"{text}{Environment.NewLine}{Environment.NewLine}UserId: {userId}{Environment.NewLine}Code: {code}";
    }

    private async Task SendEmailAsync(string to, string subject, string body)
    {
        // Settings are fetched on every send rather than kept in the manager.
        var options = _smtpService.LoadConfiguration();

        using var message = new MailMessage(new MailAddress(options.SenderEmail, options.SenderName), new MailAddress(to))
        {
            Subject = subject,
            Body = body,
            IsBodyHtml = false
        };

        using var client = new SmtpClient(options.Host, options.Port)
        {
            EnableSsl = options.EnableSsl,
            UseDefaultCredentials = false,
        };
        // Credentials are set after the initializer because setting UseDefaultCredentials to false
        // clears them, so the reverse order would drop them. With no UserName, the mail goes out
        // unauthenticated.
        if (!string.IsNullOrEmpty(options.UserName))
            client.Credentials = new NetworkCredential(options.UserName, options.Password);

        // Send failures propagate to the caller of the Send method; nothing is caught here.
        await client.SendMailAsync(message);
    }
}
