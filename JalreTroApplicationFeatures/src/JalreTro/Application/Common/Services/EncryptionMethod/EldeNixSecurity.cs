/*
 * Encrypts and decrypts UTF-8 text with Triple DES under a key and IV given once at construction.
 * Each call builds and disposes its own cipher object from them, so no cipher state carries over
 * between calls. Encrypt returns Base64, which Decrypt takes back.
 */
using System.Security.Cryptography;
using System.Text;

namespace JalreTro.Application.Common.Services.EncryptionMethod;

/// <summary>
/// Triple DES (CBC, PKCS7) over UTF-8 text; cipher text travels as Base64.
/// </summary>
public class EldeNixSecurity
{
    private readonly byte[] _key;
    private readonly byte[] _iv;

    public EldeNixSecurity(byte[] key, byte[] iv)
    {
        _key = key;
        _iv = iv;
    }

    public string Encrypt(string plainText)
    {
        // A key or IV of the wrong length is rejected here, on first use, because the constructor
        // only stores the bytes.
        using var tripleDes = Create();
        using var encryptor = tripleDes.CreateEncryptor();
        var bytes = Encoding.UTF8.GetBytes(plainText);

        return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
    }

    public string Decrypt(string encryptedText)
    {
        using var tripleDes = Create();
        using var decryptor = tripleDes.CreateDecryptor();
        // Text that is not Base64 throws here, and a wrong key or damaged cipher text usually
        // fails at padding removal.
        var bytes = Convert.FromBase64String(encryptedText);

        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
    }

    private TripleDES Create()
    {
        var tripleDes = TripleDES.Create();
        tripleDes.Key = _key;
        tripleDes.IV = _iv;
        tripleDes.Mode = CipherMode.CBC;
        tripleDes.Padding = PaddingMode.PKCS7;
        return tripleDes;
    }
}
