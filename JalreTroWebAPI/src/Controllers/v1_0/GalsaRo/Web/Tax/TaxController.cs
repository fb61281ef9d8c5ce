/*
 * Publishes six tax lookup endpoints as POST actions under api/v1.0/web/Tax. Each action follows
 * the same two steps: it awaits Sender.Send with the model-bound query, then lets the base
 * controller's TryGetResult map the Envelope to an IActionResult. The controller holds no state,
 * so the actions are independent and can be called in any order. Nothing in this class checks or
 * changes a query or its result.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetEffectiveTaxInfoByTaxID;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetRefreshedDefaultTaxInfo;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxAccountInfoByTaxIDCompany;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxCodesBySelectionMethod;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxInfoByTaxID;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxInfoToSet;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web.Tax
{
    /// <summary>
    /// Replacing [controller] with "Tax" gives, for example, api/v1.0/web/Tax/GetTaxInfoByTaxID for
    /// the first action, and BpAPIAuthorize on the class applies to all six.
    /// </summary>
    [Route("api/v1.0/web/[controller]")]
    [BpAPIAuthorize]
    public class TaxController : ApiController
    {
        /// <summary>
        /// ProducesResponseType only documents the 200 and 500 shapes and does not constrain what
        /// TryGetResult actually returns.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetTaxInfoByTaxIDResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetTaxInfoByTaxID")]
        public async Task<IActionResult> GetTaxInfoByTaxID(GetTaxInfoByTaxIDQuery request)
        {
            // The Envelope type argument must match the response type that MediatR's Send yields
            // for GetTaxInfoByTaxIDQuery, or this assignment would not compile.
            Envelope<GetTaxInfoByTaxIDResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }


        [ProducesResponseType(typeof(ApiSuccessResponse<GetEffectiveTaxInfoByTaxIDResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetEffectiveTaxInfoByTaxID")]
        public async Task<IActionResult> GetEffectiveTaxInfoByTaxID(GetEffectiveTaxInfoByTaxIDQuery request)
        {
            Envelope<GetEffectiveTaxInfoByTaxIDResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }


        /// <summary>
        /// The route segment is fixed by this template, so the URL ends in
        /// GetTaxAccountInfoByTaxIDCompany, and renaming the method alone would leave the URL
        /// unchanged.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetTaxAccountInfoByTaxIDCompanyResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetTaxAccountInfoByTaxIDCompany")]
        public async Task<IActionResult> GetTaxAccountInfoByTaxIDCompany(GetTaxAccountInfoByTaxIDCompanyQuery request)
        {
            Envelope<GetTaxAccountInfoByTaxIDCompanyResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }


        [ProducesResponseType(typeof(ApiSuccessResponse<GetRefreshedDefaultTaxInfoResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetRefreshedDefaultTaxInfo")]
        public async Task<IActionResult> GetRefreshedDefaultTaxInfo(GetRefreshedDefaultTaxInfoQuery request)
        {
            Envelope<GetRefreshedDefaultTaxInfoResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }


        [ProducesResponseType(typeof(ApiSuccessResponse<GetTaxInfoToSetResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetTaxInfoToSet")]
        public async Task<IActionResult> GetTaxInfoToSet(GetTaxInfoToSetQuery request)
        {
            Envelope<GetTaxInfoToSetResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }


        /// <summary>
        /// Like the others, this action adds no defaults or checks, so whatever selection method
        /// the posted query carries reaches Send exactly as it was bound.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetTaxCodesBySelectionMethodResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetTaxCodesBySelectionMethod")]
        public async Task<IActionResult> GetTaxCodesBySelectionMethod(GetTaxCodesBySelectionMethodQuery request)
        {
            Envelope<GetTaxCodesBySelectionMethodResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }


    }
}
