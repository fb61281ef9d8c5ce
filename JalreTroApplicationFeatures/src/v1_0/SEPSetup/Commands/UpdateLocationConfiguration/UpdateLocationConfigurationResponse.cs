/*
 * Holds an optional text message returned from a location configuration update.
 */
namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.UpdateLocationConfiguration;

public class UpdateLocationConfigurationResponse
{
    public string? message { get; set; }
}
