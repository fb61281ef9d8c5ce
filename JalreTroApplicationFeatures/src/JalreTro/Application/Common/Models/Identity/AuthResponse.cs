/*
 * Holds the access token and the refresh token handed back after sign-in.
 */
namespace JalreTro.Application.Common.Models.Identity;

public class AuthResponse
{
    public string AccessToken { get; set; }

    public string RefreshToken { get; set; }
}
