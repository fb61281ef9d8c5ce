/*
 * Issues an access token and a refresh token together as a pair for one user.
 */
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Application.Common.Contracts.Application;

public interface IAuthService
{
    Task<(string accessToken, string refreshToken)> GenerateAccessAndRefreshTokens(ApplicationUser user, bool hasPassword = true, bool isMobileLogin = false);
}
