/*
 * MediatR request that carries a sales order header, its detail lines and several identifiers, and
 * is answered with an Envelope wrapping CreateSalesOrderResponse. Each JsonPropertyName attribute
 * fixes the camel-case JSON key, so renaming a C# property leaves the wire format unchanged.
 */
using System.Text.Json.Serialization;
using MediatR;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.SalesOrder;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Commands.CreateSalesOrder;

public class CreateSalesOrderCommand : IRequest<Envelope<CreateSalesOrderResponse>>
{
    [JsonPropertyName("erpTenantID")]
    public string ERPTenantID { get; set; }

    [JsonPropertyName("galsaroConfigurationsID")]
    public string GalsaroConfigurationsID { get; set; }

    [JsonPropertyName("salesOrderHeader")]
    public SalesOrderHeader SalesOrderHeader { get; set; }

    /// <summary>
    /// Stays null when the JSON omits this key, because no empty list is created.
    /// </summary>
    [JsonPropertyName("salesOrderDetails")]
    public List<SalesOrderDetail> SalesOrderDetails { get; set; }

    [JsonPropertyName("documentAsID")]
    public string DocumentAsID { get; set; }

    [JsonPropertyName("objectTarget")]
    public string ObjectTarget { get; set; }

    [JsonPropertyName("documentDID")]
    public string DocumentDID { get; set; }

    /// <summary>
    /// Deserializes to false when absent, since bool is a value type.
    /// </summary>
    [JsonPropertyName("isDefault")]
    public bool IsDefault { get; set; }
}
