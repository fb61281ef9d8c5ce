/*
 * Lockout settings as plain values; MapToEntity copies all three into a new LockoutSettings
 * unchanged, with no range check on the attempt count or the span.
 */
using JalreTro.Domain.Entities.Settings.IdentitySettings;

namespace JalreTro.Application.Common.Models.ApplicationOptions;

public class AppLockoutOptions
{
    public bool AllowedForNewUsers { get; set; }

    public int MaxFailedAccessAttempts { get; set; }

    /// <summary>
    /// Minutes, as Program.cs reads it for IdentityOptions.
    /// </summary>
    public double DefaultLockoutTimeSpan { get; set; }

    public LockoutSettings MapToEntity()
    {
        return new LockoutSettings
        {
            AllowedForNewUsers = AllowedForNewUsers,
            MaxFailedAccessAttempts = MaxFailedAccessAttempts,
            DefaultLockoutTimeSpan = DefaultLockoutTimeSpan
        };
    }
}
