/*
 * Exposes customer operations as HTTP POST endpoints. Each action takes a query or command object,
 * passes it to Sender.Send, awaits the reply and hands it to TryGetResult, whose result is
 * returned to the client. The actions keep no shared state, and none does anything else itself, so
 * each endpoint's behaviour comes from whatever handles its request type. The attributes only set
 * the URL, the authorization filter and the documented response shapes.
 */
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Commands.CreateCustomer;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Commands.UpdateCustomer;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerDetail;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerForEdit;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerGroups;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerMatchingDocumentItems;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomers;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerStatements;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerUDGroups;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCreditTermCount;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetEmailGroups;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetLocalBalance;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetShippingAddresses;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetWhatsappGroups;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web.Customer
{
    /// <summary>
    /// The [controller] token is replaced by the class name without its Controller suffix, so every
    /// action here is reached at api/v1.0/web/Customer/ followed by the name in its HttpPost
    /// attribute, for example api/v1.0/web/Customer/GetCustomers. BpAPIAuthorize sits on the class,
    /// so it is in force for every action below rather than being set per method.
    /// </summary>
    [Route("api/v1.0/web/[controller]")]
    [BpAPIAuthorize]
    public class CustomerController : ApiController
    {
        
        // This section handles all customer-related operations,
        // including retrieval, creation, update and group lookups.
        // customer detail also included here.
        
        #region Customer_Details

        [ProducesResponseType(typeof(ApiSuccessResponse<GetCustomersResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetCustomers")]
        public async Task<IActionResult> GetCustomers(GetCustomersQuery request)
        {
            // Send is awaited before TryGetResult so the full reply is available. This method adds
            // no checking or mapping of its own, so any validation of the request happens beyond
            // it. Every action in both controllers ends with this same pair of calls.
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The URL is GetCustomer but the request type is GetCustomerForEditQuery, distinct from
        /// GetCustomerDetail further down. The URL comes from the HttpPost template, not the method
        /// name, so renaming the method leaves the URL unchanged.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetCustomerForEditResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetCustomer")]
        public async Task<IActionResult> GetCustomer(GetCustomerForEditQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The 200 and 500 attributes only describe responses for API documentation; they do not
        /// limit what TryGetResult may return.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetShippingAddressesResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetShippingAddresses")]
        public async Task<IActionResult> GetShippingAddresses(GetShippingAddressesQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// This uses its own query and response types, so it returns a different shape
        /// (GetCustomerDetailResponse) from GetCustomer's GetCustomerForEditResponse.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetCustomerDetailResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetCustomerDetail")]
        public async Task<IActionResult> GetCustomerDetail(GetCustomerDetailQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// Creation and the update below are commands rather than queries, but they go through the
        /// same Send and TryGetResult path as the reads. POST is used for reads and writes alike.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<CreateCustomerResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("CreateCustomer")]
        public async Task<IActionResult> CreateCustomer(CreateCustomerCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// No route parameter is declared, so anything that picks out the customer to change has to
        /// come from the command object itself.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<UpdateCustomerResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("UpdateCustomer")]
        public async Task<IActionResult> UpdateCustomer(UpdateCustomerCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The URL segment is the short GetCusUDGroups while the request type is
        /// GetCustomerUDGroupsQuery, so clients must call the short form.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetCustomerUDGroupsResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetCusUDGroups")]
        public async Task<IActionResult> GetCusUDGroups(GetCustomerUDGroupsQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        #endregion Customer_Details

        #region Group_Details

        /// <summary>
        /// As with GetCusUDGroups, the route uses the short GetCusGroups name while the query is
        /// GetCustomerGroupsQuery.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetCustomerGroupsResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetCusGroups")]
        public async Task<IActionResult> GetCusGroups(GetCustomerGroupsQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        #endregion Group_Details

        #region Contact_Details

        /// <summary>
        /// WhatsApp groups and the email groups below are separate endpoints, each with its own
        /// query and response type, so either can change without touching the other.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetWhatsappGroupsResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetWhatsappGroups")]
        public async Task<IActionResult> GetWhatsappGroups(GetWhatsappGroupsQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetEmailGroupsResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetEmailGroups")]
        public async Task<IActionResult> GetEmailGroups(GetEmailGroupsQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        #endregion Contact_Details

        #region Credit_Details

        /// <summary>
        /// Any balance figure in GetLocalBalanceResponse comes from the query's handler; this
        /// action only forwards the request and the reply.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetLocalBalanceResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetLocalBalance")]
        public async Task<IActionResult> GetLocalBalance(GetLocalBalanceQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// Returns a GetCreditTermCountResponse on success, through the same forwarding path.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetCreditTermCountResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetCreditTermCount")]
        public async Task<IActionResult> GetCreditTermCount(GetCreditTermCountQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        #endregion Credit_Details

        #region Matching_Details

        /// <summary>
        /// Here the route name matches the method and query names in full, with no shortening.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetCustomerMatchingDocumentItemsResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetCustomerMatchingDocumentItems")]
        public async Task<IActionResult> GetCustomerMatchingDocumentItems(GetCustomerMatchingDocumentItemsQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        #endregion Matching_Details

        /// <summary>
        /// This action sits after the last region, outside any of them. Regions only group code in
        /// the editor and have no effect on routing.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetCustomerStatementsResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetCustomerStatements")]
        public async Task<IActionResult> GetCustomerStatements(GetCustomerStatementsQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

    }
}
