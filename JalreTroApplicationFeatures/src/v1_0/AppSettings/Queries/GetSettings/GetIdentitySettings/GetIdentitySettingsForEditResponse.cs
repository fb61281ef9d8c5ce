/*
 * Edit models for the identity settings: one class per settings entity (user, password, lockout
 * and sign-in), and GetIdentitySettingsForEditResponse holding one of each. Each class has a
 * static MapFromEntity that copies the entity's Id and settings fields unchanged, with no checks
 * and no defaults. A null entity therefore fails with NullReferenceException inside the mapper.
 */
using JalreTro.Domain.Entities.Settings.IdentitySettings;

namespace JalreTro.Application.Features.v1_0.AppSettings.Queries.GetSettings.GetIdentitySettings
{
    /// <summary>
    /// None of the four properties is created here; each stays null until the caller sets it.
    /// </summary>
    public class GetIdentitySettingsForEditResponse
    {
        public UserSettingsForEdit UserSettingsForEdit { get; set; }

        public PasswordSettingsForEdit PasswordSettingsForEdit { get; set; }

        public LockoutSettingsForEdit LockoutSettingsForEdit { get; set; }

        public SignInSettingsForEdit SignInSettingsForEdit { get; set; }
    }

    public class UserSettingsForEdit
    {
        public Guid Id { get; set; }

        public string? AllowedUserNameCharacters { get; set; }

        public bool RequireUniqueEmail { get; set; }

        /// <summary>
        /// The character list is copied as is, so a null list stays null in the edit model.
        /// </summary>
        public static UserSettingsForEdit MapFromEntity(UserSettings userSettings)
        {
            return new UserSettingsForEdit
            {
                Id = userSettings.Id,
                AllowedUserNameCharacters = userSettings.AllowedUserNameCharacters,
                RequireUniqueEmail = userSettings.RequireUniqueEmail
            };
        }
    }

    public class PasswordSettingsForEdit
    {
        public Guid Id { get; set; }

        public int RequiredLength { get; set; }

        public int RequiredUniqueChars { get; set; }

        public bool RequireNonAlphanumeric { get; set; }

        public bool RequireLowercase { get; set; }

        public bool RequireUppercase { get; set; }

        public bool RequireDigit { get; set; }

        /// <summary>
        /// All six password rules are copied unchanged; RequiredLength and RequiredUniqueChars are
        /// not range-checked here.
        /// </summary>
        public static PasswordSettingsForEdit MapFromEntity(PasswordSettings passwordSettings)
        {
            return new PasswordSettingsForEdit
            {
                Id = passwordSettings.Id,
                RequiredLength = passwordSettings.RequiredLength,
                RequiredUniqueChars = passwordSettings.RequiredUniqueChars,
                RequireNonAlphanumeric = passwordSettings.RequireNonAlphanumeric,
                RequireLowercase = passwordSettings.RequireLowercase,
                RequireUppercase = passwordSettings.RequireUppercase,
                RequireDigit = passwordSettings.RequireDigit
            };
        }
    }

    public class LockoutSettingsForEdit
    {
        public Guid Id { get; set; }

        public bool AllowedForNewUsers { get; set; }

        public int MaxFailedAccessAttempts { get; set; }

        /// <summary>
        /// Kept as a double and copied without conversion, so its unit is whatever LockoutSettings
        /// stores.
        /// </summary>
        public double DefaultLockoutTimeSpan { get; set; }

        public static LockoutSettingsForEdit MapFromEntity(LockoutSettings lockoutSettings)
        {
            return new LockoutSettingsForEdit
            {
                Id = lockoutSettings.Id,
                AllowedForNewUsers = lockoutSettings.AllowedForNewUsers,
                MaxFailedAccessAttempts = lockoutSettings.MaxFailedAccessAttempts,
                DefaultLockoutTimeSpan = lockoutSettings.DefaultLockoutTimeSpan
            };
        }
    }

    public class SignInSettingsForEdit
    {
        public Guid Id { get; set; }

        public bool RequireConfirmedEmail { get; set; }

        public bool RequireConfirmedPhoneNumber { get; set; }

        /// <summary>
        /// Copies the two confirmation flags together with the entity's Id.
        /// </summary>
        public static SignInSettingsForEdit MapFromEntity(SignInSettings signInSettings)
        {
            return new SignInSettingsForEdit
            {
                Id = signInSettings.Id,
                RequireConfirmedEmail = signInSettings.RequireConfirmedEmail,
                RequireConfirmedPhoneNumber = signInSettings.RequireConfirmedPhoneNumber
            };
        }
    }
}
