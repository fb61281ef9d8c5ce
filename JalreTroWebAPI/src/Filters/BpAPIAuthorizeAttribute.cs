using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Filters;
using Resource = JalreTro.AppResources.Resource;

namespace JalreTro.WebAPI.Filters;

/// <summary>
/// To check requests related to the Host Users are Authorized or not, through the <see cref="Authorize"/> 
/// attribute.
/// <remarks>
/// do not use for Other endpoints.
/// </remarks>
/// </summary>
public class BpAPIAuthorizeAttribute : BpAuthorizeAttribute
{
    /// <summary>
    /// Host-only check: an unauthenticated caller is rejected as unauthorized before the claim
    /// check, so a missing login never surfaces as forbidden.
    /// </summary>
    public override void OnAuthorization(AuthorizationFilterContext context)
    {
        var authentication = context.HttpContext.User.Identity;
        if (authentication is not { IsAuthenticated: true })
        {
            throw new UnauthorizedAccessException(
                string.Format(Resource.ValidationError_NotAuthorized, context.HttpContext.Request.Path));
        }

        // Restrict access to Host-only policies
        if (!context.HttpContext.User.HasClaim(c => c.Type == "IsHostUser" && c.Value == "true"))
        {
            throw new JalreTro.WebAPI.Exceptions.ForbiddenAccessException(String.Format(
                Resource.ValidationError_Forbidden, context.HttpContext.Request.Path));
        }

        // Execute base authorization logic //
        base.OnAuthorization(context);
    }
}
