using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Infrastructure.MultiTenancy;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Extensions;

namespace JalreTro.Infrastructure.Services;

/// <summary>
/// A request naming a tenant in its header is a tenant request; creating a tenant (POST to the
/// Tenants route) is a host request even when it names one.
/// </summary>
public class TenantResolver(IHttpContextAccessor httpContextAccessor, IConfiguration configuration) : ITenantResolver
{
    public TenantMode TenantMode => configuration.GetValue<TenantMode>("AppOptions:AppTenantOptions:TenantMode");

    public bool IsTenantRequest => httpContextAccessor.HttpContext?.GetTenantName() != null;

    public bool IsTenantCreationHostRequest
    {
        get
        {
            var request = httpContextAccessor.HttpContext?.Request;
            return request != null && HttpMethods.IsPost(request.Method)
                   && request.Path.StartsWithSegments("/api/v1.0/Tenants", StringComparison.OrdinalIgnoreCase);
        }
    }
}
