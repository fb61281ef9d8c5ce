/*
 * Uses reflection over the Resource class to check that every public static string resource has
 * text, and formats one message to check its placeholder gets filled.
 */
using System.Reflection;
using JalreTro.AppResources;

namespace JalreTro.Tests;

public class ResourceTests
{
    [Fact]
    public void Every_resource_name_has_a_value()
    {
        // Only string properties count; a null or whitespace value adds the property's name to the
        // list.
        var missing = typeof(Resource).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.PropertyType == typeof(string))
            .Where(p => string.IsNullOrWhiteSpace((string?)p.GetValue(null)))
            .Select(p => p.Name)
            .ToList();

        Assert.Empty(missing);
    }

    [Fact]
    public void A_formatted_message_reads_as_a_sentence()
    {
        var text = string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection);

        Assert.StartsWith(Resource.WelroNia_DBConnection, text);
        Assert.DoesNotContain("{", text);
        Assert.True(text.Length > Resource.WelroNia_DBConnection.Length + 3);
    }
}
