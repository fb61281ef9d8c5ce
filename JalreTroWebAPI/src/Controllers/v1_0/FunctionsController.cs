/*
 * Exposes shared system functions, such as token and connection checks, name and version lookups,
 * update steps, settings and list queries, as thin actions under api/v1.0/Functions. Each action
 * takes a request object, or builds a new query itself, hands it to Sender and converts the
 * returned Envelope with TryGetResult, both inherited from ApiController, so the actions add no
 * logic of their own beyond dispatch. The class demands authorization, but most actions opt out
 * with AllowAnonymous; only UpdateSystemSetting and GetGalsaRoUserList keep the requirement. The
 * class declares no fields, so nothing is shared between calls.
 */
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckUpdate;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckVersion;
using JalreTro.Application.Features.v1_0.Shared.Functions.GetAccessToken;
using JalreTro.Application.Features.v1_0.Shared.Functions.GetAccessWebToken;
using JalreTro.Application.Features.v1_0.Shared.Functions.GetCompanyProfile;
using JalreTro.Application.Features.v1_0.Shared.Functions.GetInstanceName;
using JalreTro.Application.Features.v1_0.Shared.Functions.GetDatabaseName;
using JalreTro.Application.Features.v1_0.Shared.Functions.GetSystemVersion;
using JalreTro.Application.Features.v1_0.Shared.Functions.TestConnection;
using JalreTro.Application.Features.v1_0.Shared.Functions.UpdateScript;
using JalreTro.Application.Features.v1_0.Shared.Functions.UpdateSystemSetting;
using JalreTro.WebAPI.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Features.v1._0.Shared.Functions;
using System.Threading.Tasks;

namespace JalreTro.WebAPI.Controllers.v1_0;

