/*
 * Logs one API call: its type, HTTP method, URI, request headers and body, response code, response
 * headers and body, and client IP. Each entry is keyed by a Guid and has audit and concurrency
 * stamp fields.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    public class SysAPILog : IAuditable, IConcurrencyStamp
    {
        public Guid ID { get; set; } = default!;
        public string? APIType { get; set; }
        public string? RequestMethod { get; set; }
        public string? RequestUri { get; set; }
        public string? RequestHeaders { get; set; }
        public string? RequestBody { get; set; }
        /// <summary>
        /// ResponseCode is a non-nullable Int32, so a record with no response code set holds 0
        /// rather than null.
        /// </summary>
        public System.Int32 ResponseCode { get; set; } = default!;
        public string? ResponseHeaders { get; set; }
        public string? ResponseBody { get; set; }
        public string? ClientIP { get; set; }

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
