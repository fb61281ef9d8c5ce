/*
 * Carries the B2B user ID that the handler found or created.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Commands.GetGalsaRoB2BUser;

public class GetGalsaRoB2BUserResponse
{
    public string userId { get; set; }

}
