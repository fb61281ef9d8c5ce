namespace JalreTro.Application.Common.Services.EncryptionMethod;

/// <summary>
/// The Triple DES key (24 bytes) and IV (8 bytes) shared with GalsaRo and the e-invoice client,
/// given as Base64 in the environment variables JALRETRO_TRIPLEDES_KEY and JALRETRO_TRIPLEDES_IV.
/// </summary>
public static class EldeNixSecureKey
{
    public static byte[] SmartTripleDesKey() => Read("JALRETRO_TRIPLEDES_KEY", 24);

    public static byte[] SmartTripleDesIV() => Read("JALRETRO_TRIPLEDES_IV", 8);

    private static byte[] Read(string variable, int length)
    {
        var value = Environment.GetEnvironmentVariable(variable);
        if (string.IsNullOrEmpty(value))
            throw new InvalidOperationException($"The environment variable {variable} is not set.");

        var bytes = Convert.FromBase64String(value);
        if (bytes.Length != length)
            throw new InvalidOperationException($"The environment variable {variable} must hold {length} bytes in Base64.");

        return bytes;
    }
}
