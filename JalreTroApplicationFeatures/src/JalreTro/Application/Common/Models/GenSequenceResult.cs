namespace JalreTro.Application.Common.Models;

/// <summary>
/// Outcome of numbering a document by its sequence setting: whether a setting was found, the
/// number given, its series and check digit. ResultInt is 0 when numbered, 1 when no setting
/// applies and -1 on failure.
/// </summary>
public class GenSequenceResult
{
    public bool IsSettingFound { get; set; }

    public string DocNo { get; set; } = string.Empty;

    public string DocSeriesNo { get; set; } = string.Empty;

    public string LuhnCheckDigit { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;

    public int ResultInt { get; set; }
}
