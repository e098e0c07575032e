/*
 * Checks the substring helpers on the argument and value formats the app parses, above all what
 * they return when the delimiter or index is absent.
 */
using PathUrlSharePoint_Launcher;
using Xunit;

public class StringExtensionsTests
{
    [Fact]
    public void PathArgumentIsReadAfterTheFirstEqualsSign()
    {
        // App.OnStartup: /path=... then a trailing quote becomes a backslash.
        var path = "/path=C:\\a=b\\dir\"".SubstringAfter('=');
        Assert.Equal("C:\\a=b\\dir\"", path);
        // Cutting before the last index drops the trailing quote; the '=' inside the path stays
        // because only the first one splits.
        Assert.Equal("C:\\a=b\\dir", path.SubstringBeforeIndex(path.Length - 1));
    }

    [Fact]
    public void MissingDelimiterOrIndexLeavesTheText()
    {
        Assert.Equal("abc", "abc".SubstringAfter('='));
        Assert.Equal("abc", "abc".SubstringBeforeAny(" \t"));
        Assert.Equal("abc", "abc".SubstringBeforeIndex(3));
        Assert.Equal("https://x/a", "https://x/a b".SubstringBeforeAny(" "));
        Assert.Equal("ja", "ja-JP".SubstringBeforeAny("-"));
        Assert.Equal("abc", "abc".SubstringBefore("=>"));
        Assert.Equal("abc", "abc".SubstringAfter("=>"));
    }

    [Fact]
    public void StringDelimiterIsCutOutWhole()
    {
        // A two-character delimiter is removed whole, not just its first character.
        Assert.Equal("a", "a=>b".SubstringBefore("=>"));
        Assert.Equal("b", "a=>b".SubstringAfter("=>"));
        Assert.Equal("b", "a=b".SubstringAfter("="));
    }
}
