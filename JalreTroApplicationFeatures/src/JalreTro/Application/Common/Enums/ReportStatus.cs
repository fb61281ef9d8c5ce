namespace JalreTro.Application.Common.Enums;

/// <summary>
/// Starts at 1, so an uninitialised status (0) matches no member.
/// </summary>
public enum ReportStatus
{
    Pending = 1,    // In Queue
    InProgress = 2, // Processing
    Completed = 3,  // Done
    Failed = 4,      // Error
    NotFound = 5
}
