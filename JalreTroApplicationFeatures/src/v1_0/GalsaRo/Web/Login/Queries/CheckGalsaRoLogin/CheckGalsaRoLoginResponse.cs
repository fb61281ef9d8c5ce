/*
 * Response wrapping the user's login details and settings.
 */
using JalreTro.Application.Common.Helpers.GalsaRo.Web;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Login.Queries.CheckGalsaRoLogin
{
    public class CheckGalsaRoLoginResponse
    {
        public UserLogin galsaRoLogin { get; set; }
    }
}
