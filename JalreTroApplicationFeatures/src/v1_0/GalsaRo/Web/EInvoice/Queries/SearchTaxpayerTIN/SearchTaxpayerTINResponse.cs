/*
 * Carries the API status code and the found TIN, which is null if none came back.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.SearchTaxpayerTIN;
public class SearchTaxpayerTINResponse {
   public string? tin { get; set; }
    public int statusCode { get; set; }
}
