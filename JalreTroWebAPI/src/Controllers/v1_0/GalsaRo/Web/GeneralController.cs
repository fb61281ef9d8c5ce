using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetAccountTypes;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetAreas;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetAuthorization;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetCurrencies;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetCustomers;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetGridColumns;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetDocumentRunningNumber;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetEInvoiceStatuses;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetEmailSettings;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetLocations;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetPriceCodes;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetSalesmans;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetStocks;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetTerms;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web;

/// <summary>
/// Handles requests related to Web GeneralController endpoints.
/// </summary>
[Route("api/v1.0/web/[controller]")]
[BpAPIAuthorize]
public class GeneralController : ApiController
{


    /// <summary>
    /// Gets the Terms.
    /// </summary>
    /// <returns>The the Terms.</returns>
    /// <response code="200">List of the Terms.</response>
    /// <response code="500">There is an error in our system.</response>
    [HttpPost("GetTerms")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetTermsResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetTerms(GetTermsQuery request)
    {
        // Each action here follows the same two steps: MediatR hands the bound request to the one
        // handler registered for its type, then TryGetResult builds the HTTP reply from what comes
        // back. The class-level BpAPIAuthorize filter runs before any action, so a request that
        // fails its check never reaches a handler.
        var response = await Sender.Send(request);
        // ProducesResponseType above describes the reply for the Swashbuckle docs; it does not
        // change what TryGetResult returns.
        return TryGetResult(response);
    }


    /// <summary>
    /// Gets the Currencies.
    /// </summary>
    /// <returns>The the Currencies.</returns>
    /// <response code="200">List of the Currencies.</response>
    /// <response code="500">There is an error in our system.</response>
    [HttpPost("GetCurrencies")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetCurrenciesResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetCurrencies(GetCurrenciesQuery request)
    {
        // The URL joins the class route with the action template, for example
        // api/v1.0/web/General/GetCurrencies. Renaming the method leaves the URL as it is.
        // Changing the template string or the POST verb needs the web client changed at the same
        // time.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }


    /// <summary>
    /// Gets the PriceCodes.
    /// </summary>
    /// <returns>The the PriceCodes.</returns>
    /// <response code="200">List of the PriceCodes.</response>
    /// <response code="500">There is an error in our system.</response>
    [HttpPost("GetPriceCodes")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetPriceCodesResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetPriceCodes(GetPriceCodesQuery request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }





    /// <summary>
    /// Gets the Locations.
    /// </summary>
    /// <returns>The the Locations.</returns>
    /// <response code="200">List of the Locations.</response>
    /// <response code="500">There is an error in our system.</response>
    [HttpPost("GetLocations")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetLocationsResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetLocations(GetLocationsQuery request)
    {
        // Send throws when no handler is registered for the query type, so a new lookup needs its
        // query and handler added along with the action, not just the action.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }



    /// <summary>
    /// Gets the Salesmans.
    /// </summary>
    /// <returns>The the Salesmans.</returns>
    /// <response code="200">List of the Salesmans.</response>
    /// <response code="500">There is an error in our system.</response>
    [HttpPost("GetSalesmans")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetSalesmansResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetSalesmans(GetSalesmansQuery request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }




    /// <summary>
    /// Gets the Areas.
    /// </summary>
    /// <returns>The the Areas.</returns>
    /// <response code="200">List of the Areas.</response>
    /// <response code="500">There is an error in our system.</response>
    [HttpPost("GetAreas")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetAreasResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetAreas(GetAreasQuery request)
    {
        // The controller makes no checks on the request's fields; they reach the handler exactly
        // as bound, including empty or missing values.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Gets the EInvoiceStatuses.
    /// </summary>
    /// <returns>The the EInvoiceStatuses.</returns>
    /// <response code="200">List of the EInvoiceStatuses.</response>
    /// <response code="500">There is an error in our system.</response>
    [HttpPost("GetEInvoiceStatuses")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetEInvoiceStatusesResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetEInvoiceStatuses(GetEInvoiceStatusesQuery request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Gets the Customers.
    /// </summary>
    /// <returns>The the Customers.</returns>
    /// <response code="200">List of the Customers.</response>
    /// <response code="500">There is an error in our system.</response>
    [HttpPost("GetCustomers")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetCustomersResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetCustomers(GetCustomersQuery request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Gets the Stocks.
    /// </summary>
    /// <returns>The the Stocks.</returns>
    /// <response code="200">List of the Stocks.</response>
    /// <response code="500">There is an error in our system.</response>
    [HttpPost("GetStocks")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetStocksResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetStocks(GetStocksQuery request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }
    /// <summary>
    /// Gets the Authorization.
    /// </summary>
    /// <returns>The the Authorization.</returns>
    /// <response code="200">List of the Authorization.</response>
    /// <response code="500">There is an error in our system.</response>
    [HttpPost("GetAuthorization")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetAuthorizationResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetAuthorization(GetAuthorizationQuery request)
    {
        // This sits behind the same filter as the data lookups, so a caller must pass that check
        // before it can ask for its permissions.
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Gets the AccountTypes.
    /// </summary>
    /// <returns>The the AccountTypes.</returns>
    /// <response code="200">List of the AccountTypes.</response>
    /// <response code="500">There is an error in our system.</response>
    [HttpPost("GetAccountTypes")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetAccountTypesResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetAccountTypes(GetAccountTypesQuery request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Gets the EmailSettings.
    /// </summary>
    /// <returns>The the EmailSettings.</returns>
    /// <response code="200">List of the EmailSetting.</response>
    /// <response code="500">There is an error in our system.</response>
    [HttpPost("GetEmailSettings")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetEmailSettingsResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetEmailSettings(GetEmailSettingsQuery request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Gets the document running number.
    /// </summary>
    /// <response code="500">There is an error in our system.</response>
    [HttpPost("GetDocumentRunningNumber")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetDocumentRunningNumberResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetDocumentRunningNumber(GetDocumentRunningNumberQuery request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }

    [HttpPost("GetGridColumns")]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetGridColumnsResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetGridColumns(GetGridColumnsQuery request)
    {
        var response = await Sender.Send(request);
        return TryGetResult(response);
    }



}
