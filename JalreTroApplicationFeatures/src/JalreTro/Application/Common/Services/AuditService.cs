/*
 * Writes rows to the SysAuditLog table in two ways. One path reads the EF change tracker and turns
 * each added, modified or deleted entity into an AuditEntry holding its type name, primary key,
 * state and a JSON snapshot. It then adds one SysAuditLog per entry and saves. The other path adds
 * a single row from values the caller supplies and saves it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.Identity;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Common.Services
{
    public class AuditService : IAuditService
    {
        public void LogChangesAsync(DbContext dbContext, CancellationToken cancellationToken = default)
        {
            var entries = new List<AuditEntry>();
            foreach (var entry in dbContext.ChangeTracker.Entries())
            {
                // Log entities are skipped, so the audit rows added below are not audited in turn,
                // and detached or unchanged entries have nothing to record.
                if (entry.Entity is SysAuditLog || entry.Entity is SysAPILog
                    || entry.State == EntityState.Detached || entry.State == EntityState.Unchanged)
                    continue;

                var auditEntry = new AuditEntry(entry);

                entries.Add(auditEntry);
            }

            // Rows are added only after the tracker has been read in full, so the new audit rows
            // do not appear among the entries being read.
            foreach (var entry in entries)
            {
                var audit = new SysAuditLog
                {
                    TableName = entry.EntityType,
                    RecordId = entry.Id,
                    EventType = entry.State,
                    RecordSnapshot = entry.RecordSnapshot
                };

                dbContext.Set<SysAuditLog>().Add(audit);
            }

            // Blocks until the save finishes; the audit rows and every other pending change on
            // this context are written in this one call.
            dbContext.SaveChangesAsync(cancellationToken).GetAwaiter().GetResult();
        }

        public async Task LogAudit(IApplicationDbContext dbContext, string tableName, string eventType, string recordId, string userId, string? recordSnapshot = null)
        {
            var newAuditMessage = new SysAuditLog
            {
                TableName = tableName,
                RecordId = recordId,
                EventType = eventType,
                RecordSnapshot = recordSnapshot ?? string.Empty,
                CreatedBy = userId,
                CreatedOn = DateTime.UtcNow
            };

            await dbContext.SysAuditLogs.AddAsync(newAuditMessage);
            await dbContext.SaveChangesAsync();
        }
    }

    public class AuditEntry
    {
        public AuditEntry(EntityEntry entry)
        {
            var options = new JsonSerializerOptions
            {
                ReferenceHandler = ReferenceHandler.Preserve,
                WriteIndented = true
            };

            EntityType = entry.Entity.GetType().Name;
            State = entry.State.ToString();
            // Only the first key property is taken, so a composite key records just one part; the
            // result is null when no key property is found.
            Id = entry.Properties.FirstOrDefault(p => p.Metadata.IsPrimaryKey())?.CurrentValue.ToString();                  
            // Preserve writes $id/$ref markers, so cycles among navigation properties serialize
            // instead of throwing; null characters are then stripped and the text trimmed.
            RecordSnapshot = JsonSerializer.Serialize(entry.Entity, options).Replace("\0", String.Empty).Trim();              
        }

        public string EntityType { get; }
        public string State { get; }
        public string Id { get; }
        public string RecordSnapshot { get; }
    }
}
