using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Quotation.Commands.UpdateQuotation
{
    public class UpdateQuotationResponse
    {
        public UpdateQuotation? Quotation { get; set; }
        /// <summary>
        /// Starts as an empty ApiResult, so it is not null after construction, unlike Quotation.
        /// </summary>
        public ApiResult ApiResult { get; set; } = new ApiResult();
    }
}
