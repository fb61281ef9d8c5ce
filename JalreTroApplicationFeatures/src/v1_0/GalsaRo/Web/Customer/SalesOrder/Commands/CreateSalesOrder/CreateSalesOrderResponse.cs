/*
 * Response for creating a sales order. It pairs an ApiResult from the UpdateSalesOrder namespace,
 * aliased as SuccessApi, with the sales order, and both are initialised so neither starts out
 * null.
 */
using JalreTro.Application.Common.Helpers;
using SuccessApi = JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Commands.UpdateSalesOrder.ApiResult;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Commands.CreateSalesOrder
{
    public class CreateSalesOrderResponse
    {
        public SuccessApi ApiResult { get; set; } = new SuccessApi();

        public CreateSalesOrder CustomerSalesOrder { get; set; } = new CreateSalesOrder();
    }
}
