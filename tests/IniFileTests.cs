/*
 * Runs IniFile against a fresh file in the temp folder, reading back what it writes: typed
 * defaults, names matched in any case, whole-section writes and removal, a read-only file, and the
 * language file shipped beside the tests.
 */
using System;
using System.IO;
using PathUrlSharePoint_Launcher;
using Xunit;

public class IniFileTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own file name, and Dispose
    /// deletes that file afterwards.
    /// </summary>
    private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");

    public void Dispose()
    {
        if (File.Exists(path))
        {
            // File.Delete refuses a read-only file, which ReadOnlyFileIsLeftAsItIs leaves behind.
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
        }
    }

    [Fact]
    public void SettingsAreSavedAndReadBack()
    {
        var ini = new IniFile(path);
        // Reading a file that doesn't exist gives the default and creates nothing.
        Assert.Equal(32, ini["4) Appearance", "LaunchSize", 32]);
        Assert.False(File.Exists(path));

        ini["4) Appearance", "LaunchSize", 32] = 48;
        ini["4) Appearance", "Launch", true] = false;
        ini["4) Appearance", "Language", ""] = "ja";
        // The other case names the same section and key, so this overwrites the 48.
        ini["4) appearance", "launchsize", 32] = 16;

        var read = new IniFile(path);
        Assert.Equal(16, read["4) Appearance", "LaunchSize", 32]);
        Assert.False(read["4) APPEARANCE", "LAUNCH", true]);
        Assert.Equal("ja", read.GetValue("4) Appearance", "Language", ""));
        // One header and three key lines: the case change made no duplicate.
        Assert.Equal(4, File.ReadAllLines(path).Length);
    }

    [Fact]
    public void MissingOrUnreadableValuesGiveTheDefault()
    {
        File.WriteAllText(path, "[Invisible Settings]\nDebug=maybe\nMaxObtainLength=lots\n");
        var ini = new IniFile(path);
        // maybe and lots don't parse, so the typed indexers give their defaults.
        Assert.True(ini["Invisible Settings", "Debug", true]);
        Assert.Equal(65536, ini["Invisible Settings", "MaxObtainLength", 65536]);
        Assert.Equal("x", ini["Invisible Settings", "Missing", "x"]);
        Assert.Equal("x", ini["Missing Section", "Debug", "x"]);
    }

    [Fact]
    public void ListSectionsAreWrittenWholeAndCleared()
    {
        var ini = new IniFile(path);
        ini["1) General", "UrlDecode", true] = true;
        ini["2) SharePoint Path - listSharePointServers", "stale", ""] = "entry";
        ini["3) Clipboard Operation", "AutoArrange", false] = true;
        // The entry holds '=' and '[' yet is kept as a whole line; it starts with '{', so it is
        // not taken for a header.
        string json = "{\"Source\":\"a=b\",\"Title\":\"[x]\"}";

        // A null key deletes the section with its header, so the write below adds it anew at the
        // end of the file, hence the order checked next.
        ini["2) SharePoint Path - listSharePointServers", null, null] = null;
        ini.WritePrivateProfileSection("2) SharePoint Path - listSharePointServers", new[] { json, "{}" });

        Assert.Equal(new[] { json, "{}" }, ini.GetPrivateProfileSection("2) SharePoint Path - listSharePointServers"));
        Assert.Equal(new[] { "1) General", "3) Clipboard Operation", "2) SharePoint Path - listSharePointServers" }, ini.GetPrivateProfileSectionNames());
        Assert.Empty(ini.GetPrivateProfileSection("Invisible Settings - listErrorDefs"));
        Assert.True(ini["3) Clipboard Operation", "AutoArrange", false]);

        ini.WritePrivateProfileSection("1) General", new[] { "UrlDecode=False" });
        Assert.False(ini["1) General", "UrlDecode", true]);
        Assert.Equal(new[] { json, "{}" }, ini.GetPrivateProfileSection("2) SharePoint Path - listSharePointServers"));
    }

    [Fact]
    public void ReadOnlyFileIsLeftAsItIs()
    {
        File.WriteAllText(path, "[4) Appearance]\nLaunch=True\n");
        File.SetAttributes(path, FileAttributes.ReadOnly);
        // The write is dropped without an exception, so True is still read.
        new IniFile(path)["4) Appearance", "Launch", true] = false;
        Assert.True(new IniFile(path)["4) Appearance", "Launch", false]);
    }

    [Fact]
    public void ShippedLanguageFileTranslatesByLanguageSection()
    {
        var lang = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PathUrlSharePoint_Launcher.lang.ini"));
        Assert.Equal(new[] { "en", "ja" }, lang.GetPrivateProfileSectionNames());
        Assert.Equal("日本語", lang["ja", "LangName", ""]);
        Assert.Equal("終了", lang.GetValue("ja", "Exit", "Exit"));
        // A key may hold braces, parentheses and slashes; the key text before '=' is what gets
        // compared.
        Assert.Equal("{0} 項目 (追加/削除/編集) ->", lang.GetValue("ja", "{0} Items (Add/Remove/Edit) ->", ""));
        Assert.Equal("Exit", lang.GetValue("en", "Exit", "Exit"));
    }
}
