/*
 * Adds ChallengeMiddleware to the pipeline, which checks tenant claims and turns 401 or 403
 * responses into exceptions.
 */
using JalreTro.WebAPI.Middleware;

namespace JalreTro.WebAPI.Extensions
{
    public static class ChallengeMiddlewareExtension
    {
        public static IApplicationBuilder UseChallenge(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<ChallengeMiddleware>();
        }
    }
}
