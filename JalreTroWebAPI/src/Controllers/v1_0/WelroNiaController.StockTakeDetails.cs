/*
 * Adds stock take and inventory comparison endpoints to the partial WelroNiaController. Each
 * action sends its request object to Sender and passes the returned Envelope to the inherited
 * TryGetResult, with no state kept between calls. The details log list and the stock inquiry
 * comparison use BpAuthorize without a policy. The stock take actions each name a specific policy
 * for viewing, completing, editing, assigning or deleting.
 */
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1._0.WelroNia.Inventory;
using JalreTro.Application.Features.v1._0.WelroNia.Shared;
using JalreTro.Application.Features.v1_0.WelroNia.Inventory;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;
using Microsoft.AspNetCore.Mvc;

namespace JalreTro.WebAPI.Controllers.v1_0;

/// <summary>
/// Represents a controller responsible for managing stock 2 go-related API endpoints.
/// This controller provides endpoints for inventory assignment, stock take management,
/// and movement tracking related to stock 2 go operations.
/// </summary>
public partial class WelroNiaController : ApiController
{
    /// <summary>
    /// BpAuthorize with no policy applies only the filter's base check, so no stock take permission
    /// is named here.
    /// </summary>
    [BpAuthorize]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetWelroNiaDetailsLogListResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetWelroNiaDetailsLogList")]
    public async Task<IActionResult> GetWelroNiaDetailsLogList (GetWelroNiaDetailsLogListQuery request)
    {
        Envelope<GetWelroNiaDetailsLogListResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }
    /// <summary>
    /// The request is a command type, yet the endpoint returns a comparison list response and sits
    /// under the same policy-free check as the log list.
    /// </summary>
    [BpAuthorize]
    [ProducesResponseType(typeof(ApiSuccessResponse<CompareStockInquiryListResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("CompareStockInquiryList")]
    public async Task<IActionResult> CompareStockInquiryList(CompareStockInquiryListCommand request)
    {
        Envelope<CompareStockInquiryListResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }
    /// <summary>
    /// Viewing stock take details needs CanViewStockTake, which is separate from the finer-grained
    /// policies on the actions below.
    /// </summary>
    [BpAuthorize(Policy = Policies.CanViewStockTake)]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetStockTakeDetailsListResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetStockTakeDetailsList")]
    public async Task<IActionResult> GetStockTakeDetailsList(GetStockTakeDetailsListQuery request)
    {
        Envelope<GetStockTakeDetailsListResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }
    /// <summary>
    /// Completing a stock take has its own CanCompleteStockTake policy, so users who can edit or
    /// assign stock takes do not automatically gain this action.
    /// </summary>
    [BpAuthorize(Policy = Policies.CanCompleteStockTake)]
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("CompleteStockTake")]
    public async Task<IActionResult> CompleteStockTake(CompleteStockTakeCommand request)
    {
        Envelope<CommonResponseWelroNia> response = await Sender.Send(request);
        return TryGetResult(response);
    }
    /// <summary>
    /// The dispatched command is AssignStockTakeMasterListCommand, and its handler's envelope
    /// carries ModifyResponseWelroNia. TryGetResult takes envelopes of any payload type, as its
    /// calls across these controllers show.
    /// </summary>
    [BpAuthorize(Policy = Policies.CanEditStockTake)]
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("AssignStockTakeList")]
    public async Task<IActionResult> AssignStockTakeList(AssignStockTakeMasterListCommand request)
    {
        Envelope<ModifyResponseWelroNia> response = await Sender.Send(request);
        return TryGetResult(response);
    }
    /// <summary>
    /// Changing the status of detail rows is gated by CanAssignStockTakeDetails, not by the edit
    /// policy used for assignment above.
    /// </summary>
    [BpAuthorize(Policy = Policies.CanAssignStockTakeDetails)]
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("ModifyStockTakeDetailsListStatus")]
    public async Task<IActionResult> ModifyStockTakeDetailsListStatus(ModifyStockTakeDetailsListStatusCommand request)
    {
        Envelope<CommonResponseWelroNia> response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Unlike the tenant and user group deletes, which use HTTP DELETE with a query string id,
    /// deletion here is a POST that carries a full command object.
    /// </summary>
    [BpAuthorize(Policy = Policies.CanDeleteStockTakeDetails)]
    [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("DeleteStockTakeDetailsList")]
    public async Task<IActionResult> DeleteStockTakeDetailsList(DeleteStockTakeDetailsListCommand request)
    {
        Envelope<CommonResponseWelroNia> response = await Sender.Send(request);
        return TryGetResult(response);
    }
}
