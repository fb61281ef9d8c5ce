/*
 * Pairs UpdateCreditNote with an ApiResult that is created empty, so it starts non-null.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.CreditNote.Commands.UpdateCreditNote;

public class UpdateCreditNoteResponse
{
    public UpdateCreditNote CreditNote { get; set; }
    public ApiResult ApiResult { get; set; } = new ApiResult();
}
