/*
 * Checks the AdAccount value object. For splits a string at its first backslash into Domain and
 * Name, the value survives string casts with value equality, and input without a backslash raises
 * AdAccountInvalidException naming that input.
 */
using JalreTro.Domain.Exceptions;
using JalreTro.Domain.ValueObjects;

namespace JalreTro.Tests;

public class DomainTests
{
    [Fact]
    public void An_account_splits_at_the_first_backslash_and_compares_by_value()
    {
        var account = AdAccount.For("a\\b\\c");

        Assert.Equal("a", account.Domain);
        Assert.Equal("b\\c", account.Name);
        Assert.Equal(account, (AdAccount)(string)account);
        Assert.NotEqual(account, AdAccount.For("a\\b"));
    }

    [Fact]
    public void An_account_without_a_backslash_is_rejected()
    {
        var error = Assert.Throws<AdAccountInvalidException>(() => AdAccount.For("clerk01"));

        Assert.Contains("clerk01", error.Message);
    }
}
