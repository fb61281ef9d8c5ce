/*
 * Defines a tenant by a Guid ID and a subdomain name, with flags for whether it is enabled and
 * whether it is registered with SEP, plus audit and concurrency stamp fields.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    public class Tenant : IAuditable, IConcurrencyStamp
    {
        public Guid Id { get; set; }
        public string SubdomainName { get; set; } = default!;
        /// <summary>
        /// Both flags start false, so a new tenant is disabled and not SEP-registered until they
        /// are set.
        /// </summary>
        public bool Enabled { get; set; } = default!;
        public bool IsSEPRegistered { get; set; } = default!;

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
