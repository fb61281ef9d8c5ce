/*
 * Result of creating a credit note that pairs an ApiResult with the credit note itself, and both
 * properties start as new instances.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.CreditNote.Commands.CreateCreditNote
{
    public class CreateCreditNoteResponse
    {
        public ApiResult ApiResult { get; set; } = new ApiResult();
        public CreateCreditNote customerCreditNote { get; set; } = new CreateCreditNote ();
    }
}
