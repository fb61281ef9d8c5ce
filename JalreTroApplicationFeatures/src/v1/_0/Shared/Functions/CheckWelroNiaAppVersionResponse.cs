using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.Shared.Functions;

/// <summary>
/// Payload returned by the licensing service. The JsonProperty names must match its keys, for
/// example currentAPIVersion maps to CurrentWebAPIVersion. RequiredMinWebAPIVersion has no default,
/// so it stays null when the key is absent.
/// </summary>
public class CheckWelroNiaAppVersionResponse
{
    [JsonProperty("currentSystemVersion")]
    public string CurrentSystemVersion { get; set; } = "";

    [JsonProperty("currentAPIVersion")]
    public string CurrentWebAPIVersion { get; set; } = "";

    [JsonProperty("latestSystemVersion")]
    public string LatestSystemVersion { get; set; } = "";

    [JsonProperty("latestSystemDesc")]
    public string LatestSystemDesc { get; set; } = "";

    [JsonProperty("downloadUrl")]
    public string LatestSystemDownloadUrl { get; set; } = "";

    /// <summary>
    /// Used to recommend the user to update
    /// </summary>
    [JsonProperty("isSystemVersionOutdated")]
    public bool IsSystemVersionOutdated { get; set; } = false;


    /// <summary>
    /// Used to block the user from making any transactions. 
    /// All report & dashboard features should be fine to read
    /// </summary>
    [JsonProperty("isAPIVersionOutdated")]
    public bool IsWebAPIVersionOutdated { get; set; } = false;

    /// <summary>
    /// Used to force the user to update, by sending them to OTA update page
    /// </summary>
    [JsonProperty("isForceUpdateRequired")]
    public bool IsForceUpdateRequired { get; set; } = false;

    /// <summary>
    /// For Smart Accounting CheckSysUpdate API, this is the minimum required verion for the web api
    /// </summary>
    [JsonProperty("requiredMinAPIVersion")]
    public string RequiredMinWebAPIVersion { get; set; }
}


/// <summary>
/// Request body for CheckSysUpdate, serialized with these camel-case keys. The SystemType default
/// equals the value the handler sets.
/// </summary>
public class CheckWelroNiaAppVersionRequestLW
{
    [JsonProperty("systemVersion")]
    public string SystemVersion { get; set; } = "";

    [JsonProperty("webAPIVersion")]
    public string WebAPIVersion { get; set; } = "";

    [JsonProperty("systemType")]
    public string SystemType { get; set; } = "SmartWelroNiaApp2.0";


}
