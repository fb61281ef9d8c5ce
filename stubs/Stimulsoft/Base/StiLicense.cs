// Stand-in for the Stimulsoft report renderer, which no registry serves: only the members this project calls.
namespace Stimulsoft.Base;

/// <summary>
/// Holds the licence key the caller sets. The stand-in ships no key and accepts none as valid: every
/// document it writes says it was made without a validated licence.
/// </summary>
public static class StiLicense
{
    public static string? Key { get; set; }
}