/// <summary>
/// Each action's URL is this prefix plus the template on its verb attribute, mostly nameof the
/// method, e.g. POST api/v1.0/Functions/GetAccessToken, so renaming such a method changes its URL.
/// </summary>
[Route("api/v1.0/[controller]")]
[Authorize]
public class FunctionsController : ApiController
{
    /// <summary>
    /// These attributes only describe the 200 and 500 bodies for API metadata such as OpenAPI; they
    /// do not force the action to return either status.
    /// </summary>
    [ProducesResponseType(typeof(ApiSuccessResponse<GetAccessTokenResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost(nameof(GetAccessToken))]
    [AllowAnonymous]
    public async Task<IActionResult> GetAccessToken(GetAccessTokenQuery request)
    {
        // The bound request goes to Sender unchanged; whatever handles GetAccessTokenQuery
        // produces the Envelope, and TryGetResult alone decides which HTTP result the caller sees.
        Envelope<GetAccessTokenResponse> response = await Sender.Send(request);

        return TryGetResult(response);
    }

    [ProducesResponseType(typeof(ApiSuccessResponse<GetAccessWebTokenResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost(nameof(GetAccessWebToken))]
    [AllowAnonymous]
    public async Task<IActionResult> GetAccessWebToken(GetAccessWebTokenQuery request)
    {
        Envelope<GetAccessWebTokenResponse> response = await Sender.Send(request);
        
        return TryGetResult(response);
    }

    [ProducesResponseType(typeof(ApiSuccessResponse<TestConnectionResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost(nameof(TestConnection))]
    [AllowAnonymous]
    public async Task<IActionResult> TestConnection(TestConnectionCommand request)
    {
        Envelope<TestConnectionResponse> response = await Sender.Send(request);

        return TryGetResult(response);
    }
        /// <summary>
        /// These attributes decorate GetInstanceName below; their extra indentation has no effect
        /// on which action they apply to.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetInstanceNameResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost(nameof(GetInstanceName))]
    [AllowAnonymous]
    public async Task<IActionResult> GetInstanceName(GetInstanceNameQuery request)
    {
        Envelope<GetInstanceNameResponse> response = await Sender.Send(request);

        return TryGetResult(response);
    }


    [ProducesResponseType(typeof(ApiSuccessResponse<GetSystemVersionResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost(nameof(GetSystemVersion))]
    [AllowAnonymous]
    public async Task<IActionResult> GetSystemVersion(GetSystemVersionQuery request)
    {
        Envelope<GetSystemVersionResponse> response = await Sender.Send(request);

        return TryGetResult(response);
    }

    [ProducesResponseType(typeof(ApiSuccessResponse<GetDatabaseNameResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost(nameof(GetDatabaseName))]
    [AllowAnonymous]
    public async Task<IActionResult> GetDatabaseName(GetDatabaseNameQuery request)
    {
        Envelope<GetDatabaseNameResponse> response = await Sender.Send(request);

        return TryGetResult(response);
    }

    [ProducesResponseType(typeof(ApiSuccessResponse<CheckUpdateResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost(nameof(CheckUpdate))]
    [AllowAnonymous]
    public async Task<IActionResult> CheckUpdate(CheckUpdateCommand request)
    {
        Envelope<CheckUpdateResponse> response = await Sender.Send(request);

        return TryGetResult(response);
    }

    [ProducesResponseType(typeof(ApiSuccessResponse<UpdateScriptResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost(nameof(UpdateScript))]
    [AllowAnonymous]
    public async Task<IActionResult> UpdateScript(UpdateScriptCommand request)
    {
        // As with the queries, the command is passed through untouched, so what it changes is
        // decided entirely by its handler.
        Envelope<UpdateScriptResponse> response = await Sender.Send(request);

        return TryGetResult(response);
    }

    [ProducesResponseType(typeof(ApiSuccessResponse<UpdateSystemSettingResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost(nameof(UpdateSystemSetting))]
    public async Task<IActionResult> UpdateSystemSetting(UpdateSystemSettingCommand request)
    {
        Envelope<UpdateSystemSettingResponse> response = await Sender.Send(request);

        return TryGetResult(response);
    }

    [ProducesResponseType(typeof(ApiSuccessResponse<CheckVersionResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost(nameof(CheckVersion))]
    [AllowAnonymous]
    public async Task<IActionResult> CheckVersion(CheckVersionCommand request)
    {
        Envelope<CheckVersionResponse> response = await Sender.Send(request);

        return TryGetResult(response);
    }

    [ProducesResponseType(typeof(ApiSuccessResponse<GetCompanyProfileResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost(nameof(GetCompanyProfile))]
    [AllowAnonymous]
    public async Task<IActionResult> GetCompanyProfile(GetCompanyProfileQuery request)
    {
        Envelope<GetCompanyProfileResponse> response = await Sender.Send(request);

        return TryGetResult(response);
    }

    [ProducesResponseType(typeof(ApiSuccessResponse<GetERPCompanyProfileListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpGet(nameof(GetERPCompanyProfileList))]
    [AllowAnonymous]
    public async Task<IActionResult> GetERPCompanyProfileList()
    {
        // A freshly constructed query is sent on every call, so no request data is copied into it
        // and each call sends the same query.
        Envelope<GetERPCompanyProfileListResponse> response = await Sender.Send(new GetERPCompanyProfileListQuery());
        return TryGetResult(response);
    }

    [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoUserListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpGet(nameof(GetGalsaRoUserList))]
    public async Task<IActionResult> GetGalsaRoUserList()
    {
        Envelope<GetGalsaRoUserListResponse> response = await Sender.Send(new GetGalsaRoUserListQuery());
        return TryGetResult(response);
    }

    [ProducesResponseType(typeof(ApiSuccessResponse<GetWelroNiaConnectionListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpGet(nameof(GetWelroNiaConnectionList))]
    [AllowAnonymous]
    public async Task<IActionResult> GetWelroNiaConnectionList()
    {
        Envelope<GetWelroNiaConnectionListResponse> response = await Sender.Send(new GetWelroNiaConnectionListQuery());

        return TryGetResult(response);
    }

    /// <summary>
    /// Declares the same response type as the parameterless GET above, because both actions send
    /// GetWelroNiaConnectionListQuery.
    /// </summary>
    [ProducesResponseType(typeof(ApiSuccessResponse<GetWelroNiaConnectionListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost("GetWelroNiaConnectionFilterList")]
    [AllowAnonymous]
    public async Task<IActionResult> GetWelroNiaConnectionList(GetWelroNiaConnectionListQuery request)
    {
        Envelope<GetWelroNiaConnectionListResponse> response = await Sender.Send(request);

        return TryGetResult(response);
    }

    [ProducesResponseType(typeof(ApiSuccessResponse<GetWelroNiaAppVersionListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost(nameof(GetWelroNiaAppVersionList))]
    [AllowAnonymous]
    public async Task<IActionResult> GetWelroNiaAppVersionList(GetWelroNiaAppVersionListQuery request)
    {
        Envelope<GetWelroNiaAppVersionListResponse> response = await Sender.Send(request);

        return TryGetResult(response);
    }

    [ProducesResponseType(typeof(ApiSuccessResponse<GetWelroNiaAppLatestVersionResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost(nameof(GetWelroNiaAppLatestVersion))]
    [AllowAnonymous]
    public async Task<IActionResult> GetWelroNiaAppLatestVersion(GetWelroNiaAppLatestVersionQuery request)
    {
        Envelope<GetWelroNiaAppLatestVersionResponse> response = await Sender.Send(request);

        return TryGetResult(response);
    }

    [ProducesResponseType(typeof(ApiSuccessResponse<CheckWelroNiaAppVersionResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
    [HttpPost(nameof(CheckWelroNiaAppVersion))]
    [AllowAnonymous]
    public async Task<IActionResult> CheckWelroNiaAppVersion(CheckWelroNiaAppVersionCommand request)
    {
        Envelope<CheckWelroNiaAppVersionResponse> response = await Sender.Send(request);

        return TryGetResult(response);
    }
}
