/*
 * Declares setup for a single-tenant database or for multi-tenant databases by isolation strategy.
 */
using JalreTro.Application.Common.Enums;

namespace JalreTro.Infrastructure.Contracts.Persistence;

public interface IDatabaseInitializerService
{
    Task CreateSingleTenantDatabase();

    Task InitializeMultiTenantDatabase(DataIsolationStrategy dataIsolationStrategy);
}
