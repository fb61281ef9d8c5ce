/*
 * JSON shapes for the latest-version exchange: the request body posted to the license API, the
 * response wrapper, and the release record VersionModel, all mapped to camelCase names through
 * JsonProperty.
 */
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.Shared.Functions
{
    public class GetWelroNiaAppLatestVersionResponse
    {
        [JsonProperty("latestVersion")]
        public VersionModel? LatestVersion { get; set; }
    }
    public class GetWelroNiaAppLatestVersionRequestLW
    {
        [JsonProperty("systemVersion")]
        public string SystemVersion { get; set; } = "";

        [JsonProperty("systemType")]
        public string SystemType { get; set; } = "SmartWelroNiaApp2.0";
    }
    public class VersionModel
    {
        /// <summary>
        /// When null, both handlers use the local system version instead, which keeps the status at
        /// most optional.
        /// </summary>
        [JsonProperty("minAPIVersion")]
        public string? MinAPIVersion { get; set; }

        [JsonProperty("systemUpdateLogId")]
        public string SystemUpdateLogId { get; set; } = "";

        [JsonProperty("systemVersion")]
        public string SystemVersion { get; set; } = "";

        [JsonProperty("systemType")]
        public string SystemType { get; set; } = "";

        [JsonProperty("systemDesc")]
        public string SystemDesc { get; set; } = "";

        [JsonProperty("websiteUrl")]
        public string WebsiteUrl { get; set; } = "";

        [JsonProperty("isMinVersion")]
        public bool IsMinVersion { get; set; } = false;

        // 0 - latest, 1 - optional, 2 - need update, -1 beyond version(something wrong)
        [JsonProperty("versionStatus")]
        public int VersionStatus { get; set; } = 0;

    }
}
