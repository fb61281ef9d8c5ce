/*
 * Result of an update: ApiResult is created up front, while SalesOrder stays null until assigned.
 */
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Commands.UpdateSalesOrder
{
    public class UpdateSalesOrderResponse
    {
        public ApiResult ApiResult { get; set; } = new ApiResult();
        public UpdateSalesOrder? SalesOrder { get; set; }
    }
}
