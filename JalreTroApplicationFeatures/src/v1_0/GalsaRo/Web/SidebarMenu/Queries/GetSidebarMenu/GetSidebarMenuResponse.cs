/*
 * Sidebar menu reply: a flat list of module rows, in the order the handler's query sorted them.
 */
using JalreTro.Application.Common.Helpers.GalsaRo.Web.AcModuleObjects;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.SidebarMenu.Queries.GetSidebarMenu;

public class GetSidebarMenuResponse
{
    public List<AcModule> moduleList { get; set; }
}
