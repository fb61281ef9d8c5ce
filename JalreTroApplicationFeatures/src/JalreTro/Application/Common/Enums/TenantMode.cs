/*
 * Single or multi-tenant operation, numbered from 1; zero matches no member.
 */
namespace JalreTro.Application.Common.Enums;

public enum TenantMode
{
    SingleTenant = 1,
    MultiTenant = 2
}
