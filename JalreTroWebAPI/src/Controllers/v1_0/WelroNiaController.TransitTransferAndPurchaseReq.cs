/*
 * Exposes HTTP POST endpoints for stock transit, stock transfer, Sup purchase requisition and Sup
 * goods receive note records, and guards each one with a named authorization policy. Every action
 * hands its bound request object unchanged to the MediatR sender, awaits the handler's result and
 * passes it to TryGetResult, which builds the HTTP response. No action keeps state, checks the
 * request or changes the result itself. The ProducesResponseType attributes only describe the
 * success and error payload shapes for API metadata and do not change what is returned, so they
 * must be kept in line with the handler result types by hand.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1._0.WelroNia.Inventory;
using JalreTro.WebAPI.Extensions;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0;

public partial class WelroNiaController : ApiController
{
    ////------------- Get Stock Transit List -------------
    [BpAuthorize(Policy = "CanViewStockTransit")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetStockTransitResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("GetStockTransit")]
    public async Task<IActionResult> GetStockTransit(GetStockTransitQuery request)
    {

        // Reads are routed as POST like every other action here, so clients must call them with
        // POST, not GET.
        var response = await Sender.Send(request);
        // Whether the handler result becomes a success or an error response is decided inside
        // TryGetResult; this action adds no status logic of its own.
        return TryGetResult(response);
    }

    ////------------- Create /CreateStockTransitList Stock Transit -------------
    [BpAuthorize(Policy = "CanAddStockTransit")]
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("CreateStockTransitList")]
    public async Task<IActionResult> CreateStockTransitList(CreateStockTransitListCommand request)
    {
        // Send is called without a cancellation token, so the handler gets MediatR's default token
        // and is not told when the client disconnects; the same holds for every action in this
        // class.
        var response = await Sender.Send(request);
        // The whole list travels as one command. Whether its items succeed or fail together is up
        // to the handler, not this action.
        return TryGetResult(response);
    }

    ////------------- Process ReSync Stock Transit -------------
    [BpAuthorize(Policy = "CanProcessStockTransit")]
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("ResyncStockTransit")]
    public async Task<IActionResult> ResyncStockTransit(ReSyncStockTransitCommand request)
    {

        // Resync shares the CanProcessStockTransit policy with CompareStockTransitList, so any
        // caller allowed to do one is allowed to do the other.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    ////------------- Process Delete Stock Transit -------------
    [BpAuthorize(Policy = "CanDeleteStockTransit")]
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("DeleteStockTransit")]
    public async Task<IActionResult> DeleteStockTransit(DeleteStockTransitCommand request)
    {

        // Deletion uses its own CanDeleteStockTransit policy, apart from the process policy, so a
        // caller who may resync cannot delete unless that policy is also granted.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    ////------------- Process Compare Stock Transit -------------
    [BpAuthorize(Policy = "CanProcessStockTransit")]
    [ProducesResponseType(typeof(ApiSuccessResponse<CompareStockTransitListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("CompareStockTransitList")]
    public async Task<IActionResult> CompareStockTransitList(CompareStockTransitListCommand request)
    {
        // The compare action declares its own CompareStockTransitListResponse payload rather than
        // the shared CommonResponseWelroNia used by resync and delete.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    ////------------- Get Stock Transfer List -------------
    [BpAuthorize(Policy = "CanViewStockTransfer")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetStockTransferResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("GetStockTransferList")]
    public async Task<IActionResult> GetStockTransferList(GetStockTransferListQuery request)
    {

        // The list read and the single read both declare GetStockTransferResponse as their success
        // payload, although they take different query types.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    ////------------- Get Stock Transfer -------------
    [BpAuthorize(Policy = "CanViewStockTransfer")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetStockTransferResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("GetStockTransfer")]
    public async Task<IActionResult> GetStockTransfer(GetStockTransferQuery request)
    {

        // The single-record lookup uses the same CanViewStockTransfer policy as the list read, so
        // access to one implies access to the other.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    ////------------- Create /CreateStockTransferList Stock Transfer -------------
    [BpAuthorize(Policy = "CanAddStockTransfer")]
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("CreateStockTransferList")]
    public async Task<IActionResult> CreateStockTransferList(CreateStockTransferListCommand request)
    {
        // Create actions declare SyncResponseWelroNia, while resync and delete declare
        // CommonResponseWelroNia. Keep the attribute in step if a handler's result type changes.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    ////------------- Process ReSync Stock Transfer -------------
    [BpAuthorize(Policy = "CanProcessStockTransfer")]
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("ResyncStockTransfer")]
    public async Task<IActionResult> ResyncStockTransfer(ReSyncStockTransferCommand request)
    {

        // Transfer resync and compare both require CanProcessStockTransfer, a policy separate from
        // the transit ones, so rights on transit records do not carry over to transfers.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    ////------------- Process Delete Stock Transfer -------------
    [BpAuthorize(Policy = "CanDeleteStockTransfer")]
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("DeleteStockTransfer")]
    public async Task<IActionResult> DeleteStockTransfer(DeleteStockTransferCommand request)
    {

        // Transfer deletion is gated by CanDeleteStockTransfer, apart from both the process and
        // view policies.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    ////------------- Process Compare Stock Transfer -------------
    [BpAuthorize(Policy = "CanProcessStockTransfer")]
    [ProducesResponseType(typeof(ApiSuccessResponse<CompareStockTransferListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("CompareStockTransferList")]
    public async Task<IActionResult> CompareStockTransferList(CompareStockTransferListCommand request)
    {
        // The compare action declares CompareStockTransferListResponse as its payload, which
        // matches the transit compare pattern.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }
    #region 
    ////------------- Get Sup Purchase Requisition List -------------
    [BpAuthorize(Policy = "CanViewPurchaseRequisition")]
    [ProducesResponseType(typeof(ApiSuccessResponse<Application.Features.v1._0.WelroNia.Supplier.GetSupPurchaseReqResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("GetSupPurchaseReqList")]
    public async Task<IActionResult> GetSupPurchaseReqList(Application.Features.v1._0.WelroNia.Supplier.GetSupPurchaseReqListQuery request)
    {

        // Supplier feature types are written with their namespace path because only the Inventory
        // feature namespace is imported at the top. The path resolves through the enclosing
        // JalreTro namespace.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    ////------------- Get Sup Purchase Requisition -------------
    [BpAuthorize(Policy = "CanViewPurchaseRequisition")]
    [ProducesResponseType(typeof(ApiSuccessResponse<Application.Features.v1._0.WelroNia.Supplier.GetSupPurchaseReqResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("GetSupPurchaseReq")]
    public async Task<IActionResult> GetSupPurchaseReq(Application.Features.v1._0.WelroNia.Supplier.GetSupPurchaseReqQuery request)
    {

        // Like the transfer pair, the list read and the single read declare the same response type
        // and share the CanViewPurchaseRequisition policy.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    ////------------- Create /CreateSupPurchaseReqList Sup Purchase Requisition -------------
    [BpAuthorize(Policy = "CanAddPurchaseRequisition")]
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("CreateSupPurchaseReqList")]
    public async Task<IActionResult> CreateSupPurchaseReqList(Application.Features.v1._0.WelroNia.Supplier.CreateSupPurchaseReqListCommand request)
    {
        // The success payload is the shared SyncResponseWelroNia, which is imported, so only the
        // command type needs its namespace path.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    ////------------- Process ReSync Sup Purchase Requisition -------------
    [BpAuthorize(Policy = "CanProcessPurchaseRequisition")]
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("ResyncSupPurchaseReq")]
    public async Task<IActionResult> ResyncSupPurchaseReq(Application.Features.v1._0.WelroNia.Supplier.ReSyncSupPurchaseReqCommand request)
    {

        // Resync and compare of requisitions both require CanProcessPurchaseRequisition.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    ////------------- Process Delete Sup Purchase Requisition -------------
    [BpAuthorize(Policy = "CanDeletePurchaseRequisition")]
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("DeleteSupPurchaseReq")]
    public async Task<IActionResult> DeleteSupPurchaseReq(Application.Features.v1._0.WelroNia.Supplier.DeleteSupPurchaseReqCommand request)
    {

        // Deletion is gated by CanDeletePurchaseRequisition, apart from the process policy.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    ////------------- Process Compare Sup Purchase Requisition -------------
    [BpAuthorize(Policy = "CanProcessPurchaseRequisition")]
    [ProducesResponseType(typeof(ApiSuccessResponse<Application.Features.v1._0.WelroNia.Supplier.CompareSupPurchaseReqListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("CompareSupPurchaseReqList")]
    public async Task<IActionResult> CompareSupPurchaseReqList(Application.Features.v1._0.WelroNia.Supplier.CompareSupPurchaseReqListCommand request)
    {
        // Unlike the shared result types, the compare payload type lives in the Supplier namespace
        // and is written out in full.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }
    #endregion

    #region
    ////------------- Get Sup Goods Receive Note List -------------
    [BpAuthorize(Policy = "CanViewGoodReceiveNote")]
    [ProducesResponseType(typeof(ApiSuccessResponse<Application.Features.v1._0.WelroNia.Supplier.GetSupGoodsReceiveNoteResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("GetSupGoodsReceiveNoteList")]
    public async Task<IActionResult> GetSupGoodsReceiveNoteList(Application.Features.v1._0.WelroNia.Supplier.GetSupGoodsReceiveNoteListQuery request)
    {

        // The goods receive note policies are spelled GoodReceiveNote, without the s found in the
        // type names, so copy the policy strings as they stand rather than building them from type
        // names.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    ////------------- Get Sup Goods Receive Note -------------
    [BpAuthorize(Policy = "CanViewGoodReceiveNote")]
    [ProducesResponseType(typeof(ApiSuccessResponse<Application.Features.v1._0.WelroNia.Supplier.GetSupGoodsReceiveNoteResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("GetSupGoodsReceiveNote")]
    public async Task<IActionResult> GetSupGoodsReceiveNote(Application.Features.v1._0.WelroNia.Supplier.GetSupGoodsReceiveNoteQuery request)
    {

        // This uses the same CanViewGoodReceiveNote policy and GetSupGoodsReceiveNoteResponse
        // payload as the list read.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    ////------------- Create /CreateGoodsReceiveNoteList -------------
    [BpAuthorize(Policy = "CanAddGoodReceiveNote")]
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("CreateGoodsReceiveNoteList")]
    public async Task<IActionResult> CreateSupGoodsReceiveNoteList(Application.Features.v1._0.WelroNia.Supplier.CreateSupGoodsReceiveNoteListCommand request)
    {
        // The route is CreateGoodsReceiveNoteList, without the Sup prefix the method name has.
        // Clients see only the attribute route, so renaming the method does not change the URL.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }
    #endregion
}
