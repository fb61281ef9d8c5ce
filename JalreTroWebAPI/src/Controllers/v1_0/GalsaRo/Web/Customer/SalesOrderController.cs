/*
 * Exposes four HTTP POST endpoints that each hand a query or command object to the inherited
 * Sender and convert the handler's response with TryGetResult. No request is inspected or altered
 * on the way, and no state is shared between calls.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Commands.CreateSalesOrder;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Commands.UpdateSalesOrder;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Queries.GetSalesOrderForEdit;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Queries.GetSalesOrders;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web.Customer
{
    /// <summary>
    /// The route shares the web/customer prefix with the quotation endpoints, so this class
    /// resolves to paths such as api/v1.0/web/customer/SalesOrder/CreateSalesOrder. Every action
    /// passes through BpAPIAuthorize.
    /// </summary>
    [Route("api/v1.0/web/customer/[controller]")]
    [BpAPIAuthorize]
    public class SalesOrderController : ApiController
    {
        /// <summary>
        /// The empty constructor injects nothing; the actions depend only on Sender and
        /// TryGetResult, which are not declared in this class.
        /// </summary>
        public SalesOrderController()
        {
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetSalesOrdersResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetSalesOrders")]
        public async Task<IActionResult> GetSalesOrders(GetSalesOrdersQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<CreateSalesOrderResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("CreateSalesOrder")]
        public async Task<IActionResult> CreateSalesOrder(CreateSalesOrderCommand request)
        {
            // The request's type alone selects the handler. Validation of a new sales order, and
            // the choice between a success and an error result, happen downstream of this line.
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<UpdateSalesOrderResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("UpdateSalesOrder")]
        public async Task<IActionResult> UpdateSalesOrder(UpdateSalesOrderCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetSalesOrderForEditResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetSalesOrderForEdit")]
        public async Task<IActionResult> GetSalesOrderForEdit(GetSalesOrderForEditQuery request)
        {
            var response = await Sender.Send(request);
            // As with the other actions, the status code and body come from TryGetResult; the
            // ProducesResponseType attributes above only document the expected shapes.
            return TryGetResult(response);
        }
    }
}
