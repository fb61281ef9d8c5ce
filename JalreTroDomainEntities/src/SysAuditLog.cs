/*
 * Records one audit event, keyed by an int ID: the table name, the record ID, the event type and a
 * snapshot of the record stored as a string.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    public class SysAuditLog : IAuditable, IConcurrencyStamp
    {
        public int ID { get; set; } = default!;
        public string? TableName { get; set; }
        /// <summary>
        /// The record ID is held as text, whatever type the table's own key has.
        /// </summary>
        public string? RecordId { get; set; }
        public string? EventType { get; set; }
        public string? RecordSnapshot { get; set; }

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
