/*
 * Exposes the WelroNia endpoints for supplier goods receive notes, goods return notes, stock
 * takes, stock transfers and transits, purchase requisitions and purchase orders, all as POST
 * actions. Each action is gated by a named BpAuthorize policy. It takes the model-bound command or
 * query object and sends it through the inherited MediatR Sender to the handler registered for
 * that request type. It then passes the handler's response to TryGetResult from ApiController to
 * produce the HTTP result. The actions here share no state and call nothing else, so behaviour
 * changes belong in the commands, queries and their handlers.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1._0.WelroNia.Inventory;
using JalreTro.Application.Features.v1._0.WelroNia.Supplier;
using JalreTro.WebAPI.Controllers;
using JalreTro.Application.Features.v1_0.WelroNia.Supplier;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0;

public partial class WelroNiaController : ApiController
{
    /// <summary>
    /// Resyncing a single receive note needs the process policy, the same one used for list sync
    /// and compare, not a separate resync permission.
    /// </summary>
    [BpAuthorize(Policy = "CanProcessGoodReceiveNote")]
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("ResyncSupGoodsReceiveNote")]
    public async Task<IActionResult> ResyncSupGoodsReceiveNote(ReSyncSupGoodsReceiveNoteCommand request)
    {
        // MediatR chooses the handler from the request's runtime type, so each command or query
        // type sent here needs a registered handler, or Send throws instead of returning.
        var response = await Sender.Send(request);
        // The response types declared above describe the documented 200 and 500 outcomes for API
        // descriptions; TryGetResult builds the actual action result from the handler's response.
        return TryGetResult(response);
    }

    /// <summary>
    /// List sync actions report through SyncResponseWelroNia, while single-record resync and delete
    /// actions use CommonResponseWelroNia.
    /// </summary>
    [BpAuthorize(Policy = "CanProcessGoodReceiveNote")]
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("SyncSupGoodsReceiveNoteList")]
    public async Task<IActionResult> SyncSupGoodsReceiveNoteList(SyncSupGoodsReceiveNoteListCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Comparing receive note lists returns its own response type but needs only the process
    /// policy, like sync.
    /// </summary>
    [BpAuthorize(Policy = "CanProcessGoodReceiveNote")]
    [ProducesResponseType(typeof(ApiSuccessResponse<CompareSupGoodsReceiveNoteListResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("CompareSupGoodsReceiveNoteList")]
    public async Task<IActionResult> CompareSupGoodsReceiveNoteList(CompareSupGoodsReceiveNoteListCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Deletion is gated by its own delete policy, so a caller allowed to sync or resync notes may
    /// still be refused here.
    /// </summary>
    [BpAuthorize(Policy = "CanDeleteGoodReceiveNote")]
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("DeleteSupGoodsReceiveNote")]
    public async Task<IActionResult> DeleteSupGoodsReceiveNote(DeleteSupGoodsReceiveNoteCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Reads are exposed as POST rather than GET, so callers post the query object to this route
    /// instead of issuing a GET.
    /// </summary>
    [BpAuthorize(Policy = "CanViewGoodReturnNote")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetSupGoodsReturnNoteListResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetSupGoodsReturnNoteList")]
    public async Task<IActionResult> GetSupGoodsReturnNoteList(GetSupGoodsReturnNoteListQuery request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Fetching one return note uses the same view policy as the list query above.
    /// </summary>
    [BpAuthorize(Policy = "CanViewGoodReturnNote")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetSupGoodsReturnNoteResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetSupGoodsReturnNote")]
    public async Task<IActionResult> GetSupGoodsReturnNote(GetSupGoodsReturnNoteQuery request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// The route is CreateGoodsReturnNoteList, without the Sup prefix in the method name; attribute
    /// routing uses only the route string, so clients must call that name.
    /// </summary>
    [BpAuthorize(Policy = "CanAddGoodReturnNote")]
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("CreateGoodsReturnNoteList")]
    public async Task<IActionResult> CreateSupGoodsReturnNoteList(CreateSupGoodsReturnNoteListCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Resync for return notes mirrors the receive note version but checks the return note process
    /// policy.
    /// </summary>
    [BpAuthorize(Policy = "CanProcessGoodReturnNote")]
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("ResyncSupGoodsReturnNote")]
    public async Task<IActionResult> ResyncSupGoodsReturnNote(ReSyncSupGoodsReturnNoteCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Return note deletion has its own delete policy, separate from the receive note delete
    /// policy.
    /// </summary>
    [BpAuthorize(Policy = "CanDeleteGoodReturnNote")]
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("DeleteSupGoodsReturnNote")]
    public async Task<IActionResult> DeleteSupGoodsReturnNote(DeleteSupGoodsReturnNoteCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Return note comparison shares the process policy with resync and list sync of return notes.
    /// </summary>
    [BpAuthorize(Policy = "CanProcessGoodReturnNote")]
    [ProducesResponseType(typeof(ApiSuccessResponse<CompareSupGoodsReturnNoteListResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("CompareSupGoodsReturnNoteList")]
    public async Task<IActionResult> CompareSupGoodsReturnNoteList(CompareSupGoodsReturnNoteListCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Stock take and stock take cycle sync are separate actions with separate policies, so
    /// granting one does not allow the other.
    /// </summary>
    [BpAuthorize(Policy = "CanProcessStockTake")]
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("SyncStockTakeList")]
    public async Task<IActionResult> SyncStockTakeList(SyncStockTakeListCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Cycle lists go to their own command type and therefore their own handler, not the stock take
    /// handler.
    /// </summary>
    [BpAuthorize(Policy = "CanProcessStockTakeCycle")]
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("SyncStockTakeCycleList")]
    public async Task<IActionResult> SyncStockTakeCycleList(SyncStockTakeCycleListCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Stock transfer sync has its own process policy and command, independent of the transit
    /// endpoint below.
    /// </summary>
    [BpAuthorize(Policy = "CanProcessStockTransfer")]
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("SyncStockTransferList")]
    public async Task<IActionResult> SyncStockTransferList(SyncStockTransferListCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Transit sync is authorized separately from transfer sync even though both return
    /// SyncResponseWelroNia.
    /// </summary>
    [BpAuthorize(Policy = "CanProcessStockTransit")]
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("SyncStockTransitList")]
    public async Task<IActionResult> SyncStockTransitList(SyncStockTransitListCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Return note list sync sits under the same process policy as return note resync and compare.
    /// </summary>
    [BpAuthorize(Policy = "CanProcessGoodReturnNote")]
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("SyncSupGoodsReturnNoteList")]
    public async Task<IActionResult> SyncSupGoodsReturnNoteList(SyncSupGoodsReturnNoteListCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Purchase requisition lists are only synced here; no read or delete action for requisitions
    /// appears in this class.
    /// </summary>
    [BpAuthorize(Policy = "CanProcessPurchaseRequisition")]
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("SyncSupPurchaseReqList")]
    public async Task<IActionResult> SyncSupPurchaseReqList(SyncSupPurchaseReqListCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Purchase order reads, both list and single, require the view policy and use POST like the
    /// other reads.
    /// </summary>
    [BpAuthorize(Policy = "CanViewPurchaseOrder")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetSupPurchaseOrderListResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetSupPurchaseOrderList")]
    public async Task<IActionResult> GetSupPurchaseOrderList(GetSupPurchaseOrderListQuery request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Returns one purchase order as GetSupPurchaseOrderResponse, matching the list endpoint's
    /// permission.
    /// </summary>
    [BpAuthorize(Policy = "CanViewPurchaseOrder")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetSupPurchaseOrderResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetSupPurchaseOrder")]
    public async Task<IActionResult> GetSupPurchaseOrder(GetSupPurchaseOrderQuery request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Creating purchase orders requires the add policy and reports per-list results through
    /// SyncResponseWelroNia.
    /// </summary>
    [BpAuthorize(Policy = "CanAddPurchaseOrder")]
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("CreateSupPurchaseOrderList")]
    public async Task<IActionResult> CreateSupPurchaseOrderList(CreateSupPurchaseOrderListCommand request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Purchase order deletion uses the delete policy and the single-record CommonResponseWelroNia
    /// shape.
    /// </summary>
    [BpAuthorize(Policy = "CanDeletePurchaseOrder")]
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("DeleteSupPurchaseOrder")]
    public async Task<IActionResult> DeleteSupPurchaseOrder(DeleteSupPurchaseOrderCommand request)
    {
        // As with every action here, the controller does no validation of its own; any checks on
        // the command happen in the MediatR pipeline or handler.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }
}
