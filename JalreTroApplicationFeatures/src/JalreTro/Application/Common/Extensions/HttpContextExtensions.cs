using Microsoft.AspNetCore.Http;

namespace JalreTro.Application.Common.Extensions;

/// <summary>
/// The tenant travels in the "BP-Tenant" header (the header Swagger documents) and, for a signed-in
/// user, in the "TenantName" claim of the access token.
/// </summary>
public static class HttpContextExtensions
{
    public const string TenantHeaderName = "BP-Tenant";

    public const string TenantClaimType = "TenantName";

    public static bool IsUserAuthenticated(this HttpContext httpContext)
        => httpContext.User.Identity?.IsAuthenticated == true;

    public static bool IsWebSocketRequest(this HttpContext httpContext)
        => httpContext.WebSockets.IsWebSocketRequest;

    public static string? GetTenantName(this HttpContext httpContext)
    {
        var tenantName = httpContext.Request.Headers[TenantHeaderName].ToString();
        return string.IsNullOrWhiteSpace(tenantName) ? null : tenantName;
    }

    public static string? GetTenantNameFromUserClaims(this HttpContext httpContext)
        => httpContext.User.FindFirst(TenantClaimType)?.Value;
}
