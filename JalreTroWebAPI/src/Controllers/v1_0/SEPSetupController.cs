/*
 * Takes setup, recovery, location and tenant-deletion requests over HTTP and passes each one to a
 * MediatR handler chosen by the request's type. Every action follows the same two steps: await
 * Sender.Send with the bound request, then pass the result to the inherited TryGetResult, which
 * decides the HTTP reply. The actions keep no state of their own, so they can be called in any
 * order.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRecovery;
using JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRegistration;
using JalreTro.Application.Features.v1_0.SEPSetup.Commands.UpdateLocationConfiguration;
using JalreTro.Application.Features.v1_0.SEPSetup.Queries.GetAllLocation;
using JalreTro.Application.Features.v1._0.SEPSetup.Commands.SyncSEPDeleteTenant;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0
{
    /// <summary>
    /// The [controller] token resolves to "SEPSetup", so all four actions sit under
    /// api/v1.0/SEPSetup/ and renaming the class changes every URL. The class-level BpAuthorize
    /// covers each action.
    /// </summary>
    [Route("api/v1.0/[controller]")]
    [BpAuthorize]
    public class SEPSetupController : ApiController
    {
        /// <summary>
        /// This read is a POST like the commands, and only 200 and 500 are declared for response
        /// documentation.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<GetAllLocationResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("GetAllLocation")]
        public async Task<IActionResult> GetAllLocation(GetAllLocationQuery request)
        {
            // The request is sent unchanged to its handler, and TryGetResult shapes the reply.
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// ProducesResponseType entries only describe responses for API metadata and do not limit
        /// what TryGetResult can actually return.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<SEPRegistrationResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("SEPRegistration")]
        public async Task<IActionResult> SEPRegistration(SEPRegistrationCommand request)
        {
            // MediatR picks the handler from the command's runtime type, so SEPRegistrationCommand
            // needs a registered handler or Send throws.
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        [ProducesResponseType(typeof(ApiSuccessResponse<UpdateLocationConfigurationResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("UpdateLocationConfiguration")]
        public async Task<IActionResult> UpdateLocationConfiguration(UpdateLocationConfigurationCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }

        /// <summary>
        /// The HttpPost segment is appended to the class route, which gives
        /// api/v1.0/SEPSetup/SEPRecovery as the full path.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<SEPRecoveryResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("SEPRecovery")]
        public async Task<IActionResult> SEPRecovery(SEPRecoveryCommand request)
        {
            var response = await Sender.Send(request);
            return TryGetResult(response);
        }
        /// <summary>
        /// Each action declares its own 200 payload type, so a new action here should pair its
        /// command with its matching response type.
        /// </summary>
        [ProducesResponseType(typeof(ApiSuccessResponse<SyncSEPDeleteTenantResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        [HttpPost("SyncSEPDeleteTenant")]
        public async Task<IActionResult> SyncSEPDeleteTenant(SyncSEPDeleteTenantCommand request)
        {
            var response = await Sender.Send(request);
            // The result TryGetResult builds from the handler's response is returned as is, so
            // reply shaping lives there and not in this controller.
            return TryGetResult(response);
        }
    }
}
