/*
 * Result of GetSalesOrderForEditQuery: the order header as SalesOrderMaster plus its detail lines.
 * The handler fills both with empty defaults, so neither is null.
 */
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.SalesOrder;
using System.Text.Json.Serialization;
using CustomerSalesOrder = JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.SalesOrder;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Queries.GetSalesOrderForEdit
{
    public class GetSalesOrderForEditResponse
    {
        public CustomerSalesOrder.SalesOrderHeader SalesOrderMaster { get; set; }
        public List<CustomerSalesOrder.SalesOrderDetail> SalesOrderDetails { get; set; }
    }
}
