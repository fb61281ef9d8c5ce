/*
 * Describes a navigation menu item that points to a header through HeaderId and can nest child
 * items. It also carries an href, page, permission name, level and ordering.
 */
using System;
using System.Collections.Generic;

namespace JalreTro.Application.Common.Helpers
{
    public class NavMenuItem
    {
        public string Id { get; set; }
        public string ItemName { get; set; }
        public string ItemDesc { get; set; }
        public string ItemIcon { get; set; }
        public string IconType { get; set; }
        public string ItemHref { get; set; }
        public string ItemPage { get; set; }
        /// <summary>
        /// The parent is referenced by an ID string while ItemChildren holds the child objects
        /// themselves, and nothing in this class keeps the two consistent.
        /// </summary>
        public string ItemParent { get; set; }
        /// <summary>
        /// Null until assigned, because this class creates no list.
        /// </summary>
        public List<NavMenuItem> ItemChildren { get; set; }
        public string PermissionName { get; set; }
        public string HeaderId { get; set; }
        public int Level { get; set; }
        public decimal Ordering { get; set; }
        public bool IsActive { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
    }
}
