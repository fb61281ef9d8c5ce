using Microsoft.AspNetCore.Http;

namespace JalreTro.Application.Common.Extensions;

public static class HttpContextAccessorExtensions
{
    /// <summary>
    /// The signed-in user's ID from the "UserId" claim of the access token, or null outside an
    /// authenticated request.
    /// </summary>
    public static string GetUserId(this IHttpContextAccessor httpContextAccessor)
    {
        return httpContextAccessor.HttpContext?.User.FindFirst("UserId")?.Value;
    }

    /// <summary>
    /// Every value of the "permissions" claims, the same claims the authorization policies read.
    /// </summary>
    public static List<string> AllUserPermission(this IHttpContextAccessor httpContextAccessor)
    {
        return httpContextAccessor.HttpContext?.User.FindAll("permissions").Select(c => c.Value).ToList() ?? new List<string>();
    }
}
