namespace JalreTro.Application.Features.v1_0.Shared.Functions.CheckVersion
{
    public class CheckVersionResponse
    {
        /// <summary>
        /// All three stay null when no TellaNex system row is found.
        /// </summary>
        public string currentAppVersion { get; set; }
        public string currentDbVersion { get; set; }
        public string versionStatus { get; set; }
    }
}
