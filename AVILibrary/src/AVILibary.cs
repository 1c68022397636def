/*
 * Reads and rewrites the RIFF INFO metadata of an AVI file in place, inside space the file already
 * has. ReadAVI walks the chunk tree through ReadList, ReadSubListItems and ReadInfo. It fills the
 * static tags and records the offsets of the first INFO list and of a JUNK chunk that could hold
 * one. WriteAVI reads first with the stream kept open, merges the caller's tags with the ones
 * found, and builds a new INFO payload with CreateInfoBlock. ReplaceInfoBlock writes it over the
 * old INFO list, growing that list over following JUNK or turning a JUNK chunk into a LIST when
 * needed. All state is static, so one call must finish before the next starts.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace AVILibrary
{
    public class AVILib
    {
        /// <summary>
        /// Tag values paired with flags: a set flag marks a value to be written by WriteAVI, and a
        /// clear flag lets MergeTags fill that field from the file. ReadAVITags returns every flag
        /// clear, since reading only sets the strings.
        /// </summary>
        public struct AVITags
        {
            public string name;
            public string artist;
            public string cast;
            public string producer;
            public string screenwriter;
            public string studio;
            public string comment;
            public string genre;
            public string releaseDate;
            public string contentRating;
            public string copyright;
            public string encodingTool;
            public string encodedBy;
            public string keywords;

            public bool nameToggle;
            public bool artistToggle;
            public bool castToggle;
            public bool producerToggle;
            public bool screenwriterToggle;
            public bool studioToggle;
            public bool commentToggle;
            public bool genreToggle;
            public bool releaseDateToggle;
            public bool contentRatingToggle;
            public bool copyrightToggle;
            public bool encodingToolToggle;
            public bool encodedByToggle;
            public bool keywordsToggle;

        }

        private struct INFOStruct
        {
            public string fourCC;
            public string value;
        }

        private static int version = 1;
        /// <summary>
        /// Tags decoded by the most recent ReadAVI; a field stays null when the file has no entry
        /// for its id.
        /// </summary>
        private static AVITags tags;

        /// <summary>
        /// Stream and reader opened by ReadAVI; WriteAVI adds the writer over the same stream and
        /// closes both when done.
        /// </summary>
        private static FileStream fs;
        private static BinaryReader br;
        private static BinaryWriter bw;

        /// <summary>
        /// File offset of the LIST header of the first INFO list, or -1 when none was found;
        /// ReplaceInfoBlock also points it at a converted JUNK chunk.
        /// </summary>
        private static long infoOffset = -1;
        /// <summary>
        /// Offset of the header of the chosen JUNK chunk, or -1.
        /// </summary>
        private static long JunkOffset = -1;
        /// <summary>
        /// Offset of the size field of the top-level list whose last child is that JUNK chunk, or
        /// -1 when the JUNK sits directly under RIFF; JunkListSize holds that list's size.
        /// </summary>
        private static long JunkListSizeOffset;
        private static long JunkListSize;

        /// <summary>
        /// Header offset and size that the catch blocks of ReplaceInfoBlock write back as a JUNK
        /// header if a write fails.
        /// </summary>
        private static long restoreOffset;
        private static long restoreLen;

        /// <summary>
        /// Opens the file, walks it and closes it again; throws AVILibException when it is not a
        /// RIFF AVI or has neither an INFO list nor a JUNK chunk.
        /// </summary>
        public static AVITags ReadAVITags(string filename)
        {
            ReadAVI(filename, false);
            return tags;
        }

        /// <summary>
        /// Values the caller flagged win; every other field found in the file is copied in by
        /// MergeTags so it survives the rewrite. Only the fourteen ids in AVITags are written, so
        /// other INFO entries are not carried into the new block. Failure is reported by exception,
        /// so the return value is always true.
        /// </summary>
        public static bool WriteAVI(string filename, AVITags newTags)
        {
            ReadAVI(filename, true);
            MergeTags(ref newTags, tags);
            // The writer shares fs with br, so both use one position; ReplaceInfoBlock relies on
            // this when it moves between reading and writing.
            bw = new BinaryWriter(fs);

            try
            {
                byte[] data = CreateInfoBlock(newTags);
                if (!ReplaceInfoBlock(data))
                    RaiseCustomException("Failed replacing info block");
            }
            finally
            {
                // Closing the reader closes fs as well, ending the read-write open made by
                // ReadAVI.
                br.Close();
                bw.Close();
            }
            return true;
        }

        public static int GetVersion()
        {
            return version;
        }

        /// <summary>
        /// Always throws an AVILibException carrying the message.
        /// </summary>
        private static void RaiseCustomException(string message)
        {
            throw new AVILibException(message);
        }

        /// <summary>
        /// Maps an INFO entry id to its field in tags; ids not listed are ignored, and a repeated
        /// id keeps the last value.
        /// </summary>
        private static void DecodeTag(ref AVITags tags, string tagName, string tagValue)
        {
            switch (tagName)
            {
                case "INAM":
                    tags.name = tagValue;
                    break;
                case "IART":
                    tags.artist = tagValue;
                    break;
                case "ISTR":
                    tags.cast = tagValue;
                    break;
                case "IPRO":
                    tags.producer = tagValue;
                    break;
                case "IWRI":
                    tags.screenwriter = tagValue;
                    break;
                case "ISTD":
                    tags.studio = tagValue;
                    break;
                case "ICMT":
                    tags.comment = tagValue;
                    break;
                case "IGNR":
                    tags.genre = tagValue;
                    break;
                case "ICRD":
                    tags.releaseDate = tagValue;
                    break;
                case "IRTD":
                    tags.contentRating = tagValue;
                    break;
                case "ICOP":
                    tags.copyright = tagValue;
                    break;
                case "ISFT":
                    tags.encodingTool = tagValue;
                    break;
                case "ITCH":
                    tags.encodedBy = tagValue;
                    break;
                case "IKEY":
                    tags.keywords = tagValue;
                    break;
            }
        }

        /// <summary>
        /// Opens the file for read and write, checks the RIFF and AVI headers and walks the
        /// top-level chunks up to aviEnd. keepOpen leaves fs and br open for WriteAVI. Any
        /// exception inside the walk, including the header checks, closes the reader and is raised
        /// again as AVILibException with the same message.
        /// </summary>
        private static void ReadAVI(string filename, bool keepOpen)
        {
            // JunkListSize is not reset, as it is read only when JunkListSizeOffset is set.
            infoOffset = JunkOffset = JunkListSizeOffset = -1; // always reset these in case of multiple read/write
            tags = new AVITags();

            fs = File.Open(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            br = new BinaryReader(fs);

            try
            {

                string str = ReadFourCC();
                if (str != "RIFF")
                {
                    RaiseCustomException("Not a valid AVI file");
                    return;
                }

                // aviEnd is the offset of the size field plus the size value read from it.
                long aviEnd = br.BaseStream.Position;   // in case there's anything after top level chunk
                aviEnd += br.ReadUInt32();
                str = ReadFourCC(); // "AVI "
                if (str != "AVI ")
                {
                    RaiseCustomException("Not a valid AVI file.");
                    return;
                }

                while (br.BaseStream.Position < aviEnd)
                {
                    // Chunks start on even offsets, so an odd position means a pad byte follows
                    // the previous chunk's data.
                    if (br.BaseStream.Position % 2 != 0)    // padding byte
                        br.BaseStream.Position += 1;
                    str = ReadFourCC();
                    long len = br.ReadUInt32();

                    switch (str)
                    {
                        case "LIST":
                            // topLevel marks lists directly under RIFF, whose trailing JUNK may be
                            // claimed by ReadSubListItems.
                            ReadList(len, true);
                            break;
                        case "JUNK":
                            // Only the first top-level JUNK is kept here; Position - 8 backs up
                            // over the id and size just read to the chunk header.
                            if (JunkOffset == -1)
                                JunkOffset = br.BaseStream.Position - 8;
                            br.BaseStream.Seek(len, SeekOrigin.Current);
                            break;
                        default:
                            br.BaseStream.Seek(len, SeekOrigin.Current);
                            break;
                    }

                }

            }
            catch (Exception e)
            {
                br.Close();
                RaiseCustomException(e.Message);
            }


            // Tags can only be written into an existing INFO list or into JUNK space, so a file
            // with neither is refused even on a plain read.
            if (infoOffset == -1 && JunkOffset == -1)
            {
                br.Close();
                RaiseCustomException("No INFO or JUNK block, can not be tagged.");
            }

            // Closing br closes fs as well.
            if (!keepOpen)
                br.Close();

        }

        /// <summary>
        /// Called with the reader just past a LIST size field, with len as that size, so end is one
        /// past the list's last byte. The first id read is the list type: INFO goes to ReadInfo,
        /// and any other type hands the rest of the list to ReadSubListItems. Example: len 0x1000
        /// with data at P gives end P+0x1000, and after the type is read, P+4+0x1000-4 is that same
        /// end.
        /// </summary>
        private static void ReadList(long len, bool topLevel = false)
        {
            // Offset of this list's size field, passed on so a trailing JUNK can later be cut off
            // from this list.
            long listSizeOffset = br.BaseStream.Position - 4;  // currently offset by length and identifier (8 bytes)
            long end = br.BaseStream.Position + len;

            while (br.BaseStream.Position < end)
            {
                if (br.BaseStream.Position % 2 != 0)    // padding byte
                    br.BaseStream.Position += 1;
                var fourCC = ReadFourCC();

                switch (fourCC)
                {
                    case "LIST":
                        // A type field reading LIST is taken as a nested header, with its size in
                        // the next four bytes.
                        long size = br.ReadUInt32();
                        ReadList(size);
                        break;
                    case "INFO":
                        if (infoOffset == -1)
                            infoOffset = br.BaseStream.Position - 12; // save for rewrite later
                        // len - 4 leaves out the four bytes of the INFO type already read, so
                        // ReadInfo stops at the list's end.
                        ReadInfo(len - 4);
                        break;
                    default:
                        ReadSubListItems(br.BaseStream.Position + len - 4, listSizeOffset, len, topLevel);
                        break;
                }
            }

        }

        /// <summary>
        /// Reads each id, size and value entry up to end and decodes it into tags. The size is
        /// rounded up to even and turned into an absolute end offset. The seek after ReadZString
        /// lands there even when the string stops early at a null. Example: INAM with size 5 ends 6
        /// bytes after its size field.
        /// </summary>
        private static void ReadInfo(long len)
        {
            long end = br.BaseStream.Position + len;

            while (br.BaseStream.Position < end)
            {
                string fourCC = ReadFourCC();
                long size = br.ReadUInt32();
                if (size % 2 != 0)  // word align
                    size += 1;
                size += br.BaseStream.Position;
                string tagValue = ReadZString(size);

                DecodeTag(ref tags, fourCC, tagValue);

                br.BaseStream.Seek(size, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Reads characters up to a null or endPos, whichever comes first; the null is consumed but
        /// not kept. Characters are decoded with the reader's default UTF-8 encoding.
        /// </summary>
        private static string ReadZString(long endPos)
        {
            var charList = new List<char>();

            while (br.BaseStream.Position < endPos)
            {
                char cRead = br.ReadChar();
                if (cRead == '\0')
                    break;
                charList.Add(cRead);
            }
            return new string(charList.ToArray());
        }

        /// <summary>
        /// Walks the children of a non-INFO list up to endPos, recursing into nested lists and
        /// skipping other chunks. A JUNK chunk that reaches endPos in a list directly under RIFF is
        /// recorded as the JUNK to use. Its enclosing list's size field offset and size are stored
        /// with it, replacing any JUNK recorded so far.
        /// </summary>
        private static void ReadSubListItems(long endPos, long lastListSizeOffset, long lastListSize, bool topLevel = false)
        {

            while (br.BaseStream.Position < endPos)
            {
                if (br.BaseStream.Position % 2 != 0)    // padding byte
                    br.BaseStream.Position += 1;
                var fourCC = ReadFourCC();
                long len = br.ReadUInt32();

                if (fourCC == "LIST")
                {
                    ReadList(len);
                }
                else if (fourCC == "JUNK")
                {
                    // Position + len reaches endPos only for the last chunk of the list.
                    if (topLevel && br.BaseStream.Position + len >= endPos) // skip any JUNK inside odml block
                    {
                        // only want to keep 1st close to top level JUNK block the one that can double as an INFO block
                        JunkListSizeOffset = lastListSizeOffset;
                        JunkListSize = lastListSize;
                        JunkOffset = br.BaseStream.Position - 8;
                    }
                    br.BaseStream.Seek(len, SeekOrigin.Current);
                }
                else
                {
                    br.BaseStream.Seek(len, SeekOrigin.Current);
                }
            }
        }

        /// <summary>
        /// Reads four characters through the reader's encoding; near the end of the stream fewer
        /// may come back, giving a shorter string.
        /// </summary>
        private static string ReadFourCC()
        {
            return new string(br.ReadChars(4));
        }

        /// <summary>
        /// Writes each character with the writer's encoding, one byte per ASCII character.
        /// </summary>
        private static void WriteFourCC(string fourcc)
        {
            var bytes = fourcc.ToCharArray();
            foreach (var b in bytes)
                bw.Write(b);
        }

        /// <summary>
        /// Appends each character as one byte; Convert.ToByte throws for characters above 255,
        /// which the fixed ids here never contain.
        /// </summary>
        private static void PutFourCC(string fourcc, ref List<byte> data)
        {
            var bytes = fourcc.ToCharArray();
            foreach (var b in bytes)
                data.Add(Convert.ToByte(b));
        }

        /// <summary>
        /// Appends a size field and a null-terminated value whose data length is always even. The
        /// ASCII round trip turns each non-ASCII character into a question mark. Example: Test has
        /// 4 chars, is padded to 5, and writes size 6 and then 6 bytes; Abc writes size 4 and 4
        /// bytes. The size comes from BitConverter, so it is in the machine's byte order.
        /// </summary>
        private static void PutZString(String s, ref List<byte> data)
        {
            s = Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(s));
            var bytes = s.ToCharArray();
            // An even-length string gets one extra null char so that, with the terminator, the
            // data length is even.
            if (bytes.Length % 2 == 0)
                Array.Resize(ref bytes, bytes.Length + 1);
            var len = BitConverter.GetBytes(bytes.Length + 1);
            foreach (var b in len)
                data.Add(b);
            foreach (var b in bytes)
                data.Add(Convert.ToByte(b));
            data.Add(0);
        }

        /// <summary>
        /// Builds the payload of a LIST INFO chunk: the INFO type followed by the entries, without
        /// the LIST id and size, so its length is the value ReplaceInfoBlock writes as the list
        /// size.
        /// </summary>
        private static byte[] CreateInfoBlock(AVITags tags)
        {
            List<byte> byteList = new List<byte>();

            // LIST INFO
            PutFourCC("INFO", ref byteList);
            // now name value pairs
            CreateTags(ref byteList, tags);

            return byteList.ToArray();
        }
        /// <summary>
        /// Grows the LIST at offset over a JUNK chunk that directly follows it by adding that
        /// chunk's size plus its 8-byte header to the list size. Returns true when it merged one,
        /// so the caller's loop absorbs a run of JUNK chunks. Example: a list of size 100 followed
        /// by JUNK of size 200 gets size 308.
        /// </summary>
        private static bool ExpandListBlock(long offset)
        {
            // passed offset should point to start of an odml LIST
            // if next up is JUNK, then we can convert that to an LIST to expand the sublists
            br.BaseStream.Seek(offset, SeekOrigin.Begin);
            string str = ReadFourCC();
            if (str != "LIST")
            {
                RaiseCustomException("ExpandListBlock called but infoOffset doesn't point to a LIST");
                return false;
            }
            long listSize = br.ReadUInt32();
            br.BaseStream.Seek(listSize, SeekOrigin.Current);
            str = ReadFourCC();
            if (str == "JUNK")
            {
                // listSize guaranteed to fit
                listSize += br.ReadUInt32() + 8;
                bw.BaseStream.Seek(offset + 4, SeekOrigin.Begin);
                bw.Write((int)listSize);
                bw.Flush();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes the INFO payload into the INFO list. When there is no INFO list, or it stays too
        /// small after growing, the chosen JUNK chunk is turned into a LIST and used instead.
        /// Returns false when neither space fits.
        /// </summary>
        private static bool ReplaceInfoBlock(byte[] data)
        {
            // without an INFO block the first top level JUNK block is turned into a LIST to hold it
            // any spare bytes after the new INFO block become a new JUNK block
            bool stoppedAtTopLevel = false;
            while (true)
            {
                long listSize;
                if (infoOffset == -1)
                {
                    if (JunkOffset == -1)
                        RaiseCustomException("No INFO or top level JUNK block, can not be tagged.");
                    // The +4 skips the JUNK id to reach its size field.
                    br.BaseStream.Seek(JunkOffset + 4, SeekOrigin.Begin);
                    listSize = br.ReadInt32();
                    restoreOffset = JunkOffset;
                    restoreLen = listSize;
                    // Below 36 bytes the JUNK chunk is refused.
                    if (listSize < 36)
                        RaiseCustomException("No INFO block and first JUNK block too small");
                    stoppedAtTopLevel = true;
                    try
                    {
                        if (JunkListSizeOffset != -1) // a JUNK block found at top level has no list to leave
                        {
                            bw.BaseStream.Seek(JunkListSizeOffset, SeekOrigin.Begin);
                            // Cutting the JUNK chunk and its header off the enclosing list makes
                            // it a sibling after that list; example: list size 1000 with JUNK of
                            // size 200 becomes 792.
                            JunkListSize -= listSize + 8;
                            bw.Write((int)JunkListSize);
                        }
                        // Only the id changes, so the JUNK size becomes the new list's size and
                        // its old bytes become its contents.
                        bw.BaseStream.Position = JunkOffset;
                        WriteFourCC("LIST");
                        infoOffset = JunkOffset;
                        bw.Flush();
                    }
                    catch (Exception e)
                    {
                        // Puts the original JUNK id and size back before raising.
                        bw.BaseStream.Seek(restoreOffset, SeekOrigin.Begin);
                        WriteFourCC("JUNK");
                        bw.Write((int)restoreLen);
                        RaiseCustomException("Failed trying to turn JUNK block into LIST, Error = " + e.Message);
                    }
                }

                while (ExpandListBlock(infoOffset)) ;

                // Runs after the list has absorbed any following JUNK; its current size is read
                // again, and restoreOffset and restoreLen let the catch write it back.
                br.BaseStream.Seek(infoOffset + 4, SeekOrigin.Begin);
                listSize = br.ReadInt32();
                restoreOffset = infoOffset;
                restoreLen = listSize;
                try
                {
                    // Either the payload fills the list exactly, or more than 8 bytes are left so
                    // a JUNK header fits after it. Example: size 300 and a 120-byte payload write
                    // size 120, the payload, then JUNK of size 172; a size from 121 to 128 takes
                    // the other path.
                    if (listSize == data.Length || listSize > data.Length + 8)
                    {
                        // Position - 4 is the size field just read, since reader and writer share
                        // the stream.
                        bw.BaseStream.Position = br.BaseStream.Position - 4;
                        bw.Write(data.Length);
                        bw.Write(data);
                        listSize -= data.Length + 8;
                        // An exact fit gives -8 here and writes no JUNK header.
                        if (listSize >= 0)
                        {
                            WriteFourCC("JUNK");
                            bw.Write((int)listSize);
                        }
                        bw.Flush();
                        return true;
                    }
                    // look for the JUNK jank to turn into an INFO block as we're replacing it/expanding it anyway
                    if (JunkOffset != -1)
                    {
                        // The list is too small: it is marked JUNK again, keeping its size, so its
                        // space stays in the file as filler.
                        br.BaseStream.Seek(infoOffset, SeekOrigin.Begin);
                        string infoFourCC = ReadFourCC();
                        if (infoFourCC == "LIST")
                        {
                            bw.BaseStream.Seek(infoOffset, SeekOrigin.Begin);
                            WriteFourCC("JUNK");
                        }
                        if (stoppedAtTopLevel)
                            return false; // the JUNK block is too small as well, it stays JUNK
                        infoOffset = -1; // don't want to search for more LIST blocks and shrink them anymore
                        // Loops back to convert the recorded JUNK chunk and try again with the
                        // same payload.
                        continue;
                    }
                    return false; // don't want to start deleting stuff
                }
                catch (Exception e)
                {
                    // Writes a JUNK header with the saved offset and size before raising.
                    bw.BaseStream.Seek(restoreOffset, SeekOrigin.Begin);
                    WriteFourCC("JUNK");
                    bw.Write((int)restoreLen);
                    RaiseCustomException("Failed trying to turn JUNK block into LIST, Error = " + e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Fills each field of tag1 whose flag is clear from tag2 when tag2 has a non-null value,
        /// and sets the flag so the value is written. Fields the caller flagged keep the caller's
        /// value even when it is null or empty, which makes CreateNameValue leave that entry out.
        /// </summary>
        private static void MergeTags(ref AVITags tag1, AVITags tag2)
        {
            if (!tag1.nameToggle && tag2.name != null)
            {
                tag1.name = tag2.name;
                tag1.nameToggle = true;
            }
            if (!tag1.artistToggle && tag2.artist != null)
            {
                tag1.artist = tag2.artist;
                tag1.artistToggle = true;
            }
            if (!tag1.castToggle && tag2.cast != null)
            {
                tag1.cast = tag2.cast;
                tag1.castToggle = true;
            }
            if (!tag1.screenwriterToggle && tag2.screenwriter != null)
            {
                tag1.screenwriter = tag2.screenwriter;
                tag1.screenwriterToggle = true;
            }
            if (!tag1.producerToggle && tag2.producer != null)
            {
                tag1.producer = tag2.producer;
                tag1.producerToggle = true;
            }
            if (!tag1.studioToggle && tag2.studio != null)
            {
                tag1.studio = tag2.studio;
                tag1.studioToggle = true;
            }
            if (!tag1.commentToggle && tag2.comment != null)
            {
                tag1.comment = tag2.comment;
                tag1.commentToggle = true;
            }
            if (!tag1.genreToggle && tag2.genre != null)
            {
                tag1.genre = tag2.genre;
                tag1.genreToggle = true;
            }
            if (!tag1.releaseDateToggle && tag2.releaseDate != null)
            {
                tag1.releaseDate = tag2.releaseDate;
                tag1.releaseDateToggle = true;
            }
            if (!tag1.contentRatingToggle && tag2.contentRating != null)
            {
                tag1.contentRating = tag2.contentRating;
                tag1.contentRatingToggle = true;
            }
            if (!tag1.copyrightToggle && tag2.copyright != null)
            {
                tag1.copyright = tag2.copyright;
                tag1.copyrightToggle = true;
            }
            if (!tag1.encodingToolToggle && tag2.encodingTool != null)
            {
                tag1.encodingTool = tag2.encodingTool;
                tag1.encodingToolToggle = true;
            }
            if (!tag1.encodedByToggle && tag2.encodedBy != null)
            {
                tag1.encodedBy = tag2.encodedBy;
                tag1.encodedByToggle = true;
            }
            if (!tag1.keywordsToggle && tag2.keywords != null)
            {
                tag1.keywords = tag2.keywords;
                tag1.keywordsToggle = true;
            }
        }

        /// <summary>
        /// Appends one INFO entry. A null or empty value writes nothing, so a flagged empty field
        /// drops that entry from the file. A zero byte is added when the list length is odd,
        /// keeping the next entry on an even offset.
        /// </summary>
        private static void CreateNameValue(ref List<byte> byteList, string tag, string value)
        {
            if (tag == null || tag == "" ||
                value == null || value == "")
                return;

            PutFourCC(tag, ref byteList);
            PutZString(value, ref byteList);

            if (byteList.Count % 2 != 0)  // word align
                byteList.Add(0);
        }

        /// <summary>
        /// Appends one entry per flagged field in a fixed order, skipping the rest.
        /// </summary>
        private static byte[] CreateTags(ref List<byte> byteList, AVITags tags)
        {
            if (tags.nameToggle)
                CreateNameValue(ref byteList, "INAM", tags.name);
            if (tags.artistToggle)
                CreateNameValue(ref byteList, "IART", tags.artist);
            if (tags.castToggle)
                CreateNameValue(ref byteList, "ISTR", tags.cast);
            if (tags.screenwriterToggle)
                CreateNameValue(ref byteList, "IWRI", tags.screenwriter);
            if (tags.producerToggle)
                CreateNameValue(ref byteList, "IPRO", tags.producer);
            if (tags.studioToggle)
                CreateNameValue(ref byteList, "ISTD", tags.studio);
            if (tags.commentToggle)
                CreateNameValue(ref byteList, "ICMT", tags.comment);
            if (tags.genreToggle)
                CreateNameValue(ref byteList, "IGNR", tags.genre);
            if (tags.releaseDateToggle)
                CreateNameValue(ref byteList, "ICRD", tags.releaseDate);
            if (tags.contentRatingToggle)
                CreateNameValue(ref byteList, "IRTD", tags.contentRating);
            if (tags.copyrightToggle)
                CreateNameValue(ref byteList, "ICOP", tags.copyright);
            if (tags.encodingToolToggle)
                CreateNameValue(ref byteList, "ISFT", tags.encodingTool);
            if (tags.encodedByToggle)
                CreateNameValue(ref byteList, "ITCH", tags.encodedBy);
            if (tags.keywordsToggle)
                CreateNameValue(ref byteList, "IKEY", tags.keywords);

            return byteList.ToArray();
        }
    }

    /// <summary>
    /// Raised by RaiseCustomException for format and write errors and for exceptions rewrapped
    /// inside the walk in ReadAVI.
    /// </summary>
    public class AVILibException : ApplicationException
    {
        public AVILibException(string message)
            : base(message)
        {

        }
    }
}
