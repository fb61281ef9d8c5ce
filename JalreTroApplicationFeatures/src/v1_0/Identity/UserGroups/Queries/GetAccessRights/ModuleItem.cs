/*
 * Turns flat module header (AcTellaNexModuleH) and detail (AcTellaNexModuleD) rows into a nested
 * tree of ModuleItem nodes. MapFromEntity makes one root per header, and MapFromEntityForDetail
 * adds that header's detail rows whose parent id is "0". MapFromEntityForDetailLevel then recurses
 * through detail rows by parent id, and each call raises Level by one. After each branch is built,
 * CheckIfSubModuleHasActualChildren decides whether it stays a read-only branch, becomes a
 * selectable leaf because it has an Href, or is dropped. MapFromEntityOnDemand instead returns a
 * single level of children without recursion, and rows flagged OnlySuperAdmin are enabled only
 * when IsSuperAdmin is true.
 */
using JalreTro.Domain.Entities;
using System.Collections.Generic;
using System.Linq;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetAccessRights
{
    /// <summary>
    /// A tree node; ModuleItems holds its children, and the detail-building methods set ObjectID
    /// only on leaves whose row has an Href.
    /// </summary>
    public class ModuleItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string? ParentId { get; set; }
        public bool IsChecked { get; set; }
        public bool ReadOnly { get; set; }
        public string? ObjectID { get; set; }
        public int Level { get; set; }
        public bool HasChildren { get; set; }
        public bool IsRoot { get; set; }
        public bool IsEnable { get; set; }

        /// <summary>
        /// Starts empty, so leaf nodes can be read with Any() by CheckIfSubModuleHasActualChildren
        /// without a null check.
        /// </summary>
        public List<ModuleItem> ModuleItems { get; set; } = new List<ModuleItem>();

        public static List<ModuleItem> MapFromEntity(List<AcTellaNexModuleH> MainModules, List<AcTellaNexModuleD> SubModules, bool IsSuperAdmin)
        {

            var itemlist = new List<ModuleItem>();
            foreach (var mainModule in MainModules)
            {
                // A header gets a root only if at least one of its detail rows, at any depth, has
                // a non-empty Href. The list passed down is filtered to this header, so deeper
                // lookups by parent id stay within it.
                var SubModuleList = SubModules.Where(x => x.AcTellaNexModuleHID == mainModule.AcTellaNexModuleHID && !string.IsNullOrEmpty(x.AcTellaNexModuleDHref)).ToList();
                if (SubModuleList.Any())
                {
                    // The root's Id comes from the header's icon field, while its children's
                    // ParentId is the header's HID; IsEnable is false only when the header is
                    // OnlySuperAdmin and the caller is not a super admin.
                    var mainmodulelistitem = new ModuleItem
                    {
                        Id = mainModule.AcTellaNexModuleHIcon,
                        Name = mainModule.AcTellaNexModuleHDesc,
                        ParentId = null,
                        IsRoot = true,
                        HasChildren = true,
                        Level = 0,
                        ReadOnly = true,
                        IsEnable = mainModule.OnlySuperAdmin == true ? IsSuperAdmin: true,
                        ModuleItems = MapFromEntityForDetail(mainModule.AcTellaNexModuleHID, SubModules.Where(x => x.AcTellaNexModuleHID == mainModule.AcTellaNexModuleHID).ToList(), 0, IsSuperAdmin)
                    };


                    itemlist.Add(mainmodulelistitem);
                }
            }

            return itemlist;


        }

        /// <summary>
        /// Level arrives as the parent's level and is raised by one here, so rows built under
        /// MapFromEntity's Level 0 get Level 1.
        /// </summary>
        public static List<ModuleItem> MapFromEntityForDetail(string ParentID, List<AcTellaNexModuleD> SubModules, int Level, bool IsSuperAdmin)
        {
           
           
            Level = Level + 1;
           var itemlist = new List<ModuleItem>();
            // Top-level detail rows are those under this header with parent id "0"; rows below
            // them are found by MapFromEntityForDetailLevel.
            var firstLevel = SubModules.Where(x => x.AcTellaNexModuleHID == ParentID && x.AcTellaNexModuleDIDParentID == "0").ToList();

        


            foreach (var submodulelevel1 in firstLevel)
            {
                if (firstLevel.Any())
                {

                    // Each first-level row is first built as a read-only branch with HasChildren
                    // true, and its subtree is built recursively.
                    var submodulelistitem = new ModuleItem
                    {
                        Id =submodulelevel1.AcTellaNexModuleDID,
                        Name = submodulelevel1.AcTellaNexModuleDDesc,
                        ParentId = ParentID,
                        IsRoot =false,
                        HasChildren = true,
                        Level = Level,
                        ReadOnly = true,
                        IsEnable = submodulelevel1.OnlySuperAdmin == true ? IsSuperAdmin : true,
                        ModuleItems = MapFromEntityForDetailLevel(submodulelevel1.AcTellaNexModuleDID, SubModules,Level, IsSuperAdmin)
                    };

                    // Kept as a branch when its subtree reaches a node with an ObjectID.
                    // Otherwise, if the row has an Href, it becomes a selectable leaf (ReadOnly
                    // false, ObjectID set) that still keeps any ModuleItems already built; without
                    // an Href it is dropped.
                    if (CheckIfSubModuleHasActualChildren(submodulelistitem))
                    {
                            itemlist.Add(submodulelistitem);
                    }
                    else
                    {

                        if (!string.IsNullOrEmpty(submodulelevel1.AcTellaNexModuleDHref))
                        {
                            submodulelistitem.HasChildren = false;
                            submodulelistitem.Level = Level;
                            submodulelistitem.ReadOnly = false;
                            submodulelistitem.ObjectID = submodulelevel1.AcTellaNexObjectID;
                            itemlist.Add(submodulelistitem);
                        }
                    }
                   

                }
                else
                {
                    if (!string.IsNullOrEmpty(submodulelevel1.AcTellaNexModuleDHref))
                    {
                        
                        var submodulelistitem = new ModuleItem
                        {
                            Id = submodulelevel1.AcTellaNexModuleDID,
                            Name = submodulelevel1.AcTellaNexModuleDDesc,
                            ParentId = ParentID,
                            IsRoot = false,
                            HasChildren = false,
                            ObjectID = submodulelevel1.AcTellaNexObjectID,
                            Level = Level,
                            IsEnable = submodulelevel1.OnlySuperAdmin == true ? IsSuperAdmin : true,


                        };
                        itemlist.Add(submodulelistitem);

                    }
                }

            }

            return itemlist;

        }


        /// <summary>
        /// Recursive step that collects rows whose parent id equals ParentID, at Level + 1.
        /// Example: header H (0), row D1 with parent "0" (1), row D2 with parent D1 (2); if D2 has
        /// an Href and no children it becomes a leaf with an ObjectID, and D1 is then kept as a
        /// branch.
        /// </summary>
        public static List<ModuleItem> MapFromEntityForDetailLevel(string ParentID, List<AcTellaNexModuleD> SubModules, int Level, bool IsSuperAdmin)
        {
            Level = Level + 1;
            var itemlist = new List<ModuleItem>();
            var AllLevels= SubModules.Where(x => x.AcTellaNexModuleDIDParentID == ParentID).ToList();

            foreach (var subModule in AllLevels)
            {

                // A row with child rows of its own is built as a branch and recursed into; a row
                // without any is added as a leaf only if it has an Href, and skipped otherwise.
                var NextLevels = SubModules.Where(x => x.AcTellaNexModuleDIDParentID == subModule.AcTellaNexModuleDID).ToList();

                if (NextLevels.Any())
                {
                    var submodulelistitem = new ModuleItem
                    {
                        Id = subModule.AcTellaNexModuleDID,
                        Name = subModule.AcTellaNexModuleDDesc,
                        ParentId = ParentID,
                        IsRoot = false,
                        HasChildren = true,
                        Level = Level,
                        ReadOnly = true,
                        IsEnable = subModule.OnlySuperAdmin == true ? IsSuperAdmin : true,
                        ModuleItems = MapFromEntityForDetailLevel(subModule.AcTellaNexModuleDID, SubModules, Level, IsSuperAdmin)
                    };

                    // Same keep, convert or drop rule as in MapFromEntityForDetail.
                    if (CheckIfSubModuleHasActualChildren(submodulelistitem))
                    {
                        itemlist.Add(submodulelistitem);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(subModule.AcTellaNexModuleDHref))
                        {
                            submodulelistitem.HasChildren = false;
                            submodulelistitem.Level = Level;
                            submodulelistitem.ReadOnly = false;
                            submodulelistitem.ObjectID = subModule.AcTellaNexObjectID;
                            itemlist.Add(submodulelistitem);
                        }
                    }

                }
                else
                {
                    if (!string.IsNullOrEmpty(subModule.AcTellaNexModuleDHref))
                    {
                        // ReadOnly is left at its default false, so this leaf is selectable.
                        var subModules = new ModuleItem
                        {
                            Id = subModule.AcTellaNexModuleDID,
                            Name = subModule.AcTellaNexModuleDDesc,
                            ParentId = ParentID,
                            IsRoot = false,
                            HasChildren = false,
                            ObjectID = subModule.AcTellaNexObjectID,
                            IsEnable = subModule.OnlySuperAdmin== true ? IsSuperAdmin : true,
                            Level = Level,
                        };
                        itemlist.Add(subModules);
                    }


                }
            }
                return itemlist;

        }


        /// <summary>
        /// Returns only the direct children of Id, with no Href filtering and no recursion;
        /// HasChildren tells the caller whether a row has rows below it. Level and ReadOnly stay at
        /// their defaults, ModuleItems stays empty, and ParentId is taken from the row itself.
        /// </summary>
        public static List<ModuleItem> MapFromEntityOnDemand(List<AcTellaNexModuleD> SubModules, string Id, bool IsSuperAdmin)
        {
            var itemlist = new List<ModuleItem>();
            var AllLevels = SubModules.Where(x => x.AcTellaNexModuleDIDParentID == Id).ToList();

            foreach (var Module in AllLevels)
            {

                var NextLevels = SubModules.Where(x => x.AcTellaNexModuleDIDParentID == Module.AcTellaNexModuleDID).ToList();

                if (NextLevels.Any())
                {
                    var moduleitem = new ModuleItem
                    {
                        Id = Module.AcTellaNexModuleDID,
                        Name = Module.AcTellaNexModuleDDesc,
                        ParentId = Module.AcTellaNexModuleDIDParentID,
                        IsRoot = false,
                        HasChildren = true,
                        IsEnable = Module.OnlySuperAdmin == true ? IsSuperAdmin : true,
                    };

                    itemlist.Add(moduleitem);
                }
                else
                {
                    var subModules = new ModuleItem
                    {
                        Id = Module.AcTellaNexModuleDID,
                        Name = Module.AcTellaNexModuleDDesc,
                        ParentId = Module.AcTellaNexModuleDIDParentID,
                        IsEnable = Module.OnlySuperAdmin == true ? IsSuperAdmin : true,
                        IsRoot = false,
                        HasChildren = false,
                    };
                    itemlist.Add(subModules);
                }
            }
            return itemlist;

        }

        /// <summary>
        /// Every path through the loop body returns, so the answer is decided by the first child.
        /// It is true when that child has an ObjectID; otherwise it is whatever the same check
        /// gives for that child's subtree. A node with no children gives false.
        /// </summary>
        private static bool CheckIfSubModuleHasActualChildren(ModuleItem module)
        {
           

            if (module.ModuleItems.Any())
            {
              
                foreach (var childItem in module.ModuleItems)
                {
                    if (string.IsNullOrEmpty(childItem.ObjectID))
                    {
                        if (CheckIfSubModuleHasActualChildren(childItem))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
           
        }


    }
}
