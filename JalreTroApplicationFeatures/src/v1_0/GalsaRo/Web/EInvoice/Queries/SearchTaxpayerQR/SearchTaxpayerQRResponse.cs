/*
 * Shapes the QR taxpayer search result: the API status code plus an optional TaxPayerInfo that
 * mirrors the taxpayer fields returned by the API.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.SearchTaxpayerQR;
public class SearchTaxpayerQRResponse {
   public int statusCode { get; set; }
   /// <summary>
   /// Null unless the API answered 200 with data.
   /// </summary>
   public TaxPayerInfo? info { get; set; }
}

/// <summary>
/// Every field is a nullable string, so values the API leaves out pass through as null.
/// </summary>
public class TaxPayerInfo {
      public string? tin { get; set; }
      public string? name { get; set; } 
      public string? idType { get; set; } 
      public string? idNumber { get; set; }
      public string? sst { get; set; }
      public string? email { get; set; }
      public string? contactNumber { get; set; }
      public string? ttx  { get; set; }
      public string? businessActivityDescriptionBM  { get; set; }
      public string? businessActivityDescriptionEN { get; set; }
      public string? msic { get; set; }
      public string? addressLine0  { get; set; }
      public string? addressLine1 { get; set; }
      public string? addressLine2  { get; set; }
      public string? postalZone  { get; set; }
      public string? city  { get; set; }
      public string? state  { get; set; }
      public string? country  { get; set; }
      public string? generatedTimestamp  { get; set; }
}
