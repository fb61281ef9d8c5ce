/*
 * Maps TokenSettings to an edit model for the access-token and refresh-token settings.
 * MapFromEntity copies each unit field and each nullable time span unchanged, so a span that is
 * null in the entity stays null in the response.
 */
using JalreTro.Domain.Entities.Settings;

namespace JalreTro.Application.Features.v1_0.AppSettings.Queries.GetSettings.GetTokenSettings
{
    public class GetTokenSettingsForEditResponse
    {
        public Guid Id { get; set; }

        public int AccessTokenUoT { get; set; }

        /// <summary>
        /// Null when the entity has no span; no default is filled in here.
        /// </summary>
        public double? AccessTokenTimeSpan { get; set; }

        public int RefreshTokenUoT { get; set; }

        public double? RefreshTokenTimeSpan { get; set; }

        public static GetTokenSettingsForEditResponse MapFromEntity(TokenSettings tokenSettings)
        {
            return new GetTokenSettingsForEditResponse
            {
                Id = tokenSettings.Id,
                AccessTokenUoT = tokenSettings.AccessTokenUoT,
                AccessTokenTimeSpan = tokenSettings.AccessTokenTimeSpan,
                RefreshTokenUoT = tokenSettings.RefreshTokenUoT,
                RefreshTokenTimeSpan = tokenSettings.RefreshTokenTimeSpan
            };
        }
    }
}
