using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Invoice.Commands.CreateInvoice;

public class CreateInvoiceResponse
{
    public SuccessApi ApiResult { get; set; } = new SuccessApi();
    public CreateInvoice customerInvoice { get; set; } = new CreateInvoice();
}
