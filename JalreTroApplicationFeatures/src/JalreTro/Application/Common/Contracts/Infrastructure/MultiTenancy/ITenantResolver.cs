/*
 * Tells how the current request relates to tenants: its mode, tenant request, tenant-creation host
 * request.
 */
using JalreTro.Application.Common.Enums;

namespace JalreTro.Application.Common.Contracts.Infrastructure.MultiTenancy;

public interface ITenantResolver
{
    TenantMode TenantMode { get; }

    bool IsTenantRequest { get; }

    bool IsTenantCreationHostRequest { get; }
}
