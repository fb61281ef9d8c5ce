using System.Security.Cryptography;

namespace JalreTro.Application.Common.Services.EncryptionMethod;

/// <summary>
/// Symmetric encryption of Data with a Data key. The key bytes are hashed with SHA-256 to the
/// 256-bit AES key. With useDefaultInitializationVector the IV is the first 16 bytes of the MD5
/// of the key, so the same text and key always give the same cipher text; otherwise a random IV
/// is written in front of the cipher text.
/// </summary>
public class Symmetric
{
    public enum Provider
    {
        Rijndael
    }

    private readonly bool _useDefaultInitializationVector;

    public Symmetric(Provider provider, bool useDefaultInitializationVector)
    {
        _useDefaultInitializationVector = useDefaultInitializationVector;
    }

    public Data Encrypt(Data data, Data key)
    {
        using var aes = CreateAes(key);
        if (!_useDefaultInitializationVector)
            aes.GenerateIV();

        using var encryptor = aes.CreateEncryptor();
        var cipher = encryptor.TransformFinalBlock(data.Bytes, 0, data.Bytes.Length);

        return new Data(_useDefaultInitializationVector ? cipher : aes.IV.Concat(cipher).ToArray());
    }

    public Data Decrypt(Data encryptedData, Data key)
    {
        using var aes = CreateAes(key);
        var cipher = encryptedData.Bytes;
        if (!_useDefaultInitializationVector)
        {
            aes.IV = cipher.Take(16).ToArray();
            cipher = cipher.Skip(16).ToArray();
        }

        using var decryptor = aes.CreateDecryptor();
        return new Data(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
    }

    private static Aes CreateAes(Data key)
    {
        var aes = Aes.Create();
        aes.Key = SHA256.HashData(key.Bytes);
        aes.IV = MD5.HashData(key.Bytes);
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        return aes;
    }
}
