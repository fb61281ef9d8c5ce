/*
 * Stores one API endpoint record with a description, type, version, URL and an Active flag, plus
 * the creation, modification and deletion stamps and concurrency stamp covered by IAuditable and
 * IConcurrencyStamp.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    public class AcApiEndpoint : IAuditable, IConcurrencyStamp
    {
        public int ID { get; set; } = default!;
        public string? Desc { get; set; }
        public string? Type { get; set; }
        public string? Version { get; set; }
        public string? EndpointUrl { get; set; }
        /// <summary>
        /// Active starts false, so a new endpoint is inactive until it is set.
        /// </summary>
        public bool Active { get; set; } = default!;

        public string? CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
