namespace JalreTro.Application;

/// <summary>
/// IsNullOrEmpty() on strings and collections. The callers import Microsoft.IdentityModel.Tokens,
/// whose CollectionUtilities extension of that name is internal since IdentityModel 7; declared
/// in the root namespace, this one is found from every namespace of the project.
/// </summary>
public static class NullOrEmptyExtensions
{
    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? source) => source == null || !source.Any();

    public static bool IsNotNullOrEmpty<T>(this IEnumerable<T>? source) => !source.IsNullOrEmpty();
}
