namespace JalreTro.Application.Common.Utilities;

public static class Constants
{
    /// <summary>
    /// The value a request carries where it has none to give (no terminal, for example).
    /// </summary>
    public const string CONST_NA = "NA";

    /// <summary>
    /// An empty JSON array.
    /// </summary>
    public const string CONST_SYMBOL_ARRAY = "[]";

    /// <summary>
    /// The status a new master starts with: 0, a document the terminal completed that the sync has
    /// not posted yet.
    /// </summary>
    public const int CONST_NEW = 0;
}
