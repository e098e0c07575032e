/*
 * Checks the order in which the settings grid lists an object's properties, and how the language
 * field turns what it shows or what is typed into a language code.
 */
using System.ComponentModel;
using System.Linq;
using PathUrlSharePoint_Launcher;
using Xunit;

public class SettingsGridTests
{
    private class Ordered
    {
        [PropertyOrder(20)] public int B { get; set; }
        [PropertyOrder(10)] public int Z { get; set; }
        [PropertyOrder(20)] public int A { get; set; }
        public int C { get; set; }
    }

    [Fact]
    public void PropertiesAreListedByOrderThenName()
    {
        var names = new LocalizablePropertyConverter().GetProperties(null, new Ordered(), null).Cast<PropertyDescriptor>().Select(p => p.Name);
        // C has no PropertyOrder and comes first; then order 10, then the two 20s by name, A
        // before B.
        Assert.Equal(new[] { "C", "Z", "A", "B" }, names);
    }

    [Fact]
    public void PathConversionGridShowsItsFieldsInOrder()
    {
        var names = new LocalizablePropertyConverter().GetProperties(null, new PathConv(), null).Cast<PropertyDescriptor>().Select(p => p.Name);
        Assert.Equal(new[] { "Title", "Enable", "RegExp", "Source", "Destination" }, names);
    }

    [Fact]
    public void LanguageIsTakenFromTheShownOrTypedValue()
    {
        var converter = new LanguageConverter();
        // The code is taken from the brackets after the tab; Auto with nothing after the tab means
        // no language.
        Assert.Equal("ja", converter.ConvertFrom("日本語\t[ja]"));
        Assert.Equal("", converter.ConvertFrom("Auto\t"));
        Assert.Equal("ja", converter.ConvertFrom("ja"));
        Assert.Equal("", converter.ConvertFrom(null, null, null));
    }
}
