/*
 * Takes the last length characters: "ABC123".Right(3) is "123"; a larger length returns the whole
 * string.
 */
namespace JalreTro.Application.Common.Helpers;

public static class StringRightExtensions
{
    public static string Right(this string value, int length) => length >= value.Length ? value : value.Substring(value.Length - length);
}
