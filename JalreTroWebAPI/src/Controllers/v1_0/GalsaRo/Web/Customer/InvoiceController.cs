/*
 * Exposes invoice operations as HTTP POST endpoints. Each action hands its query or command to
 * Sender.Send, awaits the reply and returns it through TryGetResult. No state is kept between
 * calls, so each endpoint's behaviour lies in whatever handles its request type.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Invoice.Commands.CreateInvoice;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Invoice.Commands.UpdateInvoice;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Invoice.Queries.GetInvoiceForEdit;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Invoice.Queries.GetInvoices;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;
using System;
using System.Threading.Tasks;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web.Customer
{
    /// <summary>
    /// Unlike CustomerController, the template has a literal customer segment before [controller],
    /// so these URLs look like api/v1.0/web/customer/Invoice/GetInvoices. BpAPIAuthorize is again
    /// on the class, covering every action.
    /// </summary>
    [Route("api/v1.0/web/customer/[controller]")]
    [BpAPIAuthorize]
    public class InvoiceController : ApiController
    {
        #region Invoices

        [ProducesResponseType(typeof(ApiSuccessResponse<GetInvoicesResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetInvoices")]
        public async Task<IActionResult> GetInvoices(GetInvoicesQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// Create and update are commands sent through the same path as the queries. No route
        /// parameter exists, so the invoice to update can be picked out only through the command
        /// object.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<CreateInvoiceResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("CreateInvoice")]
        public async Task<IActionResult> CreateInvoice(CreateInvoiceCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<UpdateInvoiceResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("UpdateInvoice")]
        public async Task<IActionResult> UpdateInvoice(UpdateInvoiceCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// GetInvoiceForEdit keeps its full name in the route, unlike the customer GetCustomer
        /// action, which serves a for-edit query under a shorter URL.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetInvoiceForEditResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetInvoiceForEdit")]
        public async Task<IActionResult> GetInvoiceForEdit(GetInvoiceForEditQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        #endregion Invoices
    }
}
