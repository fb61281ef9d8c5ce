/*
 * Describes one securable object with a description and caption, classified by a type ID and a
 * module ID that point to AcTellaNexObjectType and AcTellaNexObjectModule.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    public class AcTellaNexObject : IAuditable, IConcurrencyStamp
    {
        /// <summary>
        /// Menu entries, object security pairings and user group rights all refer to this string
        /// key as AcTellaNexObjectID.
        /// </summary>
        public string AcTellaNexObjectID { get; set; } = default!;
        public string? AcTellaNexObjectDesc { get; set; }
        public string? AcTellaNexObjectCaption { get; set; }
        public string? AcTellaNexObjectTypeID { get; set; }
        public string? AcTellaNexObjectModuleID { get; set; }

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
