/*
 * Builds a user's access token asynchronously; the refresh token is made without any user input.
 */
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Application.Common.Contracts.Infrastructure.Identity;

public interface ITokenGeneratorService
{
    Task<string> GenerateAccessTokenAsync(ApplicationUser user, bool hasPassword = true, bool isMobileLogin = false);

    string GenerateRefreshToken();
}
