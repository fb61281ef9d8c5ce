namespace JalreTro.Application.Common.Models;

/// <summary>
/// Outcome a handler gives its envelope: Failed turns it into a bad request carrying the payload's
/// message.
/// </summary>
public enum SharedResponseStatus
{
    Success,
    Failed
}
