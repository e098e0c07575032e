/*
 * Checks that the settings-list entries survive a trip through their JSON form, what each takes
 * when a field is absent, and how a server's port setting becomes URL parts.
 */
using PathUrlSharePoint_Launcher;
using Xunit;

public class DefinitionTests
{
    [Fact]
    public void PathConversionRoundTripsThroughJson()
    {
        // Enable is never set here, so the true read back below comes from a new entry's own
        // default; the verbatim strings keep every backslash as typed.
        var pc = new PathConv { Title = "t", RegExp = true, Source = @"\\\\old\\", Destination = @"\\new\" };
        var back = new PathConv(pc.ToJson());
        Assert.Equal(new object[] { "t", true, true, @"\\\\old\\", @"\\new\" }, new object[] { back.Title, back.Enable, back.RegExp, back.Source, back.Destination });

        // An empty object fills every field: empty strings, and false for both flags.
        var empty = new PathConv("{}");
        Assert.Equal(new object[] { "", false, false, "", "" }, new object[] { empty.Title, empty.Enable, empty.RegExp, empty.Source, empty.Destination });
    }

    [Theory]
    [InlineData("SSL", "", "@SSL", "https")]
    [InlineData("10000", ":10000", "@10000", "http")]
    [InlineData("", "", "", "http")]
    public void ServerPortGivesUrlPortPathPortAndScheme(string port, string urlPort, string pathPort, string scheme)
    {
        // SSL picks https with no port in the URL; a number goes after ':' in a URL and after '@'
        // in a path; empty adds nothing.
        var sv = new SharePointServer("{\"ServerName\":\"www.example.com\",\"PortNumber\":\"" + port + "\"}");
        Assert.Equal(urlPort, sv.getPortNumber(':'));
        Assert.Equal(pathPort, sv.getPortNumber('@'));
        Assert.Equal(scheme, sv.getXtp());
    }

    [Fact]
    public void ServerJsonFillsMissingFieldsAndOnlinePatternMatchesTenants()
    {
        var sv = new SharePointServer(new SharePointServer { Title = "t", ServerName = "sp.local" }.ToJson());
        Assert.Equal(new object[] { "t", false, "sp.local", "" }, new object[] { sv.Title, sv.RegExp, sv.ServerName, sv.PortNumber });

        var online = SharePointServer.spServerOnline;
        Assert.True(online.RegExp);
        Assert.Equal("https", online.getXtp());
        // Anchoring the pattern makes it match the whole host name, not just a part of it.
        Assert.Matches("^(" + online.ServerName + ")$", "contoso-my.sharepoint.com");
        Assert.DoesNotMatch("^(" + online.ServerName + ")$", "contoso.sharepoint.net");
    }

    [Fact]
    public void ErrorDefaultsHoldTheSignedHResultsThatExceptionsCarry()
    {
        var defaults = ErrorDef.Defaults();
        Assert.Equal(ErrorDef.jsonDefaults().Length, defaults.Length);
        // unchecked makes the hex literal, which is above int.MaxValue, the negative int that an
        // exception's HResult holds.
        Assert.Contains(defaults, d => d.HResult == unchecked((int)0x800401D0) && d.Description == "0x800401D0 (CLIPBRD_E_CANT_OPEN)");
        Assert.Equal("", new ErrorDef("{\"HResult\":5}").Description);
    }
}
