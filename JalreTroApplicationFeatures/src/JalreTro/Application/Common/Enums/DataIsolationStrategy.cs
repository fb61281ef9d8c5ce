/*
 * Shared or per-tenant database layout; numbering starts at 1, so zero names neither value.
 */
namespace JalreTro.Application.Common.Enums;

public enum DataIsolationStrategy
{
    SharedDatabaseForAllTenants = 1,
    SeparateDatabasePerTenant = 2
}
