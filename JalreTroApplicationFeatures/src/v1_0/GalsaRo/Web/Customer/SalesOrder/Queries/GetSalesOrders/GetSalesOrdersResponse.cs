/*
 * A page of sales order headers plus totals over every matching order, not only the returned page.
 */
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Queries.GetSalesOrders;

public class GetSalesOrdersResponse
{
    public List<CustomerSalesOrderHeader> salesOrdersInfo { get; set; }
    public TotalCounts totalCounts { get; set; }

}
