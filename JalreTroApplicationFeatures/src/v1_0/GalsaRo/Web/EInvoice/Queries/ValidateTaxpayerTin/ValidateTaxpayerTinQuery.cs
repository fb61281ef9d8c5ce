/*
 * MediatR request to validate a TIN against a registration type and number through the e-invoice
 * REST client; the JSON key tin binds to the EIvoiceTIN property.
 */
using MediatR;
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.ValidateTaxpayerTin;
public class ValidateTaxpayerTinQuery: IRequest<Envelope<ValidateTaxpayerTinResponse>>  {
    [JsonPropertyName("client")]
    public EInvoiceRestApiClientManager Client { get; set; }
    [JsonPropertyName("tin")]
    public string? EIvoiceTIN { get; set; }
    [JsonPropertyName("regType")]
    public string? RegistrationType { get; set; }
    [JsonPropertyName("regNo")]
    public string? RegistrationNumber { get; set; }
}
