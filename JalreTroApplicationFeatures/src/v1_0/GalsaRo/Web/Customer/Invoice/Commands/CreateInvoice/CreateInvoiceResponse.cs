/*
 * Pairs an ApiResult with the invoice payload; both start as new instances, so a fresh response
 * has neither null.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Invoice.Commands.CreateInvoice;

public class CreateInvoiceResponse
{
    public ApiResult ApiResult { get; set; } = new ApiResult();
    public CreateInvoice customerInvoice { get; set; } = new CreateInvoice();
}
