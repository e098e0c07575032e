/*
 * Drives Ellipsis.Fit with a width of one unit a character, so each expected string can be checked
 * by counting: the text is wrapped first, and characters go only when it still needs more lines
 * than allowed.
 */
using System;
using System.Linq;
using AutoEllipsis;
using Xunit;

public class EllipsisTests
{
    // One unit a character.
    private static readonly Func<string, double> measure = s => s.Length;

    private static string Fit(string text, double width, int lines, EllipsisFormat options, bool isSharePoint = false)
    {
        return Ellipsis.Fit(text, isSharePoint, width, lines, measure, options);
    }

    [Fact]
    public void ButtonTextKeepsRootAndFileNameAndLosesFoldersFromTheStart()
    {
        // The text is 41 characters; root C: and file \report.txt stay, and with ... that leaves
        // 25 - 16 = 9 folder characters, \Projects.
        Assert.Equal(@"C:...\Projects\report.txt", Fit(@"C:\Users\me\Documents\Projects\report.txt", 25, 1, EllipsisFormat.Start | EllipsisFormat.Path));
        Assert.Equal("https://host.example.../d/page.html", Fit("https://host.example/a/b/c/d/page.html", 35, 1, EllipsisFormat.Start | EllipsisFormat.Path));
    }

    [Fact]
    public void TextIsBrokenIntoLinesBeforeAnyCharacterIsTaken()
    {
        Assert.Equal(@"C:\a\b.txt", Fit(@"C:\a\b.txt", 10, 1, EllipsisFormat.Start | EllipsisFormat.Path));
        // The 17 characters wrap to C:\Users\m and e\a.txt; two lines are allowed, so nothing is
        // cut.
        Assert.Equal("C:\\Users\\m\ne\\a.txt", Fit(@"C:\Users\me\a.txt", 10, 2, EllipsisFormat.Start | EllipsisFormat.Path));

        var fitted = Fit(@"\\server\share\one\two\three\four\five\file.txt", 12, 3, EllipsisFormat.Start | EllipsisFormat.Path);
        var lines = fitted.Split('\n');
        Assert.Equal(3, lines.Length);
        Assert.All(lines, l => Assert.True(l.Length <= 12));
        Assert.StartsWith(@"\\server\share...", fitted.Replace("\n", ""));
        Assert.EndsWith(@"\file.txt", fitted.Replace("\n", ""));
    }

    [Theory]
    [InlineData(EllipsisFormat.End, "abcd...")]
    [InlineData(EllipsisFormat.Start, "...ghij")]
    [InlineData(EllipsisFormat.Middle, "ab...ij")]
    [InlineData(EllipsisFormat.None, "abcdefg\nhij")]
    public void SideFlagSaysWhereCharactersGo(EllipsisFormat options, string expected)
    {
        // Ten characters in a width of seven: keeping four beside the ... fills the line, and with
        // no side given the text only wraps.
        Assert.Equal(expected, Fit("abcdefghij", 7, 1, options));
    }

    [Fact]
    public void WordBreaksAtSpacesAndSeparators()
    {
        // Word moves each break back to just after the last space or slash among the six
        // characters that fit.
        Assert.Equal("aaa \nbbb/\nccc", Fit("aaa bbb/ccc", 6, 3, EllipsisFormat.Word | EllipsisFormat.End));
        Assert.Equal("aaa bb\nb/ccc", Fit("aaa bbb/ccc", 6, 3, EllipsisFormat.End));
    }

    [Fact]
    public void SharePointRootAndTooLongFileNamesAreNotKept()
    {
        Assert.Equal(@"...\lib\file.docx", Fit(@"\\host@SSL\DavWWWRoot\site\lib\file.docx", 17, 1, EllipsisFormat.Start | EllipsisFormat.Path, true));
        // Root, ... and the 26-character file name exceed 12 even with no folders, so the whole
        // text is cut and keeps its last 9.
        Assert.Equal("...ename.txt", Fit(@"C:\x\averyverylongfilename.txt", 12, 1, EllipsisFormat.Start | EllipsisFormat.Path));
    }
}
