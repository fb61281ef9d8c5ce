using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Login.Queries.CheckGalsaRoLogin;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web.Login
{
    /// <summary>
    /// The login check sits behind the same BpAPIAuthorize attribute as every other controller
    /// here, so whatever that filter requires also applies to api/v1.0/web/Login/CheckGalsaRoLogin.
    /// </summary>
    [Route("api/v1.0/web/[controller]")]
    [BpAPIAuthorize]
    public class LoginController : ApiController
    {
        [ProducesResponseType(typeof(ApiSuccessResponse<CheckGalsaRoLoginResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiErrorResponse), StatusCodes.Status500InternalServerError)]
        [HttpPost("CheckGalsaRoLogin")]
        public async Task<IActionResult> CheckGalsaRoLogin(CheckGalsaRoLoginCommand request)
        {
            Envelope<CheckGalsaRoLoginResponse> response = await Sender.Send(request);
            return TryGetResult(response);
        }
    }
}
