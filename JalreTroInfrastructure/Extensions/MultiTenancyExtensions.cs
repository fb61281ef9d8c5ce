/*
 * Middleware that runs before the rest of the pipeline. It repoints the request's
 * IApplicationDbContext at the tenant's own database only when four conditions hold: the mode is
 * multi-tenant, the request is a tenant request, it is not a tenant-creation host request, and
 * SeparateDatabasePerTenant is configured.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using JalreTro.Application.Common.Contracts.Infrastructure.MultiTenancy;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Extensions;

namespace JalreTro.Infrastructure.Extensions;

public static class MultiTenancyExtensions
{
    /// <summary>
    /// With a database per tenant, a tenant request's DbContext is pointed at its tenant's database.
    /// </summary>
    public static IApplicationBuilder UseMultiTenancy(this IApplicationBuilder app) => app.Use(async (context, next) =>
    {
        var tenantResolver = context.RequestServices.GetRequiredService<ITenantResolver>();
        var configuration = context.RequestServices.GetRequiredService<IConfiguration>();

        if (tenantResolver.TenantMode == TenantMode.MultiTenant && tenantResolver.IsTenantRequest && !tenantResolver.IsTenantCreationHostRequest &&
            configuration.GetValue<DataIsolationStrategy>("AppOptions:AppTenantOptions:DataIsolationStrategy") == DataIsolationStrategy.SeparateDatabasePerTenant)
        {
            // The result is ignored: a null or blank tenant name makes TrySwitchToTenantDatabase
            // return false, which leaves the context on the host database.
            context.RequestServices.GetRequiredService<IApplicationDbContext>().TrySwitchToTenantDatabase(context.GetTenantName()!);
        }

        await next(context);
    });
}
