/*
 * Exposes sales, quotation, purchase-request and stock lookups, plus stock-adjustment create and
 * delete, as HTTP POST endpoints. Every action follows the same path. Model binding builds a query
 * or command object from the request, and Sender.Send hands it to the MediatR handler registered
 * for that type. TryGetResult then turns the returned response into the IActionResult. The actions
 * share no state in this code, so no call order between them is required. Authorization is
 * declared per action through BpAuthorize, and only the stock-adjustment actions name a policy.
 */
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;
using JalreTro.Application.Features.v1._0.WelroNia.Inventory;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0
{
    public partial class WelroNiaController : ApiController
    {
        /// <summary>
        /// Though it only reads, this action is mapped to POST and its query object is bound from
        /// the request. Its BpAuthorize names no policy, unlike the stock-adjustment actions below.
        /// </summary>
        [BpAuthorize]
        [HttpPost("GetGalsaRoSupPurchaseReqMList")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoSupPurchaseReqMListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetGalsaRoSupPurchaseReqMList(GetGalsaRoSupPurchaseReqMListQuery request)
        {
            // The handler registered for the query type sets the real response type, not this
            // method. The ProducesResponseType attributes only describe that type to API
            // documentation, so they must be edited by hand if the handler's response type
            // changes.
            var response = await Sender.Send((request));
            // The action adds no status handling of its own and returns whatever TryGetResult
            // yields for the response.
            return TryGetResult(response);
        }

        /// <summary>
        /// The DList and MList routes for supplier quotation requests, customer quotations and
        /// customer sales orders are separate endpoints. Each has its own query and response types,
        /// so a client calls each one independently.
        /// </summary>
        [BpAuthorize]
        [HttpPost("GetGalsaRoSupQuotationReqDList")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoSupQuotationReqDListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetGalsaRoSupQuotationReqDList(GetGalsaRoSupQuotationReqDListQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }

        /// <summary>
        /// This is the MList counterpart of the route above. It uses the same dispatch path with
        /// its own query and response types.
        /// </summary>
        [BpAuthorize]
        [HttpPost("GetGalsaRoSupQuotationReqMList")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoSupQuotationReqMListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetGalsaRoSupQuotationReqMList(GetGalsaRoSupQuotationReqMListQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }

        /// <summary>
        /// Customer quotation DList follows the same pattern. The route string matches the method
        /// name, so renaming one without the other changes the URL clients must use.
        /// </summary>
        [BpAuthorize]
        [HttpPost("GetGalsaRoCusQuotationDList")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoCusQuotationDListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetGalsaRoCusQuotationDList(GetGalsaRoCusQuotationDListQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }

        /// <summary>
        /// Customer quotation MList is dispatched exactly like its DList sibling above.
        /// </summary>
        [BpAuthorize]
        [HttpPost("GetGalsaRoCusQuotationMList")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoCusQuotationMListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetGalsaRoCusQuotationMList(GetGalsaRoCusQuotationMListQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }

        /// <summary>
        /// Customer sales order DList, paired with the MList action that follows.
        /// </summary>
        [BpAuthorize]
        [HttpPost("GetGalsaRoCusSalesOrderDList")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoCusSalesOrderDListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetGalsaRoCusSalesOrderDList(GetGalsaRoCusSalesOrderDListQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }

        [BpAuthorize]
        [HttpPost("GetGalsaRoCusSalesOrderMList")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoCusSalesOrderMListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetGalsaRoCusSalesOrderMList(GetGalsaRoCusSalesOrderMListQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }

        /// <summary>
        /// The route says Level2 while the query and response types say L2. A client must post to
        /// GetGalsaRoStockDepartmentLevel2List, because the template string, not the method or type
        /// name, sets the path.
        /// </summary>
        [BpAuthorize]
        [HttpPost("GetGalsaRoStockDepartmentLevel2List")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoStockDepartmentL2ListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetGalsaRoStockDepartmentLevel2List(GetGalsaRoStockDepartmentL2ListQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }


        /// <summary>
        /// The stock read actions from here down each bind a distinct query type. MediatR picks the
        /// handler by that type, so two actions must not share one query type unless they are meant
        /// to hit the same handler.
        /// </summary>
        [BpAuthorize]
        [HttpPost("GetGalsaRoStockDetails")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoStockDetailsResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetGalsaRoStockDetails(GetGalsaRoStockDetailsQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }

        /// <summary>
        /// The stock cost lookup uses the same unnamed-policy BpAuthorize as the other reads.
        /// </summary>
        [BpAuthorize]
        [HttpPost("GetGalsaRoStockCost")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoStockCostResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetGalsaRoStockCost(GetGalsaRoStockCostQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }


        /// <summary>
        /// The POS details lookup has its own query type, separate from GetGalsaRoStockDetails
        /// above.
        /// </summary>
        [BpAuthorize]
        [HttpPost("GetGalsaRoStockPOSDetails")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoStockPOSDetailsResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetGalsaRoStockPOSDetails(GetGalsaRoStockPOSDetailsQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }


        /// <summary>
        /// The AsAllowed list actions take their filtering from their query handlers. This method
        /// passes the bound request on unchanged.
        /// </summary>
        [BpAuthorize]
        [HttpPost("GetGalsaRoUserStockDepartmentAsAllowedList")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoUserStockDepartmentAsAllowedListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetGalsaRoUserStockDepartmentAsAllowedList(GetGalsaRoUserStockDepartmentAsAllowedListQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }

        /// <summary>
        /// This is the location counterpart of the stock department AsAllowed list above, with an
        /// identical dispatch path.
        /// </summary>
        [BpAuthorize]
        [HttpPost("GetGalsaRoUserLocationAsAllowedList")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoUserLocationAsAllowedListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetGalsaRoUserLocationAsAllowedList(GetGalsaRoUserLocationAsAllowedListQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }

        /// <summary>
        /// Unlike its neighbours, this route and its types carry no GalsaRo prefix, so the path
        /// segment is GetStockLocationQtyDetailsList.
        /// </summary>
        [BpAuthorize]
        [HttpPost("GetStockLocationQtyDetailsList")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetStockLocationQtyDetailsListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetStockLocationQtyDetailsList(GetStockLocationQtyDetailsListQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }

        /// <summary>
        /// Stock quantity details keep the GalsaRo prefix in both the route and the types.
        /// </summary>
        [BpAuthorize]
        [HttpPost("GetGalsaRoStockQtyDetails")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoStockQtyDetailsResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetGalsaRoStockQtyDetails(GetGalsaRoStockQtyDetailsQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }

        /// <summary>
        /// The batch-based stock list is the last of the reads that need no named policy.
        /// </summary>
        [BpAuthorize]
        [HttpPost("GetGalsaRoStockListByBatch")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoStockListByBatchResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetGalsaRoStockListByBatch(GetGalsaRoStockListByBatchQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }


        /// <summary>
        /// The stock-adjustment actions are the only ones here with named policies. Both reads use
        /// CanViewStockAdjustment, while create and delete each name a different policy, so the
        /// view policy is not what the write attributes check.
        /// </summary>
        [BpAuthorize(Policy = "CanViewStockAdjustment")]
        [HttpPost("GetStockAdjustmentList")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetStockAdjustmentListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetStockAdjustmentList(GetStockAdjustmentListQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }



        /// <summary>
        /// This action shares the view policy with the list action above. The single-item query
        /// type decides which adjustment comes back.
        /// </summary>
        [BpAuthorize(Policy = "CanViewStockAdjustment")]
        [HttpPost("GetStockAdjustment")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetStockAdjustmentResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetStockAdjustment(GetStockAdjustmentQuery request)
        {
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }

        /// <summary>
        /// This is a POST like the read endpoints, but it writes stock adjustments. Its success
        /// body is SyncResponseWelroNia rather than a query response, and it needs a separate add
        /// permission.
        /// </summary>
        [BpAuthorize(Policy = "CanAddStockAdjustment")]
        [HttpPost("CreateStockAdjustmentList")]
        [ProducesResponseType(typeof(ApiSuccessResponse<SyncResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> CreateStockAdjustmentList(CreateStockAdjustmentListCommand request)
        {
            // The command takes the same Sender.Send path as the queries. Its handler, not this
            // action, performs the write, and the result goes through TryGetResult like any read.
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }


        /// <summary>
        /// Deletion is also a POST rather than an HTTP DELETE, with the command bound from the
        /// request. Its success body is documented as CommonResponseWelroNia, unlike the
        /// SyncResponseWelroNia of the create action.
        /// </summary>
        [BpAuthorize(Policy = "CanDeleteStockAdjustment")]
        [HttpPost("DeleteStockAdjustment")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponseWelroNia>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> DeleteStockAdjustment(DeleteStockAdjustmentCommand request)
        {
            // This action has no try/catch. A failed delete reaches the client through the
            // handler's response as mapped by TryGetResult, or as an exception leaving the action.
            var response = await Sender.Send((request));
            return TryGetResult(response);
        }
    }
}
