namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetGalsaroConfigs
{
    /// <summary>
    /// One ERP connection with its database name and the program version.
    /// </summary>
    public class GalsaroConfigItem
    {
        public string ConfigID { get; set; }
        public string? ConfigDesc { get; set; }
        public string? DatabaseName { get; set; }
        public string? Version { get; set; }
        public bool IsUpdatedLatestVersion { get; set; }
    }
}
