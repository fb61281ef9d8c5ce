/*
 * Exposes the supplier purchase order and goods receive record, customer delivery order, stock,
 * shared and stock take operations of WelroNiaController as HTTP POST endpoints. Every action
 * follows one path: the request object is handed to Sender.Send, the MediatR handler registered
 * for that request type does the work, and the handler's response goes through TryGetResult to
 * become the action result. The actions keep no state of their own, and nothing in them enforces
 * an order between calls, so each request stands alone. Access is set per action by BpAuthorize.
 * The supplier, customer and stock take actions name a policy, while the inventory and shared
 * actions name none.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1._0.WelroNia.Customer;
using JalreTro.Application.Features.v1._0.WelroNia.Inventory;
using JalreTro.Application.Features.v1._0.WelroNia.Inventory.Commands;
using JalreTro.Application.Features.v1._0.WelroNia.Shared;
using JalreTro.Application.Features.v1._0.WelroNia.Supplier;
using JalreTro.Application.Features.v1_0.WelroNia.Supplier;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0
{
    public partial class WelroNiaController : ApiController
    {
        #region Supplier

        #region Supplier PO

        /// <summary>
        /// The URL comes from the HttpPost template, not the method name. Renaming the method or
        /// the ReSync command type leaves the route clients call unchanged. The
        /// ProducesResponseType types only describe the API. Keep them in step with what each
        /// handler returns: resync reports CommonResponseWelroNia, while list sync reports
        /// SyncResponseWelroNia.
        /// </summary>
        [BpAuthorize(Policy = "CanProcessPurchaseOrder")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("ResyncSupPurchaseOrder")]
        public async Task<IActionResult> ResyncSupPurchaseOrder(ReSyncSupPurchaseOrderCommand request)
        {
            // Send picks the handler by the request's type, so a command with no registered
            // handler makes MediatR throw here. Nothing in this action catches that or any handler
            // exception, so it propagates out of the action.
            var response = await Sender.Send(request);

            // The awaited response, not the request, is what TryGetResult turns into the
            // IActionResult. A change to the handler's response type changes what clients receive
            // without any edit here.
            return TryGetResult(response);
        }

        /// <summary>
        /// Shares the CanProcessPurchaseOrder policy name with the resync and compare actions.
        /// Giving this action different access rights from those two means giving this attribute
        /// its own policy name.
        /// </summary>
        [BpAuthorize(Policy = "CanProcessPurchaseOrder")]
        [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("SyncSupPurchaseOrderList")]
        public async Task<IActionResult> SyncSupPurchaseOrderList(SyncSupPurchaseOrderListCommand request)
        {
            // The whole list travels in one command object, so the handler gets every item from
            // this single Send call rather than one call per item.
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        /// <summary>
        /// Compare is gated by the same process policy as sync and resync, although its declared
        /// success payload is a comparison response rather than a sync response.
        /// </summary>
        [BpAuthorize(Policy = "CanProcessPurchaseOrder")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CompareSupPurchaseOrderListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("CompareSupPurchaseOrderList")]
        public async Task<IActionResult> CompareSupPurchaseOrderList(CompareSupPurchaseOrderListCommand request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        #endregion

        #region Supplier GRR

        /// <summary>
        /// Reads of goods receive records are POST endpoints that take a query object, so their
        /// inputs arrive in the request object rather than as route values. They use the view
        /// policy, while create, delete and the two process actions each name a different policy.
        /// </summary>
        [BpAuthorize(Policy = "CanViewGoodReceiveRecord")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetSupGoodsReceiveRecordListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetSupGoodsReceiveRecordList")]
        public async Task<IActionResult> GetSupGoodsReceiveRecordList(GetSupGoodsReceiveRecordListQuery request)
        {
            // Queries and commands go through the same Sender.Send call. MediatR does not tell
            // them apart, and only the handler decides whether anything is written.
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        [BpAuthorize(Policy = "CanViewGoodReceiveRecord")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetSupGoodsReceiveRecordResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetSupGoodsReceiveRecord")]
        public async Task<IActionResult> GetSupGoodsReceiveRecord(GetSupGoodsReceiveRecordQuery request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        /// <summary>
        /// Create declares SyncResponseWelroNia, the same success payload as the list sync actions,
        /// while delete and resync declare CommonResponseWelroNia. Keep these in step with what the
        /// handlers return.
        /// </summary>
        [BpAuthorize(Policy = "CanAddGoodReceiveRecord")]
        [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("CreateSupGoodsReceiveRecordList")]
        public async Task<IActionResult> CreateSupGoodsReceiveRecordList(CreateSupGoodsReceiveRecordListCommand request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        /// <summary>
        /// Delete carries its own policy name, separate from the view, add and process names, so
        /// what BpAuthorize checks for it can differ from the other goods receive record actions.
        /// </summary>
        [BpAuthorize(Policy = "CanDeleteGoodReceiveRecord")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("DeleteSupGoodsReceiveRecord")]
        public async Task<IActionResult> DeleteSupGoodsReceiveRecord(DeleteSupGoodsReceiveRecordCommand request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        [BpAuthorize(Policy = "CanProcessGoodReceiveRecord")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("ResyncSupGoodsReceiveRecord")]
        public async Task<IActionResult> ResyncSupGoodsReceiveRecord(ReSyncSupGoodsReceiveRecordCommand request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        /// <summary>
        /// Resync takes a single-record command and sync takes a list command. Both share
        /// CanProcessGoodReceiveRecord, so one policy covers both.
        /// </summary>
        [BpAuthorize(Policy = "CanProcessGoodReceiveRecord")]
        [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("SyncSupGoodsReceiveRecordList")]
        public async Task<IActionResult> SyncSupGoodsReceiveRecordList(SyncSupGoodsReceiveRecordListCommand request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        #endregion
        #endregion

        #region Customer

        #region Customer DO

        /// <summary>
        /// The customer delivery order actions mirror the supplier goods receive record ones: the
        /// view policy on the two reads and separate add, delete and process policies. They also
        /// add a compare action like the purchase order section.
        /// </summary>
        [BpAuthorize(Policy = "CanViewDeliveryOrder")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetCusDeliveryOrderListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetCusDeliveryOrderList")]
        public async Task<IActionResult> GetCusDeliveryOrderList(GetCusDeliveryOrderListQuery request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        [BpAuthorize(Policy = "CanViewDeliveryOrder")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetCusDeliveryOrderResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetCusDeliveryOrder")]
        public async Task<IActionResult> GetCusDeliveryOrder(GetCusDeliveryOrderQuery request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        [BpAuthorize(Policy = "CanAddDeliveryOrder")]
        [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("CreateCusDeliveryOrderList")]
        public async Task<IActionResult> CreateCusDeliveryOrderList(CreateCusDeliveryOrderListCommand request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        /// <summary>
        /// Delete declares CommonResponseWelroNia as its success payload, matching the supplier
        /// delete, while the create action above declares SyncResponseWelroNia.
        /// </summary>
        [BpAuthorize(Policy = "CanDeleteDeliveryOrder")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("DeleteCusDeliveryOrder")]
        public async Task<IActionResult> DeleteCusDeliveryOrder(DeleteCusDeliveryOrderCommand request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        [BpAuthorize(Policy = "CanProcessDeliveryOrder")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("ResyncCusDeliveryOrder")]
        public async Task<IActionResult> ResyncCusDeliveryOrder(ReSyncCusDeliveryOrderCommand request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        [BpAuthorize(Policy = "CanProcessDeliveryOrder")]
        [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("SyncCusDeliveryOrderList")]
        public async Task<IActionResult> SyncCusDeliveryOrderList(SyncCusDeliveryOrderListCommand request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        /// <summary>
        /// Compare shares CanProcessDeliveryOrder with resync and sync rather than the view policy
        /// used by the two delivery order reads.
        /// </summary>
        [BpAuthorize(Policy = "CanProcessDeliveryOrder")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CompareCusDeliveryOrderListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("CompareCusDeliveryOrderList")]
        public async Task<IActionResult> CompareCusDeliveryOrderList(CompareCusDeliveryOrderListCommand request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        #endregion

        #endregion

        #region Inventory

        /// <summary>
        /// BpAuthorize appears here with no Policy, so no named policy is attached to stock sync,
        /// and whatever the attribute checks by default is the only gate on this action.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("SyncStockList")]
        public async Task<IActionResult> SyncStockList(SyncStockListCommand request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        #endregion

        #region Shared

        /// <summary>
        /// GenerateNewPostID and SyncGalsaRoSettings also carry BpAuthorize with no policy, so they
        /// are gated the same way as SyncStockList.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GenerateNewPostID")]
        public async Task<IActionResult> GenerateNewPostID(GenerateNewPostIDCommand request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        /// <summary>
        /// Declares CommonResponseWelroNia as its success payload, like the other shared and
        /// inventory actions, even though its name marks it as a sync.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("SyncGalsaRoSettings")]
        public async Task<IActionResult> SyncGalsaRoSettings(SyncGalsaRoSettingsCommand request)
        {
            var response = await Sender.Send(request);

            return TryGetResult(response);
        }

        #endregion

        #region Stock Take

        /// <summary>
        /// Stock take changes use CanEditStockTake, the only edit-style policy name in this class
        /// section. The whole details list arrives in one command, and the declared success payload
        /// is CommonResponseWelroNia.
        /// </summary>
        [BpAuthorize(Policy = "CanEditStockTake")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("ModifyStockTakeDetailsList")]
        public async Task<IActionResult> ModifyStockTakeDetailsList(ModifyStockTakeDetailsListCommand request)
        {
            var response = await Sender.Send(request);

            // Every action in this file ends in TryGetResult, so any change to how it maps
            // responses changes the HTTP output of all of them at once.
            return TryGetResult(response);
        }

        #endregion
    }
}
