/*
 * Holds the encrypted, serialized location, or null when key fields were missing.
 */
namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetLocationInfo;

public class GetLocationInfoResponse
{
    public string? locationData { get; set; }
}
