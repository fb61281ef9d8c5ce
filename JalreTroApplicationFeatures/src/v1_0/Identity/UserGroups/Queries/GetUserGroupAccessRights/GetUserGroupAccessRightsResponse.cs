/*
 * Turns flat module header and detail rows into a nested ModuleItem tree. MapFromEntity makes one
 * root per header that has at least one detail row with an Href. MapFromEntityForDetail adds that
 * header's top-level detail rows, and MapFromEntityForDetailLevel recurses down the parent links.
 * After each node's children are built, CheckIfSubModuleHasActualChildren decides whether the node
 * stays a read-only group, becomes an editable leaf carrying its ObjectID, or is dropped.
 * MapFromEntityOnDemand instead returns a single level for lazy loading.
 */
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System.Collections.Generic;
using System.Linq;
using JalreTro.Application.Common.Helpers;
using Microsoft.IdentityModel.Tokens;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroupAccessRights
{
    public class GetUserGroupAccessRightsResponse : AuditableDto
    {
        public List<ModuleItem> ModuleItems { get; set; } = new List<ModuleItem>();
        public List<AccessRight> AccessRights { get; set; } = new List<AccessRight>();
    }

    /// <summary>
    /// One node of the module tree. ObjectID is set only on leaves built from rows with an Href,
    /// which is what CheckIfSubModuleHasActualChildren tests; in the full tree, roots and groups
    /// are ReadOnly and leaves are not.
    /// </summary>
    public class ModuleItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
        public bool IsChecked { get; set; }
        public bool ReadOnly { get; set; }
        public string ObjectID { get; set; }
        public bool IsEnable { get; set; }
        public int Level { get; set; }
        public bool HasChildren { get; set; }
        public bool IsRoot { get; set; }
        public List<ModuleItem> ModuleItems { get; set; } = new List<ModuleItem>();

        /// <summary>
        /// A header is included only if at least one of its detail rows has a non-empty Href, and
        /// then it is added even when the recursive mapping below it returns no items. Roots take
        /// the header's icon value as Id and Level 0; the child pass receives all of the header's
        /// detail rows, not only those with an Href.
        /// </summary>
        public static List<ModuleItem> MapFromEntity(List<AcTellaNexModuleH> MainModules, List<AcTellaNexModuleD> SubModules, bool IsSuperAdmin)
        {
            var Modules = new List<ModuleItem>();

            foreach (var mainModule in MainModules)
            {
                var tempSubModule = SubModules
                    .Where(x => x.AcTellaNexModuleHID == mainModule.AcTellaNexModuleHID)
                    .Where(x => x.AcTellaNexModuleDHref.IsNullOrEmpty() == false)
                    .ToList();

                if (tempSubModule.Any())
                {
                    var newmodule = new ModuleItem
                    {
                        Id = mainModule.AcTellaNexModuleHIcon,
                        Name = mainModule.AcTellaNexModuleHDesc,
                        ParentId = null,
                        IsRoot = true,
                        HasChildren = true,
                        Level = 0,
                        IsEnable = mainModule.OnlySuperAdmin == true ? IsSuperAdmin : true,
                        ReadOnly = true,
                        ModuleItems = MapFromEntityForDetail(mainModule.AcTellaNexModuleHID, SubModules.Where(x => x.AcTellaNexModuleHID == mainModule.AcTellaNexModuleHID).ToList(), 0, IsSuperAdmin)
                    };
                    Modules.Add(newmodule);
                }
            }

            return Modules;
        }

        /// <summary>
        /// Maps a header's top-level detail rows, those whose parent id is the string "0", at Level
        /// + 1 (1 under a root). Each row first gets its subtree from MapFromEntityForDetailLevel.
        /// It is kept as a group if CheckIfSubModuleHasActualChildren passes, turned into an
        /// editable leaf if it has an Href, and skipped otherwise.
        /// </summary>
        public static List<ModuleItem> MapFromEntityForDetail(string ParentID, List<AcTellaNexModuleD> SubModules, int Level, bool IsSuperAdmin)
        {
            Level++;
            var Modules = new List<ModuleItem>();
            var tempSubModule = SubModules
               .Where(x => x.AcTellaNexModuleHID == ParentID)
               .Where(x => x.AcTellaNexModuleDIDParentID == "0")
               .ToList();

            foreach (var subModule in tempSubModule)
            {
                if (tempSubModule.Any())
                {
                    var newsubmodule = new ModuleItem
                    {
                        Id = subModule.AcTellaNexModuleDID,
                        Name = subModule.AcTellaNexModuleDDesc,
                        ParentId = ParentID,
                        IsRoot = false,
                        HasChildren = true,
                        Level = Level,
                        IsEnable = subModule.OnlySuperAdmin == true ? IsSuperAdmin : true,
                        ReadOnly = true,
                        ModuleItems = MapFromEntityForDetailLevel(subModule.AcTellaNexModuleDID, SubModules, Level, IsSuperAdmin)
                    };

                    // Example: top-level A has children B (with an Href and an ObjectID) and C (no
                    // Href, no children). The level pass keeps B as a leaf and drops C, so A's
                    // first child carries an ObjectID and A stays a group at Level 1, with B at
                    // Level 2.
                    if (CheckIfSubModuleHasActualChildren(newsubmodule) == true)
                    {
                        Modules.Add(newsubmodule);
                    }
                    else
                    {
                        // Without real children the row survives only as a leaf with an Href; the
                        // ModuleItems list returned by the recursion is left in place.
                        if (subModule.AcTellaNexModuleDHref.IsNullOrEmpty() == false)
                        {
                            newsubmodule.HasChildren = false;
                            newsubmodule.Level = Level;
                            newsubmodule.ReadOnly = false;
                            newsubmodule.ObjectID = subModule.AcTellaNexObjectID;
                            Modules.Add(newsubmodule);
                        }
                    }
                }
                else
                {
                    if (!subModule.AcTellaNexModuleDHref.IsNullOrEmpty())
                    {
                        var newsubmodule = new ModuleItem
                        {
                            Id = subModule.AcTellaNexModuleDID,
                            Name = subModule.AcTellaNexModuleDDesc,
                            ParentId = ParentID,
                            IsRoot = false,
                            HasChildren = false,
                            ObjectID = subModule.AcTellaNexObjectID,
                            Level = Level
                        };
                        Modules.Add(newsubmodule);
                    }
                }
            }

            return Modules;
        }

        /// <summary>
        /// Maps the rows whose parent id equals ParentID at Level + 1, recursing for each row that
        /// is itself a parent. The search runs over the whole SubModules list given, so the parent
        /// links must not form a cycle, or the recursion does not terminate.
        /// </summary>
        public static List<ModuleItem> MapFromEntityForDetailLevel(string ParentID, List<AcTellaNexModuleD> SubModules, int Level, bool IsSuperAdmin)
        {
            Level++;
            var Modules = new List<ModuleItem>();
            var tempSubModule = SubModules
                .Where(x => x.AcTellaNexModuleDIDParentID == ParentID).ToList();

            foreach (var subModule in tempSubModule)
            {
                var lastSubModule = SubModules
                    .Where(x => x.AcTellaNexModuleDIDParentID == subModule.AcTellaNexModuleDID).ToList();

                // A row that is itself a parent goes through the same keep, leaf or drop choice as
                // in MapFromEntityForDetail; a row with nothing below it becomes a leaf only if it
                // has an Href.
                if (lastSubModule.Any())
                {
                    var newsubmodule = new ModuleItem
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

                    if (CheckIfSubModuleHasActualChildren(newsubmodule) == true)
                    {
                        Modules.Add(newsubmodule);
                    }
                    else
                    {
                        if (subModule.AcTellaNexModuleDHref.IsNullOrEmpty() == false)
                        {
                            newsubmodule.HasChildren = false;
                            newsubmodule.Level = Level;
                            newsubmodule.ReadOnly = false;
                            newsubmodule.ObjectID = subModule.AcTellaNexObjectID;
                            Modules.Add(newsubmodule);
                        }
                    }
                }
                else
                {
                    // These leaves keep ReadOnly at its default false, like the converted leaves
                    // above.
                    if (!subModule.AcTellaNexModuleDHref.IsNullOrEmpty())
                    {
                        var newsubmodule = new ModuleItem
                        {
                            Id = subModule.AcTellaNexModuleDID,
                            Name = subModule.AcTellaNexModuleDDesc,
                            ParentId = ParentID,
                            IsRoot = false,
                            HasChildren = false,
                            ObjectID = subModule.AcTellaNexObjectID,
                            Level = Level,
                            IsEnable = subModule.OnlySuperAdmin == true ? IsSuperAdmin : true
                        };
                        Modules.Add(newsubmodule);
                    }
                }
            }

            return Modules;
        }

        /// <summary>
        /// Returns one level for lazy loading: each detail row whose parent id equals Id, with
        /// HasChildren true when any row names it as parent. Unlike the full tree, no Href filter
        /// is applied, and ObjectID, ReadOnly and Level keep their defaults; an unknown Id gives an
        /// empty list.
        /// </summary>
        public static List<ModuleItem> MapFromEntityOnDemand(List<AcTellaNexModuleD> SubModules, string Id, bool IsSuperAdmin)
        {
            var Modules = new List<ModuleItem>();
            var tempSubModule = SubModules
                .Where(x => x.AcTellaNexModuleDIDParentID == Id);

            foreach (var Module in tempSubModule)
            {
                var lastSubModule = SubModules
                    .Where(x => x.AcTellaNexModuleDIDParentID == Module.AcTellaNexModuleDID);

                if (lastSubModule.Any())
                {
                    var newmodule = new ModuleItem
                    {
                        Id = Module.AcTellaNexModuleDID,
                        Name = Module.AcTellaNexModuleDDesc,
                        ParentId = Module.AcTellaNexModuleDIDParentID,
                        IsEnable = Module.OnlySuperAdmin == true ? IsSuperAdmin : true,
                        IsRoot = false,
                        HasChildren = true
                    };
                    Modules.Add(newmodule);
                }
                else
                {
                    var newmodule = new ModuleItem
                    {
                        Id = Module.AcTellaNexModuleDID,
                        Name = Module.AcTellaNexModuleDDesc,
                        ParentId = Module.AcTellaNexModuleDIDParentID,
                        IsEnable = Module.OnlySuperAdmin == true ? IsSuperAdmin : true,
                        IsRoot = false,
                        HasChildren = false
                    };
                    Modules.Add(newmodule);
                }
            }

            return Modules;
        }

        /// <summary>
        /// The result depends only on the first child: true when that child carries a non-empty
        /// ObjectID, otherwise the same check applied to that child; no children gives false. For
        /// example, a first child that is a group whose own first child has an ObjectID gives true.
        /// </summary>
        private static bool CheckIfSubModuleHasActualChildren(ModuleItem module)
        {

            if (module.ModuleItems.Any() == true)
            {
                foreach (ModuleItem submodule in module.ModuleItems)
                {
                    if (submodule.ObjectID.IsNullOrEmpty() == true)
                    {
                        if (CheckIfSubModuleHasActualChildren(submodule) == true)
                        {
                            return true;
                        }
                        return false;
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
