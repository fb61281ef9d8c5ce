/*
 * Authorization filter for tenant endpoints and the reverse of the host filters. It rejects
 * unauthenticated users with UnauthorizedAccessException and rejects users with an IsHostUser
 * claim equal to "true" with ForbiddenAccessException. Only then does it run the base checks.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Filters;
using Resource = JalreTro.AppResources.Resource;

namespace JalreTro.WebAPI.Filters;

public class BpTenantAuthorizeAttribute : BpAuthorizeAttribute
{
    public override void OnAuthorization(AuthorizationFilterContext context)
    {
        var authentication = context.HttpContext.User.Identity;
        // A null Identity also fails this pattern, so a missing identity counts as
        // unauthenticated.
        if (authentication is not { IsAuthenticated: true })
            throw new UnauthorizedAccessException(
                string.Format(Resource.ValidationError_NotAuthorized, context.HttpContext.Request.Path));

        // Restrict access to Tenant-only policies
        if (context.HttpContext.User.HasClaim(c => c.Type == "IsHostUser" && c.Value == "true"))
            throw new JalreTro.WebAPI.Exceptions.ForbiddenAccessException(string.Format(Resource.ValidationError_Forbidden,
                context.HttpContext.Request.Path));

        // Execute base authorization logic
        base.OnAuthorization(context);
    }
}
