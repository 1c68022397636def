/*
 * Tests for mainClass in WMVLibrary against copies of tagged.wmv, covering reading its string
 * attributes, duration and chapter markers, and writing only toggled fields while untouched ones
 * keep the file's values. TagLib's ASF reader serves as a second, independent reader to check the
 * media class GUID that each kind is stored as. Other cases cover an empty string deleting an
 * attribute, a write that must not be skipped after reading another file, and the exceptions for a
 * missing file and a duration write.
 */
using System;
using System.Linq;
using WMVLibrary;
using Xunit;

public class WmvTests
{
    [Fact]
    public void ReadsTagsDurationAndMarkers()
    {
        var tags = mainClass.ReadWMVTags(TestData.Copy("tagged.wmv"));
        Assert.Equal("WMV Title", tags.title);
        Assert.Equal("WMV Author", tags.author);
        Assert.Equal("WMV Copyright", tags.copyright);
        Assert.Equal("WMV Comment", tags.description);
        Assert.Equal("Drama", tags.genre);
        Assert.Equal(TimeSpan.FromSeconds(2), tags.duration);
        Assert.Equal(new[] { "Opening", "Second part" }, tags.chapters.Select(c => c.title));
        // A marker's duration field holds its start time: 0 s and 1 s in the sample.
        Assert.Equal(new[] { TimeSpan.Zero, TimeSpan.FromSeconds(1) }, tags.chapters.Select(c => c.duration));
    }

    [Fact]
    public void WritesStringsKindCoverAndChapters()
    {
        string file = TestData.Copy("tagged.wmv");
        // The cast wraps, so the 300 bytes run 0 to 255 and then 0 to 43.
        var cover = new mainClass.coverData { mimeType = "image/png", data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray() };
        var chapters = new[]
        {
            new mainClass.chapData { title = "One", duration = TimeSpan.FromMilliseconds(500) },
            new mainClass.chapData { title = "Two", duration = TimeSpan.FromMilliseconds(1500) }
        };
        mainClass.WriteWMVTags(file, new mainClass.WMVTags
        {
            title = "New Title", titleToggle = true, author = "ignored",
            kind = "Movie", kindToggle = true,
            coverArt = cover, coverArtToggle = true,
            chapters = chapters, chaptersToggle = true
        });
        var read = mainClass.ReadWMVTags(file);
        Assert.Equal("New Title", read.title);
        Assert.Equal("WMV Author", read.author);
        Assert.Equal("Movie", read.kind);
        Assert.Equal("image/png", read.coverArt.mimeType);
        Assert.Equal(cover.data, read.coverArt.data);
        Assert.Equal(new[] { "One", "Two" }, read.chapters.Select(c => c.title));
        Assert.Equal(chapters.Select(c => c.duration), read.chapters.Select(c => c.duration));
        Assert.Equal(new Guid("A9B87FC9-BD47-4BF0-AC4F-655B89F7D868"), MediaClass(file));

        mainClass.WriteWMVTags(file, new mainClass.WMVTags { kind = "TV Show", kindToggle = true, coverArtToggle = true });
        Assert.Equal(new Guid("BA7F258A-62F7-47A9-B21F-4651C42A000E"), MediaClass(file));
        Assert.Null(mainClass.ReadWMVTags(file).coverArt.data);
    }

    static Guid MediaClass(string file)
    {
        // Language index 0 and stream 0; Single also demands exactly one record, so the second
        // write must replace the GUID, not add another.
        using (var asf = new TagLib.Asf.File(file))
            return ((TagLib.Asf.Tag)asf.Tag).MetadataLibraryObject.GetRecords(0, 0, "WM/MediaClassSecondaryID").Single().ToGuid();
    }

    [Fact]
    public void EmptyStringDeletesTheAttribute()
    {
        string file = TestData.Copy("tagged.wmv");
        mainClass.WriteWMVTags(file, new mainClass.WMVTags { genre = "", genreToggle = true });
        var read = mainClass.ReadWMVTags(file);
        Assert.Null(read.genre);
        Assert.Equal("WMV Title", read.title);
    }

    [Fact]
    public void WritesAValueThatOnlyTheFileReadBeforeHad()
    {
        string other = TestData.Copy("tagged.wmv");
        mainClass.WriteWMVTags(other, new mainClass.WMVTags { genre = "", genreToggle = true });
        // Reading an untouched copy makes Drama the value last read; writing Drama to the other
        // file afterwards must still store it.
        Assert.Equal("Drama", mainClass.ReadWMVTags(TestData.Copy("tagged.wmv")).genre);
        mainClass.WriteWMVTags(other, new mainClass.WMVTags { genre = "Drama", genreToggle = true });
        Assert.Equal("Drama", mainClass.ReadWMVTags(other).genre);
    }

    [Fact]
    public void ReportsMissingFilesAndReadOnlyDuration()
    {
        var missing = Assert.Throws<WMVLibException>(() => mainClass.ReadWMVTags("/nonexistent/file.wmv"));
        Assert.StartsWith("Failed to open /nonexistent/file.wmv.", missing.Message);

        string file = TestData.Copy("tagged.wmv");
        var duration = Assert.Throws<WMVLibException>(() =>
            mainClass.WriteWMVTags(file, new mainClass.WMVTags { duration = TimeSpan.FromSeconds(9), durationToggle = true }));
        // Duration can be read but not written; asking to write it throws.
        Assert.StartsWith("failed writing file.", duration.Message);
    }
}
