/*
 * Result shape for the grid-column query. Its list property is named eInvoiceStatusList and holds
 * ItemInfo entries.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetGridColumns
{
    public class GetGridColumnsResponse
    {
        public List<ItemInfo> eInvoiceStatusList { get; set; }
    }
}
