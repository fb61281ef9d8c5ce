namespace JalreTro.Application.Common.Utilities;

public static class AppGlobal
{
    /// <summary>
    /// Names (lower case) of the databases whose uploaded stock transits are numbered by the
    /// sequence settings; empty unless the host adds a name.
    /// </summary>
    public static List<string> DefaultApplyGenSequenceSettingIDs { get; } = new();
}
