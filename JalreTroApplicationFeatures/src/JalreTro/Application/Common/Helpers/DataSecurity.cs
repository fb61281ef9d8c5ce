/*
 * Two enums, one choosing encrypt or decrypt and one choosing the cipher method, both numbered
 * from 1.
 */
using System.Security.Cryptography;

namespace JalreTro.Application.Common.Helpers
{
    public enum DataSecurityType
    {
        Encrypt = 1,
        Decrypt = 2
    }

    public enum DataSecurityMethod
    {
        AES_Rijndael = 1,
        TripleDES_EldeNix = 2
    }
}
