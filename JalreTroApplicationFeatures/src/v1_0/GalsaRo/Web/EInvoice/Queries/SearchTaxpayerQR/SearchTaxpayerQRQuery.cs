/*
 * MediatR request for a taxpayer lookup by QR code, carrying the REST client settings and the QR
 * result, which the handler Base64-decodes before calling the API.
 */
using MediatR;
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.SearchTaxpayerQR;

public class SearchTaxpayerQRQuery: IRequest<Envelope<SearchTaxpayerQRResponse>> {
    [JsonPropertyName("client")]
    public EInvoiceRestApiClientManager Client { get; set; }
    [JsonPropertyName("qrResult")]
    public string? QRResult { get; set; }
}
