/*
 * Registers authentication, then the challenge middleware, then authorization, so the challenge
 * step sees the authenticated user before authorization runs.
 */
using JalreTro.WebAPI.Middleware;
using IApplicationBuilder = Microsoft.AspNetCore.Builder.IApplicationBuilder;

namespace JalreTro.WebAPI.Extensions;

public static class AuthMiddlewareExtensions
{
    public static IApplicationBuilder UseAuth(this IApplicationBuilder app) => app
        .UseAuthentication()
        .UseChallenge()
        .UseAuthorization();
}
