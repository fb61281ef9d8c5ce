using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Filters;
using Resource = JalreTro.AppResources.Resource;

namespace JalreTro.WebAPI.Filters;

/// <summary>
/// Authorize attribute that throws instead of answering, so BpExceptionHandler writes the
/// 401/403 error response: the user must be signed in and, when Policy is set, satisfy it.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public class BpAuthorizeAttribute : AuthorizeAttribute, IAuthorizationFilter
{
    public virtual void OnAuthorization(AuthorizationFilterContext context)
    {
        if (context.HttpContext.User.Identity is not { IsAuthenticated: true })
            throw new UnauthorizedAccessException(
                string.Format(Resource.ValidationError_NotAuthorized, context.HttpContext.Request.Path));

        if (string.IsNullOrWhiteSpace(Policy))
            return;

        var authorizationService = context.HttpContext.RequestServices.GetRequiredService<IAuthorizationService>();
        if (!authorizationService.AuthorizeAsync(context.HttpContext.User, Policy).Result.Succeeded)
            throw new JalreTro.WebAPI.Exceptions.ForbiddenAccessException(string.Format(Resource.ValidationError_Forbidden,
                context.HttpContext.Request.Path));
    }
}
