/*
 * MapToEntity copies both confirmation requirements into a new SignInSettings, making a fresh
 * entity on each call.
 */
using JalreTro.Domain.Entities.Settings.IdentitySettings;

namespace JalreTro.Application.Common.Models.ApplicationOptions;

public class AppSignInOptions
{
    public bool RequireConfirmedEmail { get; set; }

    public bool RequireConfirmedPhoneNumber { get; set; }

    public SignInSettings MapToEntity()
    {
        return new SignInSettings
        {
            RequireConfirmedEmail = RequireConfirmedEmail,
            RequireConfirmedPhoneNumber = RequireConfirmedPhoneNumber
        };
    }
}
