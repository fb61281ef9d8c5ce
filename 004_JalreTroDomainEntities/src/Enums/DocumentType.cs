namespace JalreTro.Domain.Enums;

/// <summary>
/// Codes of the WelroNia document kinds a request names as text.
/// </summary>
public static class DocumentType
{
    /// <summary>Stock take.</summary>
    public const string STK = "STK";

    /// <summary>Stock take cycle.</summary>
    public const string STKCYC = "STKCYC";
}
