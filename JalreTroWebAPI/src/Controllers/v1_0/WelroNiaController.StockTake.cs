/*
 * Exposes stock adjustment, stock take, stock take cycle and stock transit operations as POST
 * endpoints. Each endpoint is a thin pass-through: it hands its request object to Sender and turns
 * the awaited response into an HTTP result with TryGetResult. No action keeps state or does work
 * of its own, so any change in behaviour belongs behind Sender.Send, not here. Every endpoint is
 * guarded by a named authorization policy and documents only a 200 success body and a 500 error
 * body. Routes come from the HttpPost templates rather than the method names, so several actions
 * answer at paths that differ from their names.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1._0.WelroNia.Inventory;
using JalreTro.WebAPI.Models;
using JalreTro.WebAPI.Filters;

namespace JalreTro.WebAPI.Controllers.v1_0;

public partial class WelroNiaController : ApiController
{
    /// <summary>
    /// Resync Stock Adjustment
    /// </summary>
    [BpAuthorize(Policy = "CanProcessStockAdjustment")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("ResyncStockAdjustment")]
    public async Task<IActionResult> ResyncStockAdjustment(ReSyncStockAdjustmentCommand request)
    {
        // The command is passed on unchanged. Awaiting it lets the handler's asynchronous work
        // finish before the result is shaped, and any exception from a faulted task is rethrown
        // out of this action.
        var response = await Sender.Send(request);
        // TryGetResult is the one conversion step from handler response to HTTP result for every
        // action in this file, so how results are wrapped is decided there rather than in each
        // endpoint.
        return TryGetResult(response);
    }

    /// <summary>
    /// Sync Stock Adjustment
    /// </summary>
    [BpAuthorize(Policy = "CanProcessStockAdjustment")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("SyncStockAdjustmentList")]
    public async Task<IActionResult> SyncStockAdjustmentList(SyncStockAdjustmentListCommand request)
    {
        // Sync is documented as returning SyncResponseWelroNia, while resync returns
        // CommonResponseWelroNia. The two share one policy but have different response shapes.
        var response = await Sender.Send(request);
        // This endpoint shares CanProcessStockAdjustment with resync, so a caller granted that
        // policy can reach both.
        return TryGetResult(response);
    }

    /// <summary>
    /// Compare ERP's Stock Adjustment List against WelroNia Stock Adjustment List
    /// </summary>
    [BpAuthorize(Policy = "CanProcessStockAdjustment")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<CompareStockAdjustmentListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("CompareStockAdjustmentList")]
    public async Task<IActionResult> CompareStockAdjustmentList(CompareStockAdjustmentListCommand request)
    {
        // Compare is guarded by the same adjustment policy as sync and resync, but its documented
        // 200 body is CompareStockAdjustmentListResponse rather than either sync shape.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Retrieve a list of stock take
    /// </summary>
    [BpAuthorize(Policy = "CanViewStockTake")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<GetStockTakeListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("GetStockTakeList")]
    public async Task<IActionResult> GetStockTakeList(GetStockTakeListQuery request)
    {
        // Both list and single stock take retrieval need only CanViewStockTake, a different policy
        // name from those on the stock take write endpoints below.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Retrieve a stock take
    /// </summary>
    [BpAuthorize(Policy = "CanViewStockTake")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<GetStockTakeResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("GetStockTake")]
    public async Task<IActionResult> GetStockTake(GetStockTakeQuery request)
    {
        // Although it only reads, the action is registered with HttpPost alone, so a GET to this
        // route does not match it.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Sync Stock Take
    /// </summary>
    [BpAuthorize(Policy = "CanAddStockTake")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("CreateStockTakeList")]
    public async Task<IActionResult> CreateStockTakeList(CreateStockTakeListCommand request)
    {
        // The summary calls this a sync while the route says create. The policy is
        // CanAddStockTake, and the documented body is SyncResponseWelroNia, as on the other sync
        // endpoints.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Resync Stock Take
    /// </summary>
    [BpAuthorize(Policy = "CanProcessStockTake")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("ResyncStockTake")]
    public async Task<IActionResult> ResyncStockTake(ReSyncStockTakeCommand request)
    {
        // Resync is gated by CanProcessStockTake rather than the create endpoint's
        // CanAddStockTake, so each needs its own policy to be satisfied.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Delete Stock Take
    /// </summary>
    [BpAuthorize(Policy = "CanDeleteStockTake")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("DeleteStockTake")]
    public async Task<IActionResult> DeleteStockTake(DeleteStockTakeCommand request)
    {
        // Deletion has its own CanDeleteStockTake policy and is exposed as POST, not as HTTP
        // DELETE, so clients must call it with POST.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Compare ERP's Stock Take List against WelroNia Stock Take List 
    /// </summary>
    [BpAuthorize(Policy = "CanProcessStockTake")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<CompareStockTakeListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("CompareStockTakeList")]
    public async Task<IActionResult> CompareStockTakeList(CompareStockTakeListCommand request)
    {
        // Compare shares CanProcessStockTake with resync and documents
        // CompareStockTakeListResponse as its success body.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Retrieve a list of stock take cycle
    /// </summary>
    [BpAuthorize(Policy = "CanViewStockTakeCycle")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<GetStockTakeCycleListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("GetStockTakeCycleList")]
    public async Task<IActionResult> GetStockTakeCycleList(GetStockTakeCycleListQuery request)
    {
        // Cycle retrieval uses CanViewStockTakeCycle, a separate policy from the stock take view
        // policy above.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Retrieve a stock take cycle
    /// </summary>
    [BpAuthorize(Policy = "CanViewStockTakeCycle")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<GetStockTakeCycleResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("GetStockTakeCycle")]
    public async Task<IActionResult> GetStockTakeCycle(GetStockTakeCycleQuery request)
    {
        // The single-cycle read documents GetStockTakeCycleResponse, while the list read documents
        // GetStockTakeCycleListResponse.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Stock Take Cycle - Before Close
    /// </summary>
    [BpAuthorize(Policy = "CanEditStockTakeCycle")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<BeforeCloseStockTakeCycleResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("BeforeCloseStockTakeCycle")]
    public async Task<IActionResult> CreateStockTakeCycleHeaderList(BeforeCloseStockTakeCycleCommand request)
    {
        // Clients reach this action at BeforeCloseStockTakeCycle, not at its method name, and
        // renaming the method leaves the route unchanged. Nothing in this controller requires it
        // to run before CloseStockTakeCycle, since both only need CanEditStockTakeCycle.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Stock Take Cycle - Save to ERP
    /// </summary>
    [BpAuthorize(Policy = "CanEditStockTakeCycle")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("CloseStockTakeCycle")]
    public async Task<IActionResult> CloseStockTakeCycle(CloseStockTakeCycleCommand request)
    {
        // Close documents CommonResponseWelroNia, while the before-close step documents its own
        // BeforeCloseStockTakeCycleResponse, so clients read different shapes from the two steps.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Sync Stock Take Cycle
    /// </summary>
    [BpAuthorize(Policy = "CanAddStockTakeCycle")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("CreateStockTakeCycleList")]
    public async Task<IActionResult> CreateStockTakeCycleList(CreateStockTakeCycleListCommand request)
    {
        // Creating cycle lists needs CanAddStockTakeCycle and documents the same
        // SyncResponseWelroNia body as the other sync and create endpoints.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Stock Take Cycle - Create list of Bin Location Product Serial to WelroNia
    /// </summary>
    [BpAuthorize(Policy = "CanAddStockTakeCycleDocument")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("CreateStockTakeCycleMList")]
    public async Task<IActionResult> M(CreateStockTakeCycleMListCommand request)
    {
        // Clients call the CreateStockTakeCycleMList route, not the method name. The action is
        // gated by the document-level CanAddStockTakeCycleDocument policy rather than the cycle
        // policies.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Resync Stock Take Cycle
    /// </summary>
    [BpAuthorize(Policy = "CanProcessStockTakeCycle")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("ResyncStockTakeCycle")]
    public async Task<IActionResult> ResyncStockTakeCycle(ReSyncStockTakeCycleCommand request)
    {
        // Resync and compare for cycles share CanProcessStockTakeCycle, just as the stock take
        // resync and compare share their process policy.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Use this to delete individual Bin Location, Product Serial 
    /// </summary>
    [BpAuthorize(Policy = "CanDeleteStockTakeCycleDocument")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("DeleteStockTakeCycleM")]
    public async Task<IActionResult> DeleteStockTakeCycleM(DeleteStockTakeCycleMCommand request)
    {
        // Removing individual entries uses CanDeleteStockTakeCycleDocument, separate from
        // CanDeleteStockTakeCycle, which guards deleting a whole cycle.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Delete Stock Take Cycle
    /// </summary>
    [BpAuthorize(Policy = "CanDeleteStockTakeCycle")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("DeleteStockTakeCycle")]
    public async Task<IActionResult> DeleteStockTakeCycleHeader(DeleteStockTakeCycleCommand request)
    {
        // The method is named DeleteStockTakeCycleHeader but answers at DeleteStockTakeCycle, and
        // the route template is what clients depend on.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Compare ERP's Stock Take Cycle List against WelroNia Stock Take Cycle List 
    /// </summary>
    [BpAuthorize(Policy = "CanProcessStockTakeCycle")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<CompareStockTakeCycleListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("CompareStockTakeCycleList")]
    public async Task<IActionResult> CompareStockTakeCycleList(CompareStockTakeCycleListCommand request)
    {
        // Compare documents CompareStockTakeCycleListResponse, following the same pattern as the
        // adjustment and stock take compare endpoints.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Retrieve Inter-Warehouse Transfer List
    /// </summary>
    [BpAuthorize(Policy = "CanViewStockTransit")]
    // Success Response
    [ProducesResponseType(typeof(ApiSuccessResponse<GetStockTransitListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("GetStockTransitList")]
    public async Task<IActionResult> GetStockTransitList(GetStockTransitListQuery request)
    {
        // The summary says inter-warehouse transfer, but the route and the CanViewStockTransit
        // policy use the stock transit name, so clients and policy configuration must use that
        // name.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }
}
