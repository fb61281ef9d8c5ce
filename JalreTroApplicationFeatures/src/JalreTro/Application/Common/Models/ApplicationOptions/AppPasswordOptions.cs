/*
 * Password rules as plain values; MapToEntity copies all six into a new PasswordSettings one to
 * one and checks nothing, so a RequiredLength of 0, or a RequiredUniqueChars above RequiredLength,
 * reaches the entity as given.
 */
using JalreTro.Domain.Entities.Settings.IdentitySettings;

namespace JalreTro.Application.Common.Models.ApplicationOptions;

public class AppPasswordOptions
{
    public int RequiredLength { get; set; }

    public int RequiredUniqueChars { get; set; }

    public bool RequireNonAlphanumeric { get; set; }

    public bool RequireLowercase { get; set; }

    public bool RequireUppercase { get; set; }

    public bool RequireDigit { get; set; }

    public PasswordSettings MapToEntity()
    {
        return new PasswordSettings
        {
            RequiredLength = RequiredLength,
            RequiredUniqueChars = RequiredUniqueChars,
            RequireNonAlphanumeric = RequireNonAlphanumeric,
            RequireLowercase = RequireLowercase,
            RequireUppercase = RequireUppercase,
            RequireDigit = RequireDigit
        };
    }
}
