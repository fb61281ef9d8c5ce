/*
 * Exposes HTTP POST endpoints that pass each request object to MediatR and turn the handler's
 * reply into an HTTP result. Every action takes the same two steps: Sender.Send dispatches the
 * query or command to the handler registered for its type, then the reply is returned, through
 * TryGetResult in all but GetStockList. The actions keep no state of their own. Access is set per
 * action by BpAuthorize, with setup reads, adds, edits and deletes each tied to their own policy.
 * Reads and writes are both posted, so the route template and the policy are what tell them apart,
 * not the HTTP verb.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1._0.WelroNia.Inventory;
using JalreTro.Application.Features.v1._0.WelroNia.Setup;
using JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;
using JalreTro.WebAPI.Extensions;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0
{
    /// <summary>
    /// The [controller] token becomes the class name without its Controller suffix, so each route
    /// here is api/v1.0/WelroNia/&lt;action&gt;, for example api/v1.0/WelroNia/GetSysDocNo.
    /// Renaming the class changes every URL.
    /// </summary>
    [Route("api/v1.0/[controller]")]
    public partial class WelroNiaController : ApiController
    {

        #region Inventory
        /// <summary>
        /// GetStockList names no policy, so it asks for no WelroNia setup permission. It declares
        /// no 200 response type, so generated API descriptions show only the 500 error shape for
        /// it.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetStockList")]
        public async Task<IActionResult> GetStockList(GetStockListQuery request)
        {
            // Send picks the handler by the runtime type of the request, so GetStockListQuery and
            // its handler have to stay paired for this action to work.
            var response = await Sender.Send(request);
            // The reply goes out in a 200 as it stands, skipping TryGetResult, so whatever that
            // helper does with the other actions' replies does not happen here.
            return Ok(response);
        }
        #endregion inventory

        #region appsetting
        /// <summary>
        /// Every setup read in this region asks for CanViewWelroNiaSetup. Writes ask for the Add,
        /// Edit or Delete policy according to the kind of change.
        /// </summary>
        [BpAuthorize(Policy = "CanViewWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetSysSetupResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetSysSetup")]
        public async Task<IActionResult> GetSysSetup(GetSysSetupQuery request)
        {
            // This read calls TryGetResult without a type argument, unlike the setup reads below,
            // which name their response type.
            var response = await Sender.Send(request);
            return this.TryGetResult(response);
        }

        /// <summary>
        /// The policy is named by a string literal, so it must be spelled exactly as the registered
        /// policy; the compiler does not catch a mismatch.
        /// </summary>
        [BpAuthorize(Policy = "CanViewWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetSysSetupListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetSysSetupList")]
        public async Task<IActionResult> GetSysSetupList(GetSysSetupListQuery request)
        {
            var response = await Sender.Send(request);
            // The type argument here is the list response type, matching the ApiSuccessResponse
            // type declared for status 200 above.
            return this.TryGetResult<GetSysSetupListResponse>(response);
        }

        /// <summary>
        /// The single document number read and the list read share the View policy, so a caller
        /// allowed to see one may see the other.
        /// </summary>
        [BpAuthorize(Policy = "CanViewWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetSysDocNoResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetSysDocNo")]
        public async Task<IActionResult> GetSysDocNo(GetSysDocNoQuery request)
        {
            var response = await Sender.Send(request);
            return this.TryGetResult<GetSysDocNoResponse>(response);
        }
        
        /// <summary>
        /// This returns the whole document number list under the same View policy as the single
        /// read, with its own list response type.
        /// </summary>
        [BpAuthorize(Policy = "CanViewWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetSysDocNoListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetSysDocNoList")]
        public async Task<IActionResult> GetSysDocNoList(GetSysDocNoListQuery request)
        {
            var response = await Sender.Send(request);
            return this.TryGetResult<GetSysDocNoListResponse>(response);
        }

        /// <summary>
        /// The barcode scan rule reads follow the same single-and-list pattern as document numbers,
        /// under the same View policy.
        /// </summary>
        [BpAuthorize(Policy = "CanViewWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetSysBarcodeScanRuleResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetSysBarcodeScanRule")]
        public async Task<IActionResult> GetSysBarcodeScanRule(GetSysBarcodeScanRuleQuery request)
        {
            var response = await Sender.Send(request);
            return this.TryGetResult<GetSysBarcodeScanRuleResponse>(response);
        }

        [BpAuthorize(Policy = "CanViewWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetSysBarcodeScanRuleListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetSysBarcodeScanRuleList")]
        public async Task<IActionResult> GetSysBarcodeScanRuleList(GetSysBarcodeScanRuleListQuery request)
        {
            var response = await Sender.Send(request);
            return this.TryGetResult<GetSysBarcodeScanRuleListResponse>(response);
        }

        [BpAuthorize(Policy = "CanViewWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetSysSettingsByConnectionQuery>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetSysSettingsByConnection")]
        public async Task<IActionResult> GetSysSettingsByConnection(GetSysSettingsByConnectionQuery request)
        {
            var response = await Sender.Send(request);
            // Both settings reads, by connection or not, pass GetSysSettingsResponse to
            // TryGetResult, so callers get the same payload shape from either one.
            return this.TryGetResult<GetSysSettingsResponse>(response);
        }

        /// <summary>
        /// The plain settings read differs from the by-connection read only in its query type. The
        /// handler chosen for GetSysSettingsQuery decides what it looks up.
        /// </summary>
        [BpAuthorize(Policy = "CanViewWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetSysSettingsQuery>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetSysSettings")]
        public async Task<IActionResult> GetSysSettings(GetSysSettingsQuery request)
        {
            var response = await Sender.Send(request);
            return this.TryGetResult<GetSysSettingsResponse>(response);
        }

        /// <summary>
        /// The settings list read also sits under CanViewWelroNiaSetup, so every read in this
        /// region needs the same single permission.
        /// </summary>
        [BpAuthorize(Policy = "CanViewWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetSysSettingsListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetSysSettingsList")]
        public async Task<IActionResult> GetSysSettingsList(GetSysSettingsListQuery request)
        {
            var response = await Sender.Send(request);
            return this.TryGetResult<GetSysSettingsListResponse>(response);
        }

        //Create
        [BpAuthorize(Policy = "CanAddWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("CreateSysSetup")]
        public async Task<IActionResult> CreateSysSetup(CreateSysSetupCommand request)
        {
            // This is the only action under CanAddWelroNiaSetup. Document numbers and barcode scan
            // rules are added or changed through the Modify actions, which need the Edit policy.
            var response = await Sender.Send(request);
            // Like every write in this region, the result goes through TryGetResult without a type
            // argument, and the declared success payload is CommonResponse.
            return this.TryGetResult(response);
        }

        /// <summary>
        /// The route segment comes from the HttpPost template, so clients call ModifySysDocNo
        /// whatever the C# method is named. Renaming the method changes no URL.
        /// </summary>
        [BpAuthorize(Policy = "CanEditWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("ModifySysDocNo")]
        public async Task<IActionResult> CreateSysDocNo(ModifySysDocNoCommand request)
        {
            var response = await Sender.Send(request);
            return this.TryGetResult(response);
        }

        /// <summary>
        /// Barcode scan rules follow the same pattern as document numbers: one Edit-guarded action
        /// for changes and a separate Delete-guarded action for removal.
        /// </summary>
        [BpAuthorize(Policy = "CanEditWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("ModifySysBarcodeScanRule")]
        public async Task<IActionResult> ModifySysBarcodeScanRule(ModifySysBarcodeScanRuleCommand request)
        {
            var response = await Sender.Send(request);
            return this.TryGetResult(response);
        }

        //Delete
        [BpAuthorize(Policy = "CanDeleteWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("DeleteSysSetup")]
        public async Task<IActionResult> DeleteDBConnection(DeleteSysSetupCommand request)
        {
            // Clients reach this action through the DeleteSysSetup template. The method name plays
            // no part in routing or in the policy check.
            var response = await Sender.Send(request);
            return this.TryGetResult(response);
        }
        
        /// <summary>
        /// Deletes need the Delete policy, which is separate from Edit, so a caller allowed to
        /// modify document numbers may still be refused here.
        /// </summary>
        [BpAuthorize(Policy = "CanDeleteWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("DeleteSysDocNo")]
        public async Task<IActionResult> DeleteSysDocNo(DeleteSysDocNoCommand request)
        {
            var response = await Sender.Send(request);
            return this.TryGetResult(response);
        }

        /// <summary>
        /// A scan rule removal is sent as its own command type, so its handler is separate from the
        /// one for ModifySysBarcodeScanRuleCommand.
        /// </summary>
        [BpAuthorize(Policy = "CanDeleteWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("DeleteSysBarcodeScanRule")]
        public async Task<IActionResult> DeleteSysBarcodeScanRule(DeleteSysBarcodeScanRuleCommand request)
        {
            var response = await Sender.Send(request);
            return this.TryGetResult(response);
        }
        
        //Update
        [BpAuthorize(Policy = "CanEditWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("UpdateSysSetup")]
        public async Task<IActionResult> UpdateSysSetup(UpdateSysSetupCommand request)
        {
            // Updating an existing setup is guarded by Edit, not Add, so the Add policy covers
            // creation alone.
            var response = await Sender.Send(request);
            return this.TryGetResult(response);
        }

        [BpAuthorize(Policy = "CanEditWelroNiaSetup")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CommonResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("UpdateSysSettings")]
        public async Task<IActionResult> UpdateSysSettings(UpdateSysSettingsCommand request)
        {
            // Settings are written through this update action and read through the settings reads
            // above. All of them sit on the same route prefix.
            var response = await Sender.Send(request);
            return this.TryGetResult(response);
        }
        #endregion appsetting
        
        #region data
        /// <summary>
        /// The company, location and customer lists from the linked database carry BpAuthorize
        /// without a policy. Unlike the setup reads, they need no WelroNia setup permission.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoCompanyListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetGalsaRoCompanyList")]
        public async Task<IActionResult> GetGalsaRoCompanyList(GetGalsaRoCompanyListQuery request)
        {
            // These lists go through TryGetResult without a type argument, like the writes, while
            // most setup reads name theirs.
            var response = await Sender.Send(request);
            return this.TryGetResult(response);
        }

        /// <summary>
        /// Location lists carry the same policy-free guard as company lists, so any caller that
        /// BpAuthorize admits without a policy can list locations.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoLocationListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetGalsaRoLocationList")]
        public async Task<IActionResult> GetGalsaRoLocationList(GetGalsaRoLocationListQuery request)
        {
            // The location query object is passed to Send unchanged, so any filtering is up to its
            // handler and not this action.
            var response = await Sender.Send(request);
            return this.TryGetResult(response);
        }

        /// <summary>
        /// The customer list is the last policy-free read; changing its guard to a setup policy
        /// would lock out callers who hold no WelroNia setup permission.
        /// </summary>
        [BpAuthorize]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetGalsaRoCustomerListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("GetGalsaRoCustomerList")]
        public async Task<IActionResult> GetGalsaRoCustomerList(GetGalsaRoCustomerListQuery request)
        {
            var response = await Sender.Send(request);
            // As with the other lists, the HTTP result is whatever TryGetResult builds from the
            // handler's reply.
            return this.TryGetResult(response);
        }
        #endregion data
    }
}
