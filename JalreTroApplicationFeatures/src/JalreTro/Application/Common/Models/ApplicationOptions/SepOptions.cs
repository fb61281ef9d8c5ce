namespace JalreTro.Application.Common.Models.ApplicationOptions;

/// <summary>
/// Configuration section "SepOptions": the SEP portal's API and submit-platform addresses, live
/// and sandbox.
/// </summary>
public class SepOptions
{
    public string SEPBaseApiUrl { get; set; }

    public string SEPBaseApiUrlSandbox { get; set; }

    public string SEPSubmitPlatformUrl { get; set; }

    public string SEPSubmitPlatformUrlSandbox { get; set; }
}
