/*
 * Exposes a single POST endpoint, api/v1.0/web/Stock/GetStocks, that sends a GetStocksCommand
 * through Sender and turns the awaited Envelope into the HTTP result with TryGetResult.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Stock.Queries.GetStocks;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web.Stock
{
    [Route("api/v1.0/web/[controller]")]
    [BpAPIAuthorize]
    public class StockController : ApiController
    {
        /// <summary>
        /// The 200 and 500 response types listed here feed API documentation only and do not change
        /// what TryGetResult returns.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetStocksResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetStocks")]
        public async Task<IActionResult> GetStocks(GetStocksCommand request)
        {
            Envelope<GetStocksResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }
    }
}
