using JalreTro.Application.Common.Contracts.Infrastructure.MultiTenancy;
using JalreTro.Application.Common.Extensions;
using UriHelper = Microsoft.AspNetCore.Http.Extensions.UriHelper;
using Resource = JalreTro.AppResources.Resource;
using TenantMode = JalreTro.Application.Common.Enums.TenantMode;

namespace JalreTro.WebAPI.Middleware;

/// <summary>
/// Wraps the rest of the pipeline: checks tenant ownership before it runs, then converts 401/403
/// status codes into exceptions.
/// </summary>
public class ChallengeMiddleware
{
    private readonly RequestDelegate _request;

    public ChallengeMiddleware(RequestDelegate requestDelegate) => _request =
        requestDelegate ?? throw new ArgumentNullException(nameof(requestDelegate));

    public async Task InvokeAsync(HttpContext context, ITenantResolver tenantResolver)
    {
        if (context == null) throw new ArgumentNullException(nameof(context));

        // Runs before the next delegate, so a tenant mismatch stops the request before any
        // endpoint executes.
        EnforceTenantAccessControl(context, tenantResolver);

        await _request(context);

        // Other status codes pass through unchanged.
        switch (context.Response.StatusCode)
        {
            case StatusCodes.Status401Unauthorized:
                throw new UnauthorizedAccessException(
                    string.Format(Resource.ValidationError_NotAuthorized,
                        UriHelper.GetDisplayUrl(context.Request).Split('?')[0]));

            case StatusCodes.Status403Forbidden:
                throw new JalreTro.WebAPI.Exceptions.ForbiddenAccessException(String.Format(Resource
                    .ValidationError_Forbidden, context.Request.Path));
        }
    }

    /// <summary>
    /// Enforce company-based access control:
    /// users can only access endpoints belonging to their own company (tenant).
    /// Skips the check for web sockets or unauthenticated contexts.
    /// </summary>
    private static void EnforceTenantAccessControl(
        HttpContext httpContext,
        ITenantResolver tenantResolver)
    {
        // Only enforce tenant access control when:
        // - Request is tenant-mode
        // - This is a real tenant request (not root or creation host)
        if (tenantResolver.TenantMode != JalreTro.Application.Common.Enums.TenantMode.MultiTenant ||
            !tenantResolver.IsTenantRequest ||
            tenantResolver.IsTenantCreationHostRequest)
        {
            return;
        }

        // Skip authorization for unauthenticated or web socket requests
        if (!httpContext.IsUserAuthenticated() ||
            httpContext.IsWebSocketRequest())
        {
            return;
        }

        // Check tenant claim mismatch
        var tenantFromHeader = httpContext.GetTenantName();
        var tenantFromUserClaim = httpContext.GetTenantNameFromUserClaims();

        // Ordinal, case-sensitive comparison: "Acme" and "acme" count as different tenants. If
        // both values are null, they compare equal and the request passes.
        if (tenantFromHeader != tenantFromUserClaim)
        {
            throw new UnauthorizedAccessException(Resource.ValidationError_NotAuthorizedAccessRelatedOtherCompanys);
        }
    }
}
