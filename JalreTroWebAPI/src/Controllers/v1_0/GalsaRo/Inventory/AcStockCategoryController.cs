/*
 * Exposes a POST endpoint at api/v1.0/AcStockCategory/GetById that takes a
 * GetById_AcStockCategory_Query, sends it through Sender and returns whatever TryGetResult makes
 * of the reply.
 */
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Features.v1_0.GalsaRo.Inventory.AcStockCategory.Queries;
using JalreTro.Application.Features.v1_0.Einvoice.Queries.GetEinvoiceValidation;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Inventory {
  [Route("api/v1.0/[controller]")]
  [BpAPIAuthorize]
  public class AcStockCategoryController : ApiController {
    [ProducesResponseType(typeof(ApiSuccessResponse<GetEinvoiceValidationResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("GetById")]
    public async Task<IActionResult> GetById(GetById_AcStockCategory_Query request) {
      // The awaited reply goes unchanged to TryGetResult, which produces the IActionResult
      // returned to the caller.
      var response = await Sender.Send(request);
      return TryGetResult(response);
    }
  }
}
