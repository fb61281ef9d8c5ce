/*
 * Describes a navigation menu header: its name, icon and icon type, description, decimal ordering,
 * an active flag, and created and modified audit fields.
 */
using System;

namespace JalreTro.Application.Common.Helpers
{
    public class NavMenuHeader
    {
        public string Id { get; set; }
        public string HeaderName { get; set; }
        public string HeaderIcon { get; set; }
        public string IconType { get; set; }
        public string HeaderDesc { get; set; }
        public decimal Ordering { get; set; }
        public bool IsActive { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        /// <summary>
        /// Only ModifiedOn is nullable, so a header that was never modified can have no modified
        /// time, while CreatedOn always holds some value.
        /// </summary>
        public DateTime? ModifiedOn { get; set; }
    }
}
