/*
 * Result shape for the salesman query: ItemInfo entries filled from the salesman view.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetSalesmans
{
    public class GetSalesmansResponse
    {
        public List<ItemInfo> salesmanList { get; set; }
    }
}
