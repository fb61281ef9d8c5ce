/*
 * Result of the FTP version check; a version field stays null when its lookup is not reached.
 */
namespace JalreTro.Application.Features.v1_0.Shared.Functions.CheckUpdate
{
    public class CheckUpdateResponse
    {
        public string latestUpdateVersion { get; set; }
        public string latestUpgradeVersion { get; set; }
        public string? message { get; set; }
    }
}
