using JalreTro.Domain.Entities.Settings;

namespace JalreTro.Application.Common.Models.ApplicationOptions;

/// <summary>
/// Token lifetimes with their units of time (UnitOfTime values), used while no TokenSettings row
/// is stored.
/// </summary>
public class AppTokenOptions
{
    public int AccessTokenUoT { get; set; }

    public double? AccessTokenTimeSpan { get; set; }

    public int RefreshTokenUoT { get; set; }

    public double? RefreshTokenTimeSpan { get; set; }

    public TokenSettings MapToEntity()
    {
        return new TokenSettings
        {
            AccessTokenUoT = AccessTokenUoT,
            AccessTokenTimeSpan = AccessTokenTimeSpan,
            RefreshTokenUoT = RefreshTokenUoT,
            RefreshTokenTimeSpan = RefreshTokenTimeSpan
        };
    }
}
