/*
 * Holds the combined location-control verdict for the user.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Queries.GetIsEnabledLocationControl
{
    public class GetIsEnabledLocationControlResponse
    {
        public bool locationControlEnabled { get; set; }
    }
}
