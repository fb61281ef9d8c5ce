/*
 * Pairs an UpdateInvoice value with an ApiResult that starts non-null, ready for messages.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Invoice.Commands.UpdateInvoice
{
    public class UpdateInvoiceResponse
    {
        public UpdateInvoice invoice { get; set; }
        public ApiResult ApiResult { get; set; } = new ApiResult();
    }
}
