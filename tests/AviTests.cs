/*
 * Checks how AVILib reads and writes INFO tags, each test working on a fresh copy of a sample file
 * from TestData.Copy. The tests cover writing only the toggled fields, carving a new INFO list out
 * of a JUNK chunk without changing the file's length, and leaving a valid JUNK behind when the
 * tags do not fit. They also cover skipping JUNK bodies, not reusing one file's tags for the next,
 * and rejecting files with no room for tags.
 */
using System;
using System.IO;
using System.Text;
using AVILibrary;
using Xunit;

public class AviTests
{
    [Fact]
    public void ReadsInfoTags()
    {
        var tags = AVILib.ReadAVITags(TestData.Copy("tagged.avi"));
        Assert.Equal("My Title", tags.name);
        Assert.Equal("Someone", tags.artist);
        Assert.Equal(1, AVILib.GetVersion());
    }

    [Fact]
    public void WritesToggledFieldsAndKeepsTheOthers()
    {
        string file = TestData.Copy("tagged.avi");
        // artist has no toggle set, so the write must leave the file's "Someone" in place.
        var tags = new AVILib.AVITags { name = "New", nameToggle = true, artist = "ignored", comment = "c", commentToggle = true };
        AVILib.WriteAVI(file, tags);
        var read = AVILib.ReadAVITags(file);
        Assert.Equal("New", read.name);
        Assert.Equal("c", read.comment);
        Assert.Equal("Someone", read.artist);
    }

    [Fact]
    public void MakesInfoListFromJunkWhenTheFileHasNone()
    {
        string file = TestData.Copy("untagged.avi");
        long length = new FileInfo(file).Length;
        AVILib.WriteAVI(file, new AVILib.AVITags { name = "From junk", nameToggle = true });
        Assert.Equal("From junk", AVILib.ReadAVITags(file).name);
        // The INFO list takes over space that JUNK held, so the file's length does not change.
        Assert.Equal(length, new FileInfo(file).Length);
    }

    [Fact]
    public void UsesATopLevelJunkWithoutTouchingTheHeaders()
    {
        AVILib.ReadAVITags(TestData.Copy("untagged.avi")); // its JUNK closes the hdrl list
        string file = TestData.Copy("untagged.avi");
        byte[] bytes = File.ReadAllBytes(file);
        Encoding.ASCII.GetBytes("none").CopyTo(bytes, 4416); // so only the top-level JUNK is left
        File.WriteAllBytes(file, bytes);
        AVILib.WriteAVI(file, new AVILib.AVITags { name = "Top", nameToggle = true });
        Assert.Equal("Top", AVILib.ReadAVITags(file).name);
        // The first 24 bytes hold the RIFF size and the hdrl LIST header with its size, so this
        // proves neither was rewritten.
        Assert.Equal(BitConverter.ToString(bytes, 0, 24), BitConverter.ToString(File.ReadAllBytes(file), 0, 24));
    }

    [Fact]
    public void JunkTooSmallForTheTagsStaysAValidJunk()
    {
        string file = TestData.Copy("untagged.avi");
        Assert.Throws<AVILibException>(() => AVILib.WriteAVI(file, new AVILib.AVITags { comment = new string('c', 2000), commentToggle = true }));
        byte[] bytes = File.ReadAllBytes(file);
        // RIFF header (12 bytes) plus the LIST id and size (8) puts hdrl's body at 20, so 20 plus
        // the size at offset 16 is where the next chunk must start.
        Assert.Equal("JUNK", Encoding.ASCII.GetString(bytes, 20 + BitConverter.ToInt32(bytes, 16), 4)); // where hdrl now ends
        AVILib.WriteAVI(file, new AVILib.AVITags { name = "Fits", nameToggle = true });
        Assert.Equal("Fits", AVILib.ReadAVITags(file).name);
    }

    [Fact]
    public void SkipsTheBodyOfANestedJunk()
    {
        string file = TestData.Copy("tagged.avi");
        byte[] bytes = File.ReadAllBytes(file);
        // The filler is plain text, so the reader must jump over the chunk by its size instead of
        // scanning for chunk ids.
        for (int i = 220; i < 220 + 4120; i++) // the JUNK inside strl, filled with text
            bytes[i] = (byte)'x';
        File.WriteAllBytes(file, bytes);
        Assert.Equal("My Title", AVILib.ReadAVITags(file).name);
    }

    [Fact]
    public void TagsOfOneFileDoNotLeakIntoTheNext()
    {
        AVILib.ReadAVITags(TestData.Copy("tagged.avi"));
        Assert.Null(AVILib.ReadAVITags(TestData.Copy("untagged.avi")).name);
    }

    [Fact]
    public void RejectsFilesThatCanNotBeTagged()
    {
        string notAvi = Path.GetTempFileName();
        File.WriteAllText(notAvi, "this is no RIFF file");
        Assert.Throws<AVILibException>(() => AVILib.ReadAVITags(notAvi));

        string bare = Path.GetTempFileName();
        // RIFF of size 16 holds just "AVI " and an empty movi LIST (4 + 8 + 4 bytes), so there is
        // neither INFO nor JUNK to write into.
        File.WriteAllBytes(bare, new byte[] { (byte)'R', (byte)'I', (byte)'F', (byte)'F', 16, 0, 0, 0, (byte)'A', (byte)'V', (byte)'I', (byte)' ',
            (byte)'L', (byte)'I', (byte)'S', (byte)'T', 4, 0, 0, 0, (byte)'m', (byte)'o', (byte)'v', (byte)'i' });
        Assert.Throws<AVILibException>(() => AVILib.WriteAVI(bare, new AVILib.AVITags { name = "x", nameToggle = true }));
    }
}
