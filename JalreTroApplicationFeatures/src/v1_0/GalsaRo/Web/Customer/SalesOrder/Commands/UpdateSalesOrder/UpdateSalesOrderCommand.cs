/*
 * MediatR request to update a sales order, answered with an Envelope of UpdateSalesOrderResponse.
 * ERPTenantID and GalsaroConfigurationsID are the same pair the query handlers here use to find a
 * tenant's configuration, while the header and detail list carry the order data. JsonPropertyName
 * fixes the camel-case JSON names.
 */
using System.Text.Json.Serialization;
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.SalesOrder;
using CustomerSalesOrder = JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.SalesOrder;


namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Commands.UpdateSalesOrder;

public class UpdateSalesOrderCommand : IRequest<Envelope<UpdateSalesOrderResponse>> 
{
    [JsonPropertyName("erpTenantID")]
    public string ERPTenantID { get; set; }

    [JsonPropertyName("galsaroConfigurationsID")]
    public string GalsaroConfigurationsID { get; set; }
    
    [JsonPropertyName("salesOrderHeader")]
    public CustomerSalesOrder.SalesOrderHeader SalesOrderHeader { get; set; }

    [JsonPropertyName("salesOrderDetails")]
    public List<CustomerSalesOrder.SalesOrderDetail> SalesOrderDetails { get; set; }

}
