using MediatR;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.GetLoginInfo;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.GetSmartEInvoiceRestApiClientInfo;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.GetStateDescription;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.SearchTaxpayerQR;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.SearchTaxpayerTIN;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.ValidateTaxpayerTin;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web.EInvoice
{
    /// <summary>
    /// [controller] resolves to the class name without the Controller suffix, so these actions sit
    /// under api/v1.0/web/EInvoice, and renaming the class changes every URL. The authorization
    /// filter on the class covers every action here, including any added later.
    /// </summary>
    [Route("api/v1.0/web/[controller]")]
    [BpAPIAuthorize]
    public class EInvoiceController : ApiController
    {


        #region GetSmartEInvoiceRestApiClientInfo
        /// <summary>
        /// API endpoint for getting the e-invoice REST API client information.
        /// Handles HTTP POST requests and forwards the query to its handler.
        /// </summary>
        /// <param name="request">The query for the client information</param>
        /// <returns>ActionResult containing the client information</returns>
        [HttpPost("GetSmartEInvoiceRestApiClientInfo")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetSmartEInvoiceRestApiClientInfoResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        public async Task<IActionResult> GetSmartEInvoiceRestApiClientInfo(GetSmartEInvoiceRestApiClientInfoQuery request) 
        {
            // MediatR chooses the handler by the request's type, so the query class alone decides
            // what runs. If no handler is registered for it, Send throws rather than returning an
            // empty envelope.
            var response = await Sender.Send(request);
            // The type argument must be the response type the query was sent for. The
            // ProducesResponseType attributes above only describe the 200 and 500 bodies for
            // Swagger and do not limit what this returns.
            return TryGetResult<GetSmartEInvoiceRestApiClientInfoResponse>(response);
        }
        #endregion GetSmartEInvoiceRestApiClientInfo


        #region GetLoginInfo
        /// <summary>
        /// API endpoint for getting the e-invoice login information.
        /// Handles HTTP POST requests and forwards the query to its handler.
        /// </summary>
        /// <param name="request">The query for the login information</param>
        /// <returns>ActionResult containing the login information</returns>
        [HttpPost("GetLoginInfo")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetLoginInfoResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        public async Task<IActionResult> GetLoginInfo(GetLoginInfoQuery request)
        {
            // Keep this type argument, the query's response type and the 200 ProducesResponseType
            // in step, or the published contract stops matching the body actually sent.
            var response = await Sender.Send(request);
            return TryGetResult<GetLoginInfoResponse>(response);
        }
        #endregion GetLoginInfo


        #region GetStateDescription
        /// <summary>
        /// API endpoint for getting a state description.
        /// Handles HTTP POST requests and forwards the query to its handler.
        /// </summary>
        /// <param name="request">The query for the state description</param>
        /// <returns>ActionResult containing the state description</returns>
        [HttpPost("GetStateDescription")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetStateDescriptionResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        public async Task<IActionResult> GetStateDescription(GetStateDescriptionQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult<GetStateDescriptionResponse>(response);
        }
        #endregion GetStateDescription


        #region ValidateTaxpayerTin
        /// <summary>
        /// API endpoint for validating a taxpayer TIN.
        /// Handles HTTP POST requests and forwards the query to its handler.
        /// </summary>
        /// <param name="request">The query containing the TIN to validate</param>
        /// <returns>ActionResult containing the validation result</returns>
        [HttpPost("ValidateTaxpayerTin")]
        [ProducesResponseType(typeof(ApiSuccessResponse<ValidateTaxpayerTinResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        public async Task<IActionResult> ValidateTaxpayerTin(ValidateTaxpayerTinQuery request)
        {
            // This action does not inspect the TIN. The query goes to MediatR exactly as it was
            // bound, and the validation outcome comes back only inside the envelope.
            var response = await Sender.Send(request);
            return TryGetResult<ValidateTaxpayerTinResponse>(response);
        }
        #endregion ValidateTaxpayerTin


        #region SearchTaxpayerTIN
        /// <summary>
        /// API endpoint for searching a taxpayer by TIN.
        /// Handles HTTP POST requests and forwards the query to its handler.
        /// </summary>
        /// <param name="request">The query containing the search parameters</param>
        /// <returns>ActionResult containing the search result</returns>
        [HttpPost("SearchTaxpayerTIN")]
        [ProducesResponseType(typeof(ApiSuccessResponse<SearchTaxpayerTINResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        public async Task<IActionResult> SearchTaxpayerTIN(SearchTaxpayerTINQuery request)
        {
            // Exceptions thrown by Send are not caught here, so they leave the action instead of
            // being turned into an error envelope by TryGetResult.
            var response = await Sender.Send(request);
            return TryGetResult<SearchTaxpayerTINResponse>(response);
        }
        #endregion SearchTaxpayerTIN


        #region SearchTaxpayerQR
        /// <summary>
        /// API endpoint for searching a taxpayer by QR code.
        /// Handles HTTP POST requests and forwards the query to its handler.
        /// </summary>
        /// <param name="request">The query containing the search parameters</param>
        /// <returns>ActionResult containing the search result</returns>
        [HttpPost("SearchTaxpayerQR")]
        [ProducesResponseType(typeof(ApiSuccessResponse<SearchTaxpayerQRResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        public async Task<IActionResult> SearchTaxpayerQR(SearchTaxpayerQRQuery request)
        {
            var response = await Sender.Send(request);
            return TryGetResult<SearchTaxpayerQRResponse>(response);
        }
        #endregion SearchTaxpayerQR

    }
}
