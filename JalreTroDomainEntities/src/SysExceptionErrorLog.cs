/*
 * Logs one error by function name, action type, the related request body and the error message,
 * keyed by a Guid, with audit and concurrency stamp fields.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    public class SysExceptionErrorLog : IAuditable, IConcurrencyStamp
    {
        public Guid ID { get; set; } = default!;
        /// <summary>
        /// All four detail fields are nullable strings, so any of them can be left empty.
        /// </summary>
        public string? FunctionName { get; set; }
        public string? ActionType { get; set; }
        public string? RequestBody { get; set; }
        public string? ErrorMessage { get; set; }

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
