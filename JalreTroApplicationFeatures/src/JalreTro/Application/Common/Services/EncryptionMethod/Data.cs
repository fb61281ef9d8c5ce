using System.Text;

namespace JalreTro.Application.Common.Services.EncryptionMethod;

/// <summary>
/// Bytes to encrypt, decrypt or use as a key, readable as UTF-8 text or Base64.
/// </summary>
public class Data
{
    public Data()
    {
        Bytes = Array.Empty<byte>();
    }

    public Data(string text)
    {
        Bytes = Encoding.UTF8.GetBytes(text);
    }

    public Data(byte[] bytes)
    {
        Bytes = bytes;
    }

    public byte[] Bytes { get; set; }

    public string Base64
    {
        get => Convert.ToBase64String(Bytes);
        set => Bytes = Convert.FromBase64String(value);
    }

    public string ToBase64() => Base64;

    public override string ToString() => Encoding.UTF8.GetString(Bytes);
}
