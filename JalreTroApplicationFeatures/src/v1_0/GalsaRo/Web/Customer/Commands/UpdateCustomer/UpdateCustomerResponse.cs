/*
 * Update-customer result that reuses the ApiResult type from the sales-order update feature
 * through an alias.
 */
using JalreTro.Application.Common.Helpers;
using SuccessApi = JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Commands.UpdateSalesOrder.ApiResult;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Commands.UpdateCustomer;
public class UpdateCustomerResponse
{
    /// <summary>
    /// Starts as a new instance, so it is not null.
    /// </summary>
    public SuccessApi apiResult { get; set; } = new SuccessApi();
}
