/*
 * Adds DecodeFromBase64 to every string as an extension method that passes the string to
 * EncryptionService.DecodeFromBase64.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Common.Models;

public static class StringExtensions
{
    public static string DecodeFromBase64(this string data) => EncryptionService.DecodeFromBase64(data);
}
