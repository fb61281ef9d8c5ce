/*
 * Result object for quotation creation, pairing an ApiResult with the CreateQuotation data. Both
 * start as new instances, so neither is null unless it is assigned null.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Quotation.Commands.CreateQuotation
{
    public class CreateQuotationResponse
    {
        public ApiResult ApiResult { get; set; } = new ApiResult();

        public CreateQuotation CustomerQuotation { get; set; } = new CreateQuotation();
    }
}
