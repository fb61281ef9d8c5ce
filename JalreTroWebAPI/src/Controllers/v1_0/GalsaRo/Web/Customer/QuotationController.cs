/*
 * Exposes four HTTP POST endpoints that forward a query or command object to the inherited Sender
 * and return the outcome through TryGetResult. They have no logic of their own and keep no state
 * between calls.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Quotation.Commands.CreateQuotation;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Quotation.Commands.UpdateQuotation;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Quotation.Queries.GetQuotationForEdit;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Quotation.Queries.GetQuotations;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web.Customer
{
    /// <summary>
    /// With the [controller] token this resolves to api/v1.0/web/customer/Quotation/GetQuotations
    /// and similar paths. The class-level BpAPIAuthorize filter runs for every action in the class.
    /// </summary>
    [Route("api/v1.0/web/customer/[controller]")]
    [BpAPIAuthorize]
    public class QuotationController : ApiController
    {
        /// <summary>
        /// No dependencies are injected; Sender and TryGetResult are not declared in this class.
        /// </summary>
        public QuotationController()
        {
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetQuotationsResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetQuotations")]
        public async Task<IActionResult> GetQuotations(GetQuotationsQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<CreateQuotationResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("CreateQuotation")]
        public async Task<IActionResult> CreateQuotation(CreateQuotationCommand request)
        {
            // Create and update follow the same send-and-wrap path, so any rules about a
            // quotation's contents are enforced by their handlers, not here.
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<UpdateQuotationResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("UpdateQuotation")]
        public async Task<IActionResult> UpdateQuotation(UpdateQuotationCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetQuotationForEditResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetQuotationForEdit")]
        public async Task<IActionResult> GetQuotationForEdit(GetQuotationForEditQuery request)
        {
            // Fetching one quotation for editing is a POST like the rest, so clients send a
            // request object rather than building a GET URL.
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }
    }
}
