/*
 * Writes one audit entry for a table record through the caller's database context, with an
 * optional snapshot.
 */
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;

namespace JalreTro.Application.Common.Contracts.Infrastructure.Logging;

public interface IAuditService
{
    Task LogAudit(IApplicationDbContext dbContext, string tableName, string eventType, string recordId, string userId, string? recordSnapshot = null);
}
