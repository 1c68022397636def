/*
 * Tests for MKVLib against copies of tagged.mkv. They cover reading its tags, chapters and
 * duration, and writing only the fields whose toggle is set while the other fields keep the values
 * already in the file. They also cover adding and removing cover art and chapters, and rewriting a
 * file whose SeekHead cannot grow. Some tests patch the copy's bytes first to build a case the
 * sample does not contain, and each works on its own copy, so writes never reach the shared
 * sample.
 */
using System;
using System.IO;
using MKVLibrary;
using Xunit;

public class MkvTests
{
    [Fact]
    public void ReadsTagsAndDuration()
    {
        var tags = MKVLib.ReadMKVTags(TestData.Copy("tagged.mkv"));
        Assert.Equal("Someone", tags.artist);
        Assert.Equal("A comment", tags.comment);
        Assert.Equal(2000, tags.duration);
        Assert.Equal(1, MKVLib.GetVersion());

        // The same file with its Duration element (44 89, size 8) turned into a Void element of the same length.
        string noDuration = TestData.Copy("tagged.mkv");
        byte[] bytes = File.ReadAllBytes(noDuration);
        // BitConverter.ToString writes each byte as two hex digits plus a dash, so a match at
        // string index i is byte i/3; the 88 after the ID is an EBML size of 8.
        int at = BitConverter.ToString(bytes).IndexOf("44-89-88") / 3;
        // EC is the one-byte Void ID, and the old second ID byte 89 now reads as a size of 9, so
        // the element still spans 1+1+9 = 11 bytes, like the 2+1+8 of the Duration it replaces.
        bytes[at] = 0xEC;
        bytes[at + 1] = 0x89;
        File.WriteAllBytes(noDuration, bytes);
        Assert.Equal(0, MKVLib.ReadMKVTags(noDuration).duration);
    }

    [Fact]
    public void WritesToggledTagsAndMergesTheOthersFromTheFile()
    {
        string file = TestData.Copy("tagged.mkv");
        // comment has no toggle set, so its value is not written and the file's own comment
        // survives.
        MKVLib.WriteMKV(file, new MKVLib.MKVTags { name = "New Title", nameToggle = true, comment = "ignored" });
        var read = MKVLib.ReadMKVTags(file);
        Assert.Equal("New Title", read.name);
        Assert.Equal("Someone", read.artist);
        Assert.Equal("A comment", read.comment);
        Assert.Equal(2000, read.duration);
    }

    [Fact]
    public void WritesAndRemovesCoverArt()
    {
        string file = TestData.Copy("tagged.mkv");
        var cover = new MKVLib.coverData { filename = "cover.png", mimeType = "image/png", data = new byte[300] };
        cover.data[299] = 7;
        MKVLib.WriteMKV(file, new MKVLib.MKVTags { coverArt = cover, coverArtToggle = true });
        var read = MKVLib.ReadMKVTags(file);
        Assert.Equal("cover.png", read.coverArt.filename);
        Assert.Equal("image/png", read.coverArt.mimeType);
        Assert.Equal(cover.data, read.coverArt.data);
        Assert.Equal("Someone", read.artist);

        // A set toggle with no cover given removes the attachment.
        MKVLib.WriteMKV(file, new MKVLib.MKVTags { coverArtToggle = true });
        Assert.Null(MKVLib.ReadMKVTags(file).coverArt.data);
    }

    [Fact]
    public void WritesAndRemovesChapters()
    {
        string file = TestData.Copy("tagged.mkv");
        var chapters = new[]
        {
            new MKVLib.chapData { title = "One", startTime = 0, endTime = 1000 },
            new MKVLib.chapData { title = "Two", startTime = 1000, endTime = 2000 }
        };
        MKVLib.WriteMKV(file, new MKVLib.MKVTags { chapters = chapters, chaptersToggle = true });
        Assert.Equal(chapters, MKVLib.ReadMKVTags(file).chapters);
        // Each chapter has a ChapterUID (73 C4, size 1) that is not 0, which other players need.
        string written = BitConverter.ToString(File.ReadAllBytes(file));
        // ID 73 C4, size byte 81 (a size of 1), then the value: UIDs 1 and 2 follow the chapters'
        // order.
        Assert.Contains("73-C4-81-01-80", written);
        Assert.Contains("73-C4-81-02-80", written);

        MKVLib.WriteMKV(file, new MKVLib.MKVTags { chaptersToggle = true });
        var read = MKVLib.ReadMKVTags(file);
        Assert.Null(read.chapters);
        Assert.Equal("Someone", read.artist);
    }

    [Fact]
    public void FindsWhatOnlyTheSecondarySeekHeadPointsTo()
    {
        // tagged.mkv with the Void after its SeekHead moved before it, so the SeekHead has no room to grow.
        string file = TestData.Copy("tagged.mkv");
        byte[] bytes = File.ReadAllBytes(file);
        byte[] moved = new byte[161];
        // The 92 bytes at 121 go first, then the 69 bytes at 52, which end right where the others
        // start; writing the 161 bytes back at 52 swaps the two neighbours.
        Array.Copy(bytes, 121, moved, 0, 92);
        Array.Copy(bytes, 52, moved, 92, 69);
        moved.CopyTo(bytes, 52);
        File.WriteAllBytes(file, bytes);
        var chapters = new[] { new MKVLib.chapData { title = "One", startTime = 0, endTime = 1000 } };
        var cover = new MKVLib.coverData { filename = "cover.png", mimeType = "image/png", data = new byte[300] };
        MKVLib.WriteMKV(file, new MKVLib.MKVTags { chapters = chapters, chaptersToggle = true, coverArt = cover, coverArtToggle = true });
        Assert.Equal(chapters, MKVLib.ReadMKVTags(file).chapters);

        // This second write must find the chapters again through what the first write left
        // pointing to them.
        MKVLib.WriteMKV(file, new MKVLib.MKVTags { name = "Again", nameToggle = true });
        var read = MKVLib.ReadMKVTags(file);
        Assert.Equal(chapters, read.chapters);
        Assert.Equal("Again", read.name);
    }

    [Fact]
    public void FileWithoutSegmentIsRejected()
    {
        string file = Path.GetTempFileName();
        // An EBML header ID with size byte 80, an empty header, and nothing after it, so there is
        // no Segment to read.
        File.WriteAllBytes(file, new byte[] { 0x1A, 0x45, 0xDF, 0xA3, 0x80 });
        Assert.Throws<MKVLibException>(() => MKVLib.ReadMKVTags(file));
    }
}
