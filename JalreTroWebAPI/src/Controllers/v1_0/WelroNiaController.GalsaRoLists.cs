/*
 * Exposes GalsaRo list queries as HTTP POST endpoints on the WelroNiaController partial class.
 * Every action follows the same path: the bound query object is awaited through Sender.Send, and
 * the response is handed unchanged to TryGetResult, which builds the IActionResult. These actions
 * keep no state of their own and rely only on the inherited Sender and TryGetResult members, so
 * they can be called independently and in any order. Every action carries BpAuthorize and declares
 * a 200 success body and a 500 error body.
 */
using MediatR.Wrappers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0
{
    public partial class WelroNiaController : ApiController
    {
        /// <summary>
        /// The URL segment comes only from the HttpPost template, combined with any route the
        /// controller declares, so editing the string breaks existing callers.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoSalesmanListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoSalesmanList")]
        public async Task<IActionResult> GetGalsaRoSalesmanList(GetGalsaRoSalesmanListQuery request)
        {
            // The action does no validation or mapping of its own, so the query's handler alone
            // decides what comes back.
            var response = await Sender.Send(request);
            // TryGetResult receives the raw response, so the HTTP status and body shape are chosen
            // there, not in this action.
            return TryGetResult(response);
        }

        /// <summary>
        /// The ProducesResponseType entries only describe the 200 and 500 bodies for API
        /// description tools and do not limit what TryGetResult actually returns.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoStockAdjustmentTypeListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoStockAdjustmentTypeList")]
        public async Task<IActionResult> GetGalsaRoStockAdjustmentTypeList(GetGalsaRoStockAdjustmentTypeListQuery request)
        {
            // An exception thrown while handling the query is not caught here and leaves this
            // action unhandled.
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The D and M stock transit lists are separate routes with separate query and response
        /// types, so changing one leaves the other untouched.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoStockTransitDListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoStockTransitDList")]
        public async Task<IActionResult> GetGalsaRoStockTransitDList(GetGalsaRoStockTransitDListQuery request)
        {
            var response = await Sender.Send(request);
            // The same TryGetResult pattern keeps every list endpoint's error handling in one
            // inherited place.
            return TryGetResult(response);
        }

        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoStockTransitMListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoStockTransitMList")]
        public async Task<IActionResult> GetGalsaRoStockTransitMList(GetGalsaRoStockTransitMListQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }


        /// <summary>
        /// Because the attribute is HttpPost, a GET to this path does not match the action.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoStockUOMListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoStockUOMList")]
        public async Task<IActionResult> GetGalsaRoStockUOMList(GetGalsaRoStockUOMListQuery request)
        {
            // The query type fixes which handler runs, so swapping the parameter type redirects
            // the request to a different handler.
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// Adding a new list endpoint means repeating this block with a new template and matching
        /// query and response types.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoSupplierListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoSupplierList")]
        public async Task<IActionResult> GetGalsaRoSupplierList(GetGalsaRoSupplierListQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The response type named in the 200 entry should match what the query's handler yields,
        /// or the documented body will differ from the real one.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoSupPORequestorListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoSupPORequestorList")]
        public async Task<IActionResult> GetGalsaRoSupPORequestorList(GetGalsaRoSupPORequestorListQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The UDGroup D and M lists, like the other D and M pairs here, are independent actions
        /// that share no code beyond the base members.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoUDGroupDListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoUDGroupDList")]
        public async Task<IActionResult> GetGalsaRoUDGroupDList(GetGalsaRoUDGroupDListQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoUDGroupMListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoUDGroupMList")]
        public async Task<IActionResult> GetGalsaRoUDGroupMList(GetGalsaRoUDGroupMListQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The good receive note D list keeps its method name aligned with its template, unlike its
        /// M counterpart below.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoSupGoodReceiveNoteDListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoSupGoodReceiveNoteDList")]
        public async Task<IActionResult> GetGalsaRoSupGoodReceiveNoteDList(GetGalsaRoSupGoodReceiveNoteDListQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// This is routed as GetGalsaRoSupGoodReceiveNoteMList even though the method name drops
        /// the GalsaRo prefix. Only the HttpPost template forms the URL, so renaming the method
        /// does not affect clients but changing the template does.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoSupGoodReceiveNoteMListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoSupGoodReceiveNoteMList")]
        public async Task<IActionResult> GetSupGoodReceiveNoteMList(GetGalsaRoSupGoodReceiveNoteMListQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The record D list likewise uses matching method and route names.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoSupGoodReceiveRecordDListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoSupGoodReceiveRecordDList")]
        public async Task<IActionResult> GetGalsaRoSupGoodReceiveRecordDList(GetGalsaRoSupGoodReceiveRecordDListQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The same applies here: clients call GetGalsaRoSupGoodReceiveRecordMList, and the shorter
        /// method name is not part of the route.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoSupGoodReceiveRecordMListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoSupGoodReceiveRecordMList")]
        public async Task<IActionResult> GetSupGoodReceiveRecordMList(GetGalsaRoSupGoodReceiveRecordMListQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The purchase order D and M lists are plain lookups; the two ForGRR actions that follow
        /// use their own query types.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoSupPurchaseOrderDListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoSupPurchaseOrderDList")]
        public async Task<IActionResult> GetGalsaRoSupPurchaseOrderDList(GetGalsaRoSupPurchaseOrderDListQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoSupPurchaseOrderMListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoSupPurchaseOrderMList")]
        public async Task<IActionResult> GetGalsaRoSupPurchaseOrderMList(GetGalsaRoSupPurchaseOrderMListQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The list form and the single M form for GRR sit on different templates, so clients pick
        /// the shape by URL.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoSupPurchaseOrderMListForGRRResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoSupPurchaseOrderMListForGRR")]
        public async Task<IActionResult> GetGalsaRoSupPurchaseOrderMListForGRR(GetGalsaRoSupPurchaseOrderMListForGRRQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// Clients reach this action at GetGalsaRoSupPurchaseOrderMForGRR, not at the method name.
        /// Keep the template unchanged when renaming the method, since callers depend only on the
        /// template.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoSupPurchaseOrderMForGRRResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoSupPurchaseOrderMForGRR")]
        public async Task<IActionResult> GetGalsaRoSupPurchaseOrderM(GetGalsaRoSupPurchaseOrderMForGRRQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The purchase request D list ends the set and follows the same send-then-TryGetResult
        /// flow as the rest.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoSupPurchaseReqDListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetGalsaRoSupPurchaseReqDList")]
        public async Task<IActionResult> GetGalsaRoSupPurchaseReqDList(GetGalsaRoSupPurchaseReqDListQuery request)
        {
            // Awaiting before TryGetResult ensures the response is complete before it is turned
            // into an HTTP result.
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }
    }
}
