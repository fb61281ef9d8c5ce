/*
 * Raw validation outcome: the HTTP status code, the response body and the request body that was
 * sent.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.ValidateTaxpayerTin;
public class ValidateTaxpayerTinResponse {
   public int statusCode { get; set; }
   public string? body { get; set; }
   public string? requestBody { get; set; }
}
