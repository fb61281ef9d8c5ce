/*
 * Result of the state lookup; stateDesc stays null when no state matched.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.GetStateDescription;

public class GetStateDescriptionResponse {
   public string? stateDesc { get; set; }
}
