/*
 * Exposes nine HTTP POST endpoints that each take a request object, pass it unchanged to the
 * inherited Sender, and turn whatever comes back into an HTTP result through the inherited
 * TryGetResult. No action validates, transforms or inspects the request or the response, so all
 * business rules live in the handlers that Sender dispatches to. The controller keeps no state
 * between calls and imposes no order on them; any sequence, such as choosing a branch before
 * listing its vendors, is left to the caller.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Features.v1_0.GalsaRo.B2B.Commands.CreatePORequest;
using JalreTro.Application.Features.v1_0.GalsaRo.B2B.Commands.GetGalsaRoB2BUser;
using JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetBranchList;
using JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetDepartmentForPORequest;
using JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetDepartmentListByVendor;
using JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetItemListByVendorByDepartment;
using JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetItemsForPORequestCreation;
using JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetUserGroupListForPOApproval;
using JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetVendorListByBranch;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Inventory
{
    /// <summary>
    /// The [controller] token becomes the class name without its Controller suffix, so
    /// GetBranchList answers at api/v1.0/B2B/GetBranchList. Renaming the class changes every URL
    /// here. Renaming a method does not, because each HttpPost carries an explicit template.
    /// </summary>
    [Route("api/v1.0/[controller]")]
    [BpAPIAuthorize]
    public class B2BController : ApiController
    {
        /// <summary>
        /// Nothing is injected; the actions use only Sender and TryGetResult, which are not
        /// declared in this class, so adding a dependency means adding a constructor parameter.
        /// </summary>
        public B2BController()
        {
        }

        /// <summary>
        /// These attributes only describe responses for API documentation: a 200 wrapping the
        /// handler's response type in ApiSuccessResponse, or a 500 carrying ApiErrorResponse. They
        /// do not shape what TryGetResult actually returns.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetBranchListResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetBranchList")]
        public async Task<IActionResult> GetBranchList(GetBranchListCommand request)
        {
            // Awaiting the send lets the handler finish before the result is built; every action
            // below repeats this two-step pattern with its own request type.
            var response = await Sender.Send(request);
            // TryGetResult builds the IActionResult from the handler's response, so a change to
            // how responses map to HTTP results belongs there, not in each action.
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoB2BUserResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetGalsaRoB2BUser")]
        public async Task<IActionResult> GetGalsaRoB2BUser(GetGalsaRoB2BUserCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The request type in the signature decides which handler Sender runs; it should match the
        /// response type named in the success attribute above, or the documentation will not match
        /// the payload.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetVendorListByBranchResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetVendorListByBranch")]
        public async Task<IActionResult> GetVendorListByBranch(GetVendorListByBranchCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetDepartmentListByVendorResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetDepartmentListByVendor")]
        public async Task<IActionResult> GetDepartmentListByVendor(GetDepartmentListByVendorCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetItemListByVendorByDepartmentResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetItemListByVendorByDepartment")]
        public async Task<IActionResult> GetItemListByVendorByDepartment(GetItemListByVendorByDepartmentCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetUserGroupListForPOApprovalResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetUserGroupListForPOApproval")]
        public async Task<IActionResult> GetUserGroupListForPOApproval(GetUserGroupListForPOApprovalCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<GetDepartmentForPORequestResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetDepartmentForPORequest")]
        public async Task<IActionResult> GetDepartmentForPORequest(GetDepartmentForPORequestCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }


        [ProducesResponseType(typeof(ApiSuccessResponse<GetItemsForPORequestCreationResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetItemsForPORequestCreation")]
        public async Task<IActionResult> GetItemsForPORequestCreation(GetItemsForPORequestCreationCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// Creation goes through the same send-and-wrap path as the lookups, so checks on the
        /// submitted record can happen only in its handler or in filters.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<CreatePORequestResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("CreatePORequest")]
        public async Task<IActionResult> CreatePORequest(CreatePORequestCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }


    }
}
