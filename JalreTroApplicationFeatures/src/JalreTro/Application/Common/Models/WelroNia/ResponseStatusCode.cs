namespace JalreTro.Application.Common.Models.WelroNia;

/// <summary>
/// HTTP status codes a WelroNia handler sets on its envelope.
/// </summary>
public enum ResponseStatusCode
{
    Ok = 200
}
