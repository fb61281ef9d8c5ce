/*
 * Holds a sales order as one header plus its detail lines, built from the shared customer sales
 * order types. ApiResult carries an identifier with either a success message or an error message.
 */
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.SalesOrder;
using System.Text.Json.Serialization;
using CustomerSalesOrder = JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.SalesOrder;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Commands.UpdateSalesOrder;

public class UpdateSalesOrder
{
    public CustomerSalesOrder.SalesOrderHeader DocumentHeader { get; set; }

    public List <CustomerSalesOrder.SalesOrderDetail> DocumentDetails { get; set; }
}

public class ApiResult
{
    public string Id { get; set; }
    public string SuccessMessage { get; set; }
    public string ErrorMessage { get; set; }
}
