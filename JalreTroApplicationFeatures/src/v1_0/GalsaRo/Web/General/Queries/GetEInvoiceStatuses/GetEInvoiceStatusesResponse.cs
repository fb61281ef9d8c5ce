/*
 * Result shape for the e-invoice status query: a list of ItemInfo entries.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetEInvoiceStatuses
{
    public class GetEInvoiceStatusesResponse
    {
        public List<ItemInfo> eInvoiceStatusList { get; set; }
    }
}
