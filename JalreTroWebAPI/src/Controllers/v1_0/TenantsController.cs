/*
 * Exposes tenant lookup, creation, update and deletion over HTTP under api/v1.0/Tenants, with each
 * action gated by its own company policy through the BpHostAuthorize filter. Every action forwards
 * a request object to Sender and passes the returned Envelope to the inherited TryGetResult. The
 * controller keeps no state of its own, so all tenant rules live in the handlers that Sender
 * dispatches to.
 */
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Tenants.Commands.CreateTenant;
using JalreTro.Application.Features.v1_0.Tenants.Commands.DeleteTenant;
using JalreTro.Application.Features.v1_0.Tenants.Commands.UpdateTenant;
using JalreTro.Application.Features.v1_0.Tenants.Queries.GetTenantForEdit;
using JalreTro.Application.Features.v1_0.Tenants.Queries.GetTenants;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;
using Microsoft.AspNetCore.Mvc;

namespace JalreTro.WebAPI.Controllers.v1_0;

/// <summary>
/// Tenant API controller
/// 
/// </summary>
[Route("api/v1.0/[controller]")]
public class TenantsController : ApiController
{
    /// <summary>
    /// Lookups are POST actions that take a whole query object rather than route values, so the
    /// full path is api/v1.0/Tenants/GetTenant.
    /// </summary>
    [BpHostAuthorize(Policy = Policies.CanViewCompany)]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetTenantForEditResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetTenant")]
    public async Task<IActionResult> GetTenant(GetTenantForEditQuery request)
    {
        Envelope<GetTenantForEditResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }

    [BpHostAuthorize(Policy = Policies.CanViewCompany)]
    [ProducesResponseType(typeof(ApiSuccessResponse<GetTenantsResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("GetTenants")]
    public async Task<IActionResult> GetTenants(GetTenantsQuery request)
    {
        Envelope<GetTenantsResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Creation requires CanAddCompany rather than the view policy used by the two lookups. On
    /// success the 200 payload is the handler's CreateTenantResponse.
    /// </summary>
    [BpHostAuthorize(Policy = Policies.CanAddCompany)]
    [ProducesResponseType(typeof(ApiSuccessResponse<CreateTenantResponse>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPost("CreateTenant")]
    public async Task<IActionResult> CreateTenant(CreateTenantCommand request)
    {
        Envelope<CreateTenantResponse> response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// Update and delete return only a string payload inside the envelope, not a tenant object.
    /// </summary>
    [BpHostAuthorize(Policy = Policies.CanEditCompany)]
    [ProducesResponseType(typeof(ApiSuccessResponse<string>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpPut("UpdateTenant")]
    public async Task<IActionResult> UpdateTenant(UpdateTenantCommand request)
    {
        Envelope<string> response = await Sender.Send(request);
        return TryGetResult(response);
    }

    /// <summary>
    /// The action binds only a plain string id, which comes from the query string because the route
    /// template has no placeholder for it. The action then wraps the id into a DeleteTenantCommand
    /// before sending it.
    /// </summary>
    [BpHostAuthorize(Policy = Policies.CanDeleteCompany)]
    [ProducesResponseType(typeof(ApiSuccessResponse<string>), 200)]
    [ProducesResponseType(typeof(ApiErrorResponse), 500)]
    [HttpDelete("DeleteTenant")]
    public async Task<IActionResult> DeleteTenant(string id)
    {
        Envelope<string> response = await Sender.Send(new DeleteTenantCommand { Id = id });
        return TryGetResult(response);
    }
}
