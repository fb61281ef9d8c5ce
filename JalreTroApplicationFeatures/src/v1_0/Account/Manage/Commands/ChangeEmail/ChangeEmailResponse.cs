/*
 * Result of starting an email change, holding confirmation flags, an optional link, a success
 * message and optional auth data, filled by ChangeEmailCommandHandler.
 */
using JalreTro.Application.Common.Models.Identity;

namespace JalreTro.Application.Features.v1_0.Account.Manage.Commands.ChangeEmail
{
    public class ChangeEmailResponse
    {
        public bool RequireConfirmedAccount { get; set; }
        public bool DisplayConfirmAccountLink { get; set; }
        public string? EmailConfirmationUrl { get; set; }
        public string? SuccessMessage { get; set; }
        public AuthResponse? AuthResponse { get; set; }
    }
}
