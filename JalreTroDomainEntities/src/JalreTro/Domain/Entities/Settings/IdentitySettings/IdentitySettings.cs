/*
 * Rows for the Identity user, password, lockout and sign-in settings. On every /api request
 * UseIdentityOptions reads the first row of each table and copies its fields onto the matching
 * IdentityOptions group.
 */
using System;

namespace JalreTro.Domain.Entities.Settings.IdentitySettings
{
    public class UserSettings
    {
        public Guid Id { get; set; }
        public string? AllowedUserNameCharacters { get; set; }
        public bool RequireUniqueEmail { get; set; }
    }

    public class PasswordSettings
    {
        public Guid Id { get; set; }
        public int RequiredLength { get; set; }
        public int RequiredUniqueChars { get; set; }
        public bool RequireNonAlphanumeric { get; set; }
        public bool RequireLowercase { get; set; }
        public bool RequireUppercase { get; set; }
        public bool RequireDigit { get; set; }
    }

    public class LockoutSettings
    {
        public Guid Id { get; set; }
        public bool AllowedForNewUsers { get; set; }
        public int MaxFailedAccessAttempts { get; set; }
        /// <summary>
        /// Read as minutes: 15 becomes a 15-minute lockout, and 0.5 becomes thirty seconds.
        /// </summary>
        public double DefaultLockoutTimeSpan { get; set; }
    }

    public class SignInSettings
    {
        public Guid Id { get; set; }
        public bool RequireConfirmedEmail { get; set; }
        public bool RequireConfirmedPhoneNumber { get; set; }
    }
}
