/*
 * Holds the nav menu query result as two separate lists, one of headers and one of items.
 */
using JalreTro.Application.Common.Helpers;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetNavMenu
{
    public class GetNavMenuResponse
    {
        /// <summary>
        /// Neither list is created here, so each stays null until assigned.
        /// </summary>
        public List<NavMenuHeader> MenuHeaders { get; set; }
        public List<NavMenuItem> MenuItems { get; set; }

    }

}
