using JalreTro.Domain.Entities.Settings.IdentitySettings;

namespace JalreTro.Application.Common.Models.ApplicationOptions;

/// <summary>
/// Configuration section "AppUserOptions": the user defaults used while no UserSettings row is
/// stored.
/// </summary>
public class AppUserOptions
{
    public string? AllowedUserNameCharacters { get; set; }

    public bool RequireUniqueEmail { get; set; }

    public UserSettings MapToEntity()
    {
        return new UserSettings
        {
            AllowedUserNameCharacters = AllowedUserNameCharacters,
            RequireUniqueEmail = RequireUniqueEmail
        };
    }
}
