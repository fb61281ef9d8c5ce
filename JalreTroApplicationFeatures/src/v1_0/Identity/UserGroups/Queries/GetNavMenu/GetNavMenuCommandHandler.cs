/*
 * Builds the navigation menu for the current user from the permission strings in the HTTP context,
 * keeping only those whose third dot-separated part is "ACCESS". Those permissions are matched
 * against the user's group security rows joined to module headers and details. Matched headers
 * become a distinct, ordered header list. Matched details are widened upward through their parent
 * chains by the two MapToItem overloads, then MapToItemSelf nests that flat list into a tree
 * rooted at items whose parent ID is "0". Any exception yields a BadRequest envelope carrying the
 * exception message instead of a partial menu.
 */
using Azure.Core;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetNavMenu
{
    public class GetNavMenuCommandHandler : IRequestHandler<GetNavMenuCommand, Envelope<GetNavMenuResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public GetNavMenuCommandHandler(IApplicationDbContext dbContext, IHttpContextAccessor httpContextAccessor)
        {
            this._dbContext = dbContext;
            this._httpContextAccessor = httpContextAccessor;
        }

        public async Task<Envelope<GetNavMenuResponse>> Handle(GetNavMenuCommand request, CancellationToken cancellationToken)
        {
            var userId = _httpContextAccessor.GetUserId();
            var permissions = _httpContextAccessor.AllUserPermission();
            List<string[]> userPermissions = new List<string[]>();
            List<AcTellaNexModuleH> allMenuHeaders = new List<AcTellaNexModuleH>();
            List<AcTellaNexModuleD> allMenuItems = new List<AcTellaNexModuleD>();
            var result = new GetNavMenuResponse();
            try
            {
                foreach (var permission in permissions)
                {
                    // Parts are used as header ID, object ID and security ID in that order, e.g.
                    // "H1.OBJ5.ACCESS" becomes ["H1","OBJ5","ACCESS"]. A string with fewer than
                    // three parts throws IndexOutOfRangeException, which the catch below turns
                    // into a BadRequest.
                    var itemPermission = permission.Split(".");
                    if (itemPermission[2] == "ACCESS")
                        userPermissions.Add(itemPermission);
                }
                // User IDs are compared as upper-cased strings, so the match ignores case. If no
                // user row matches, FirstOrDefaultAsync returns the type's default value, and that
                // value is then used as the group filter below.
                var userGroupId = await _dbContext.Users.Where(u => u.Id.ToString().ToUpper() == _httpContextAccessor.GetUserId().ToUpper()).Select(u => u.AcTellaNexUserGroupID).FirstOrDefaultAsync();
                // Loads the security rows of every group, with their object, module detail and
                // module header, into memory. The joins are inner joins, so a row missing any of
                // those links is dropped. Filtering by group and permission happens in memory
                // afterwards.
                var getUserMenu = await (from gs in _dbContext.AcTellaNexUserGroupSecurityAs
                                         join o in _dbContext.AcTellaNexObject on gs.AcTellaNexObjectID equals o.AcTellaNexObjectID
                                         join md in _dbContext.AcTellaNexModuleD on o.AcTellaNexObjectID equals md.AcTellaNexObjectID
                                         join mh in _dbContext.AcTellaNexModuleH on md.AcTellaNexModuleHID equals mh.AcTellaNexModuleHID
                                         select new { GroupSecAs = gs, Object = o, ModuleD = md, ModuleH = mh })
                                        .ToListAsync(cancellationToken);
                foreach (var itemPermission in userPermissions)
                {
                    // For one permission, picks the lowest-DisplaySeq header among rows allowed
                    // ("Y") for the user's group. When nothing matches, null is added, and
                    // MapToHeader skips it later.
                    var menu = getUserMenu
                        .Where(x => x.ModuleD.AcTellaNexModuleHID == itemPermission[0] && x.ModuleD.AcTellaNexObjectID == itemPermission[1] && x.GroupSecAs.AcTellaNexObjectSecurityID == itemPermission[2] && x.GroupSecAs.IsAllow == "Y" && x.GroupSecAs.AcTellaNexUserGroupID == userGroupId)
                        .Select(x => x.ModuleH)
                        .OrderBy(x => x.ModuleHDisplaySeq)
                        .FirstOrDefault();
                    allMenuHeaders.Add(menu);
                    // Same filter as above, but yields the module detail. Null entries added here
                    // are skipped by the entry MapToItem overload.
                    var item = getUserMenu
                        .Where(x => x.ModuleD.AcTellaNexModuleHID == itemPermission[0] && x.ModuleD.AcTellaNexObjectID == itemPermission[1] && x.GroupSecAs.AcTellaNexObjectSecurityID == itemPermission[2] && x.GroupSecAs.IsAllow == "Y" && x.GroupSecAs.AcTellaNexUserGroupID == userGroupId)
                        .Select(x => x.ModuleD)
                        .OrderBy(x => x.ModuleDDisplaySeq)
                        .FirstOrDefault();
                    allMenuItems.Add(item);
                }
                // Headers are sorted before mapping, so DistinctBy, which keeps the first
                // occurrence per Id, keeps that sorted order. Null entries sort first because of
                // a?., but MapToHeader drops them.
                result.MenuHeaders = MapToHeader(allMenuHeaders.OrderBy(a => a?.ModuleHDisplaySeq).ToList())
                .DistinctBy(x => x.Id)
                .ToList();
                // Every module detail that has a header, used only as the lookup pool when
                // MapToItem climbs parent chains. Because it is not limited to the user's
                // permissions, ancestors appear even without their own ACCESS permission.
                var menuItems = await (from md in _dbContext.AcTellaNexModuleD
                                       join mh in _dbContext.AcTellaNexModuleH on md.AcTellaNexModuleHID equals mh.AcTellaNexModuleHID
                                       select md)
                                        .Distinct()
                                        .OrderBy(x => x.ModuleDDisplaySeq)
                                        .ToListAsync(cancellationToken);

                // Each permitted item is preceded by its ancestors, and DistinctBy keeps the first
                // copy of each Id. So an item that is both permitted and an ancestor of an earlier
                // item keeps the Level of its first appearance.
                var navMenuItems = MapToItem(allMenuItems.OrderBy(a => a?.ModuleDDisplaySeq).ToList(), menuItems.OrderBy(a => a.ModuleDDisplaySeq).ToList())
                .DistinctBy(x => x.Id)
                .ToList();
                // Only items whose parent is "0" become roots, sorted by Ordering. An item whose
                // ancestor chain ended without reaching a "0" parent is not reachable from any
                // root and drops out of the tree.
                result.MenuItems = MapToItemSelf(navMenuItems
                .Where(x => x.ItemParent == "0")
                .OrderBy(x => x.Ordering)
                .DistinctBy(x => x.Id).ToList(),
                navMenuItems);
                return Envelope<GetNavMenuResponse>.Result.Ok(result);
            }
            catch (Exception ex)
            {
                var error = ex;
                // Every exception, including cancellation, is reported as a BadRequest carrying
                // only its message.
                return Envelope<GetNavMenuResponse>.Result.BadRequest(error.Message);
            }
        }
        /// <summary>
        /// Copies each non-null header, in list order, into a NavMenuHeader. The description fills
        /// both HeaderName and HeaderDesc.
        /// </summary>
        private List<NavMenuHeader> MapToHeader(List<AcTellaNexModuleH> menuHeaders)
        {
            var navHeaders = new List<NavMenuHeader>();
            foreach (var menuHeader in menuHeaders)
            {
                if (menuHeader != null)
                {
                    NavMenuHeader navHeader = new NavMenuHeader
                    {
                        Id = menuHeader.AcTellaNexModuleHID,
                        HeaderName = menuHeader.AcTellaNexModuleHDesc,
                        HeaderDesc = menuHeader.AcTellaNexModuleHDesc,
                        HeaderIcon = menuHeader.AcTellaNexModuleHIcon,
                        Ordering = menuHeader.ModuleHDisplaySeq,
                        CreatedBy = menuHeader.CreatedBy,
                        CreatedOn = menuHeader.CreatedOn
                    };
                    navHeaders.Add(navHeader);
                }
            }
            return navHeaders;
        }
        /// <summary>
        /// Entry overload for permitted items, which get Level 0. For each item whose parent ID is
        /// not "0", its ancestors from allMenuItems are emitted first, nearest parent last, then
        /// the item itself. Example: C with parent B, B with parent A, A with parent "0" yields [A
        /// Level 2, B Level 1, C Level 0], so Level counts steps up from the permitted item, not
        /// down from the root.
        /// </summary>
        private List<NavMenuItem> MapToItem(List<AcTellaNexModuleD> menuItems, List<AcTellaNexModuleD> allMenuItems)
        {
            var navItems = new List<NavMenuItem>();
            //level 0 based
            foreach (var userMenuItem in menuItems)
            {
                var parentItems = new List<NavMenuItem>();
                int level = 0;
                if (userMenuItem != null)
                {
                    NavMenuItem navItem = new NavMenuItem
                    {
                        Id = userMenuItem.AcTellaNexModuleDID,
                        ItemName = userMenuItem.AcTellaNexModuleDDesc,
                        ItemDesc = userMenuItem.AcTellaNexModuleDDesc,
                        ItemParent = userMenuItem.AcTellaNexModuleDIDParentID,
                        ItemIcon = userMenuItem.AcTellaNexModuleDIcon,
                        ItemHref = userMenuItem.AcTellaNexModuleDHref,
                        ItemPage = userMenuItem.AcTellaNexModuleDPage,
                        HeaderId = userMenuItem.AcTellaNexModuleHID,
                        Ordering = userMenuItem.ModuleDDisplaySeq,
                        Level = level,
                        PermissionName = userMenuItem.AcTellaNexModuleHID + "." + userMenuItem.AcTellaNexObjectID,
                        CreatedBy = userMenuItem.CreatedBy,
                        CreatedOn = userMenuItem.CreatedOn
                    };
                    if (userMenuItem.AcTellaNexModuleDIDParentID != "0")
                    {
                        // A parent ID not present in allMenuItems gives an empty list, so the
                        // chain ends there without error. Recursion stops only when a chain
                        // reaches a "0" parent or a missing ID.
                        parentItems = MapToItem(allMenuItems.Where(x => x.AcTellaNexModuleDID == userMenuItem.AcTellaNexModuleDIDParentID).ToList(), allMenuItems, level);
                        navItems.AddRange(parentItems);
                    }
                    navItems.Add(navItem);
                }
            }
            return navItems;
        }
        /// <summary>
        /// Ancestor overload: raises level by one per step up. Unlike the entry overload it has no
        /// null check, since its entries come from allMenuItems.
        /// </summary>
        private List<NavMenuItem> MapToItem(List<AcTellaNexModuleD> menuItems, List<AcTellaNexModuleD> allMenuItems, int level)
        {
            var navItems = new List<NavMenuItem>();
            //level 0 based            
            level += 1;
            foreach (var userMenuItem in menuItems)
            {
                var parentItems = new List<NavMenuItem>();
                NavMenuItem navItem = new NavMenuItem
                {
                    Id = userMenuItem.AcTellaNexModuleDID,
                    ItemName = userMenuItem.AcTellaNexModuleDDesc,
                    ItemDesc = userMenuItem.AcTellaNexModuleDDesc,
                    ItemParent = userMenuItem.AcTellaNexModuleDIDParentID,
                    ItemIcon = userMenuItem.AcTellaNexModuleDIcon,
                    ItemHref = userMenuItem.AcTellaNexModuleDHref,
                    ItemPage = userMenuItem.AcTellaNexModuleDPage,
                    HeaderId = userMenuItem.AcTellaNexModuleHID,
                    Ordering = userMenuItem.ModuleDDisplaySeq,
                    Level = level,
                    PermissionName = userMenuItem.AcTellaNexModuleHID + "." + userMenuItem.AcTellaNexObjectID,
                    CreatedBy = userMenuItem.CreatedBy,
                    CreatedOn = userMenuItem.CreatedOn
                };
                if (userMenuItem.AcTellaNexModuleDIDParentID != "0")
                {
                    parentItems = MapToItem(allMenuItems.Where(x => x.AcTellaNexModuleDID == userMenuItem.AcTellaNexModuleDIDParentID).ToList(), allMenuItems, level);
                    navItems.AddRange(parentItems);
                }
                navItems.Add(navItem);
            }


            return navItems;
        }
        /// <summary>
        /// Copies each item and recursively attaches as children the entries of allMenuItems whose
        /// ItemParent equals its Id. Leaves get an empty ItemChildren list, and children keep their
        /// order in allMenuItems rather than being sorted by Ordering.
        /// </summary>
        private List<NavMenuItem> MapToItemSelf(List<NavMenuItem> menuItems, List<NavMenuItem> allMenuItems)
        {
            var navSelfItems = new List<NavMenuItem>();
            foreach (var userMenuItem in menuItems)
            {
                var childItems = allMenuItems.Where(x => x.ItemParent == userMenuItem.Id).ToList();
                NavMenuItem navSelfItem = new NavMenuItem
                {
                    Id = userMenuItem.Id,
                    ItemName = userMenuItem.ItemName,
                    ItemDesc = userMenuItem.ItemDesc,
                    ItemParent = userMenuItem.ItemParent,
                    ItemIcon = userMenuItem.ItemIcon,
                    ItemHref = userMenuItem.ItemHref,
                    ItemPage = userMenuItem.ItemPage,
                    HeaderId = userMenuItem.HeaderId,
                    Ordering = userMenuItem.Ordering,
                    Level = userMenuItem.Level,
                    PermissionName = userMenuItem.PermissionName,
                    ItemChildren = MapToItemSelf(childItems, allMenuItems),
                    CreatedBy = userMenuItem.CreatedBy,
                    CreatedOn = userMenuItem.CreatedOn
                };
                navSelfItems.Add(navSelfItem);
            }
            return navSelfItems;

        }
    }
}
