/*
 * Reads and rewrites the metadata of a Matroska (EBML) file in place: text tags, one attached
 * cover image and a chapter list. OpenFile walks element headers from the start of the file,
 * sending each ID through Elements to a handler in ProcessorFunctions, which records where the
 * Segment, SeekHead and Seek targets lie; the first Cluster ends the walk, and FillTags then
 * parses those targets into an MKVTags value. WriteMKV merges the caller's tags with the file's,
 * rebuilds Tags, Attachments and Chapters, places each with ReplaceBlock, grows the Segment size
 * and rebuilds the SeekHead. Offsets, flags, reader and writer are static fields reset by
 * OpenFile, so calls must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

/*
    Header: http://matroska.sourceforge.net/technical/specs/index.html
    */
            
namespace MKVLibrary
{
    /// <summary>
    /// The public entry points are ReadMKVTags, WriteMKV and GetVersion, alongside the public data
    /// structs and the duration field; every other member works on the shared static state that
    /// OpenFile sets up.
    /// </summary>
    public class MKVLib
    {
        private const Int32 Version = 1;

        /// <summary>
        /// Indexes ProcessorFunctions. Max is not a handler but the count used to size that array,
        /// so a new handler needs a value added before Max and an assignment in the static
        /// constructor.
        /// </summary>
        enum EPIndex
        {
            ProcessSubElements = 0,
            SkipElement,
            Segment,
            SeekHead,
            Seek,
            SeekID,
            SeekPosition,
            Cluster,
            Info,
            TimecodeScale,
            Duration,
            Max
        }

        /// <summary>
        /// One row of the Elements table: the hex ID string in the form GetID builds it, a readable
        /// name, and which handler processes that element's data.
        /// </summary>
        private struct MKElement
        {
            public String ID;
            public String FriendlyName;
            public EPIndex processor;

            public MKElement(String i, String fn, EPIndex ep)
            {
                ID = i;
                FriendlyName = fn;
                processor = ep;
            }
        }

        /// <summary>
        /// Handler signature. It is called right after GetID has read an element header, with the
        /// stream at the first data byte and len holding the data size. Each handler must leave the
        /// stream at the end of that data, by reading, skipping or descending, unless it sets
        /// readComplete; otherwise the caller's loop would not land on the next header.
        /// </summary>
        private delegate void ElementProcessor(Int64 len);

        /// <summary>
        /// One chapter. The times are written as value × 1,000,000 into elements that Matroska
        /// defines in nanoseconds, so they are milliseconds; GetChapters divides by the same
        /// factor, truncating.
        /// </summary>
        public struct chapData
        {
            public String title;
            public UInt32 startTime;
            public UInt32 endTime;
        }

        /// <summary>
        /// One attached file, as CreateAttachments writes it and GetCoverArt reads it.
        /// CreateAttachments encodes filename and mimeType and copies data, so all three must be
        /// set before writing.
        /// </summary>
        public struct coverData
        {
            public String filename;
            public String mimeType;
            public Byte[] data;
        }

        /*
         * MKVTags members
         * 
         * To set a Tag, the coresponding Tag Toggle must be set to true.
         * Otherwise, when writing the Tags, the Tag will be removed from
         * the file.
         * 
         */
        public struct MKVTags
        {
            public String name;
            public String artist;
            public String director;
            public String producer;
            public String screenWriter;
            public String studio;
            public String comment;
            public String genre;
            public String releaseDate;
            public String kind;
            public String description;
            public String longDescription;
            public String contentRating;
            public String sortName;
            public String copyright;
            public String encodingTool;
            public String encodedBy;
            public String keywords;
            /// <summary>
            /// FillTags fills this as duration × timecodeScale / 1,000,000, which gives
            /// milliseconds when the scale is nanoseconds per tick; the default scale of 1,000,000
            /// yields the Duration value itself. WriteData never writes this field.
            /// </summary>
            public Int64 duration;
            /// <summary>
            /// Null when the file has no titled chapters. On write, entries with a null title are
            /// left out.
            /// </summary>
            public chapData[] chapters;
            public coverData coverArt;

            public bool nameToggle;
            public bool artistToggle;
            public bool directorToggle;
            public bool producerToggle;
            public bool screenwriterToggle;
            public bool studioToggle;
            public bool commentToggle;
            public bool genreToggle;
            public bool releaseDateToggle;
            public bool kindToggle;
            public bool descriptionToggle;
            public bool longDescriptionToggle;
            public bool contentRatingToggle;
            public bool sortNameToggle;
            public bool copyrightToggle;
            public bool encodingToolToggle;
            public bool encodedByToggle;
            public bool keywordsToggle;
            /// <summary>
            /// When set, WriteData replaces the Chapters element with these chapters, or turns an
            /// existing one into a Void if chapters is null or empty. When clear, the chapters in
            /// the file are left as they are.
            /// </summary>
            public bool chaptersToggle;
            /// <summary>
            /// The same rule applies to the attachment. Set with non-null coverArt.data replaces or
            /// adds it, set with null data voids an existing Attachments element, and clear leaves
            /// the file's attachment alone. MergeTags never sets this toggle or chaptersToggle.
            /// </summary>
            public bool coverArtToggle;
        }

        /// <summary>
        /// Header of one element as GetID parsed it. After GetID returns, the stream sits at offset
        /// + IDLen + dsLen, which is the first data byte.
        /// </summary>
        private struct MKID
        {
            public String ID; //ID Value
            public Int64 offset; //Offset from beginning of file
            public Int64 len; //data size
            public Int32 IDLen; //Length of ID Field
            public Int32 dsLen; //Length of 'data size' field

            public MKID(String i, Int64 o, Int64 l, Int32 idl, Int32 d)
            {
                ID = i;
                offset = o;
                len = l;
                IDLen = idl;
                dsLen = d;
            }
        }

        /// <summary>
        /// Entry of backTrace for an element being processed. Its offset is where the header
        /// begins, which SeekHead and Segment read back from backTrace.Last.
        /// </summary>
        private struct stackElement
        {
            public String ID;
            public Int64 len;
            public Int64 offset;
            public Boolean CRC;

            public stackElement(String i, Int64 l, Int64 o, Boolean b)
            {
                ID = i;
                len = l;
                offset = o;
                CRC = b;
            }
        }

        /// <summary>
        /// Marker pushed by CreatePrimarySeekHead. len is the SeekHead buffer length once the Seek
        /// for elemID has been placed, and elemID 0 marks the length before any such Seek, so
        /// popping entries gives earlier lengths to cut back to.
        /// </summary>
        private struct elemWrittenStackElement
        {
            public Int32 len;
            public Int64 elemID;

            public elemWrittenStackElement(Int32 l, Int64 i)
            {
                len = l;
                elemID = i;
            }
        }

        /// <summary>
        /// Keys are element IDs in the form GetID builds, each byte as uppercase hex. Any ID
        /// missing here is skipped with SkipElement, so only the Segment, SeekHead, Seek and Info
        /// subtrees are descended into; the EBML header and Voids are stepped over, and Cluster
        /// ends the walk.
        /// </summary>
        private static Dictionary<String, MKElement> Elements = new Dictionary<String, MKElement>()
        {
            {"1A45DFA3", new MKElement("1A45DFA3", "EBML", EPIndex.SkipElement)},
            {"EC", new MKElement("EC", "Void", EPIndex.SkipElement)},
            {"1549A966", new MKElement("1549A966", "Info", EPIndex.Info)},
            {"4489", new MKElement("4489", "Duration", EPIndex.Duration)},
            {"2AD7B1", new MKElement("2AD7B1", "TimecodeScale", EPIndex.TimecodeScale)},          
            {"18538067", new MKElement("18538067", "Segment", EPIndex.Segment)},
            {"4DBB", new MKElement("4DBB", "Seek", EPIndex.Seek)},
            {"114D9B74", new MKElement("114D9B74", "SeekHead", EPIndex.SeekHead)},
            {"53AB", new MKElement("53AB", "SeekID", EPIndex.SeekID)},
            {"53AC", new MKElement("53AC", "SeekPosition", EPIndex.SeekPosition)},
            {"1F43B675", new MKElement("1F43B675", "Cluster", EPIndex.Cluster)}
        };

        /// <summary>
        /// Holds the handler for each EPIndex value; the static constructor fills it in.
        /// </summary>
        private static ElementProcessor[] ProcessorFunctions = new ElementProcessor[(Int32)EPIndex.Max];
        
        /// <summary>
        /// Absolute file offsets of element headers, -1 until a Seek for that element is found;
        /// ReplaceBlock and WriteData move or clear them. Each paired Written flag is true once
        /// CreatePrimarySeekHead has found room for its Seek in the primary SeekHead, or there is
        /// nothing to point to. False means CreateSecondarySeekHead must list it.
        /// </summary>
        private static Int64 attachmentsOffset = -1;
        private static Boolean attachmentsWritten = false;
        private static Int64 chaptersOffset = -1;
        private static Boolean chaptersWritten = false;
        private static Int64 clustersOffset = -1;
        private static Boolean clustersWritten = false;
        private static Int64 cuesOffset = -1;
        private static Boolean cuesWritten = false;
        private static UTF8Encoding encoding = new UTF8Encoding();
        /// <summary>
        /// SeekID value of the Seek being parsed, consumed by SeekPosition. SeekID must come before
        /// SeekPosition inside a Seek for the pair to be matched.
        /// </summary>
        private static Int64 lastSeekID = 0;
        /// <summary>
        /// Absolute offset of the Segment's first data byte. Every SeekPosition is stored relative
        /// to it, so SeekPosition adds it on reading and CreateSeek subtracts it on writing.
        /// </summary>
        private static Int64 segmentDataOffset = -1;
        private static Int64 segmentInfoOffset = -1;
        private static Boolean segmentInfoWritten = false;
        /// <summary>
        /// Offset of the Segment header itself. IncreaseSegmentSize reads its size field at
        /// segmentOffset + 4, after the four-byte Segment ID.
        /// </summary>
        private static Int64 segmentOffset = -1;
        /// <summary>
        /// Offset of a SeekHead reached through a Seek inside the primary one. It is -1 when there
        /// is none, or once CreatePrimarySeekHead has voided it for rewriting.
        /// </summary>
        private static Int64 secondarySeekHeadOffset = -1;
        /// <summary>
        /// Offset of the first SeekHead met while parsing, the one RewriteSeekHead rewrites in
        /// place.
        /// </summary>
        private static Int64 seekHeadOffset = -1;
        private static Int64 tagsOffset = -1;
        private static Boolean tagsWritten = false;
        private static Int64 tracksOffset = -1;
        private static Boolean tracksWritten = false;

        /// <summary>
        /// Set by CreatePrimarySeekHead when its final layout holds every Seek without pointing to
        /// a secondary SeekHead. RewriteSeekHead reads it to decide whether to write one.
        /// </summary>
        private static Boolean NoSecondarySeekNeeded = false;
        /// <summary>
        /// Set by Cluster. Every parsing loop stops once it is true, which ends the walk at the
        /// first Cluster.
        /// </summary>
        private static Boolean readComplete = false;
        /// <summary>
        /// OpenFile sets this to 1,000,000 before parsing, so files without a TimecodeScale element
        /// still give FillTags a scale.
        /// </summary>
        private static Int64 timecodeScale;
        /// <summary>
        /// Segment Duration from Info as read by Duration, in TimecodeScale ticks.
        /// </summary>
        public static Single duration;

        /// <summary>
        /// Headers of the elements currently being processed, innermost last. OpenFile and
        /// ProcessSubElements push one before calling a handler and pop it after.
        /// </summary>
        private static LinkedList<stackElement> backTrace = new LinkedList<stackElement>();

        /// <summary>
        /// The reader and writer are opened on the same file with FileShare.ReadWrite so both can
        /// be live at once. PutDataSize and ExpandBlock use both on the same offsets.
        /// </summary>
        private static BinaryReader br;
        private static BinaryWriter bw;

        /// <summary>
        /// Binds each EPIndex to its handler; an index left unassigned would be null and throw when
        /// dispatched.
        /// </summary>
        static MKVLib()
        {
            Array.Resize<ElementProcessor>(ref ProcessorFunctions, (Int32)EPIndex.Max);
            ProcessorFunctions[(Int32)EPIndex.ProcessSubElements] = ProcessSubElements;
            ProcessorFunctions[(Int32)EPIndex.SkipElement] = SkipElement;
            ProcessorFunctions[(Int32)EPIndex.Segment] = Segment;
            ProcessorFunctions[(Int32)EPIndex.Info] = Info;
            ProcessorFunctions[(Int32)EPIndex.TimecodeScale] = TimecodeScale;
            ProcessorFunctions[(Int32)EPIndex.Duration] = Duration;
            ProcessorFunctions[(Int32)EPIndex.SeekHead] = SeekHead;
            ProcessorFunctions[(Int32)EPIndex.Seek] = Seek;
            ProcessorFunctions[(Int32)EPIndex.SeekID] = SeekID;
            ProcessorFunctions[(Int32)EPIndex.SeekPosition] = SeekPosition;
            ProcessorFunctions[(Int32)EPIndex.Cluster] = Cluster;
        }

        /// <summary>
        /// Appends the four bytes of data most significant first, by reversing BitConverter's
        /// little-endian order; for example, 0x1254C367 becomes 12 54 C3 67. It always writes four
        /// bytes, matching the 0x84 size that CreateSeek writes before it.
        /// </summary>
        private static void AddIntToList(ref List<Byte> listData, Int32 data)
        {
            Byte[] b = BitConverter.GetBytes(data);

            for(Int32 i = b.Length - 1; i >= 0; i--)
            {
                listData.Add(b[i]);
            }
        }

        /// <summary>
        /// Writes the eight-byte big-endian form of data, matching the 0x88 size that CreateSeek
        /// writes for SeekPosition.
        /// </summary>
        private static void AddLongToList(ref List<Byte> listData, Int64 data)
        {
            Byte[] b = BitConverter.GetBytes(data);

            for (Int32 i = b.Length - 1; i >= 0; i--)
            {
                listData.Add(b[i]);
            }
        }

        /// <summary>
        /// Decides, after one Seek may have been appended, whether the SeekHead buffer can keep
        /// growing. It returns true to stop in two cases: data fills maxSize exactly, or fewer than
        /// three bytes would be left, too few for the Void that later fills the gap. In the second
        /// case the last Seek is cut off by trimming back to len, and its flag is cleared.
        /// Otherwise len advances to the new length and false means continue. Example: with maxSize
        /// 100, a length of 99 trims, while 97 continues with len 97.
        /// </summary>
        private static Boolean CheckSeekLength(ref Boolean written, ref List<Byte> data, Int64 maxSize, ref Int32 len)
        {
            if (data.Count == maxSize)
            {
                //If this block fits just right
                written = true;
                return true;
            }
            else if (data.Count > maxSize - 3)
            {
                //If the block is small enough to fit, but too big to use as is
                data.RemoveRange(len, data.Count - len);
                written = false;
                return true;
            }
            else
            {
                len = data.Count;
                written = true;
                return false;
            }
        }

        /// <summary>
        /// Reached at the first Cluster, which ends parsing. A SeekHead must already have been
        /// seen, since every later step depends on it.
        /// </summary>
        private static void Cluster(Int64 len)
        {
            if (seekHeadOffset == -1)
            {
                RaiseCustomException("No SeekHead before first cluster");
                return;
            }
            readComplete = true;
        }

        /// <summary>
        /// Builds a complete Attachments element holding one AttachedFile with FileName,
        /// FileMimeType and FileData children. Sizes are worked out from the inside out, because
        /// each size field's width depends on the length it encodes. Example: a 5-byte name, a
        /// 10-byte MIME type and 1000 data bytes give 6 + 5 + 10 + 1000 + 1 + 1 + 2 = 1025 for the
        /// AttachedFile payload, 1025 + 2 + 2 = 1029 for the Attachments payload, and an array of
        /// 1029 + 4 + 2 = 1035 bytes.
        /// </summary>
        private static Byte[] CreateAttachments(coverData cd)
        {
            Int32 i;

            Byte[] filenameBytes = encoding.GetBytes(cd.filename);
            Byte[] mimeTypeBytes = encoding.GetBytes(cd.mimeType);

            Byte[] DataSizeFilename = CreateDataSizeField(filenameBytes.Length);
            Byte[] DataSizeMimeType = CreateDataSizeField(mimeTypeBytes.Length);
            Byte[] DataSizeData= CreateDataSizeField(cd.data.Length);

            // The 6 covers the three two-byte child IDs.
            Int32 AttachedFileSize = 6 + filenameBytes.Length + mimeTypeBytes.Length + cd.data.Length +
                DataSizeFilename.Length + DataSizeMimeType.Length + DataSizeData.Length;

            Byte[] DataSizeAttachedFile = CreateDataSizeField(AttachedFileSize);
            // Adds the AttachedFile's own two-byte ID and its size field, giving the Attachments
            // payload.
            AttachedFileSize += 2 + DataSizeAttachedFile.Length;

            Byte[] DataSizeAttachmentsSection = CreateDataSizeField(AttachedFileSize);

            // The 4 is the Attachments ID.
            Byte[] FileBytes = new Byte[AttachedFileSize + 4 + DataSizeAttachmentsSection.Length];

            FileBytes[0] = 0x19;
            FileBytes[1] = 0x41;
            FileBytes[2] = 0xA4;
            FileBytes[3] = 0x69;

            Int32 index = 4;
            // CreateDataSizeField returns its bytes least significant first, so every size field
            // is copied in reverse to put it in file order.
            for (i = DataSizeAttachmentsSection.Length - 1; i >= 0; i--)
            {
                FileBytes[index++] = DataSizeAttachmentsSection[i];
            }
            FileBytes[index++] = 0x61; //intro to AttachedFile
            FileBytes[index++] = 0xA7;

            for (i = DataSizeAttachedFile.Length - 1; i >= 0; i--)
            {
                FileBytes[index++] = DataSizeAttachedFile[i];
            }
            FileBytes[index++] = 0x46;
            FileBytes[index++] = 0x6E;

            for (i = DataSizeFilename.Length - 1; i >= 0; i--)
            {
                FileBytes[index++] = DataSizeFilename[i];
            }
            for (i = 0; i < filenameBytes.Length; i++)
            {
                FileBytes[index++] = filenameBytes[i];
            }
            FileBytes[index++] = 0x46;
            FileBytes[index++] = 0x60;
            for (i = DataSizeMimeType.Length - 1; i >= 0; i--)
            {
                FileBytes[index++] = DataSizeMimeType[i];
            }
            for (i = 0; i < mimeTypeBytes.Length; i++)
            {
                FileBytes[index++] = mimeTypeBytes[i];
            }

            FileBytes[index++] = 0x46;
            FileBytes[index++] = 0x5C;
            for (i = DataSizeData.Length - 1; i >= 0; i--)
            {
                FileBytes[index++] = DataSizeData[i];
            }

            for (i = 0; i < cd.data.Length; i++)
            {
                FileBytes[index++] = cd.data[i];
            }

            return FileBytes;
        }

        /// <summary>
        /// Builds a Chapters element with one EditionEntry holding a ChapterAtom per titled
        /// chapter. Each atom has a start and end time, a ChapterUID, and a ChapterDisplay
        /// containing the title string. The first loop only sums sizes so the array can be
        /// allocated exactly. The second loop must repeat the same arithmetic and skip the same
        /// entries, or its writes would run past or fall short of the array.
        /// </summary>
        private static Byte[] CreateChapters(chapData[] chapters)
        {
            Byte[] DataSizeString, DataSizeStringTotal;
            Byte[] DataSizeStart, DataSizeEnd, DataSizeChAtom, DataSizeUID;
            Int32 i, ChapAtomSize;
            Int64 StartTime, EndTime, ChapterUID;

            Int32 EditionEntrySize = 0;

            for (i = 0; i < chapters.Length; i++)
            {
                if (chapters[i].title == null)
                {
                    continue;
                }

                // Converts milliseconds to nanoseconds. The 1000000L makes the product 64-bit, so
                // even UInt32.MaxValue, about 4.29e15 ns, fits.
                StartTime = chapters[i].startTime * 1000000L;
                EndTime = chapters[i].endTime * 1000000L;
                // Using the index rather than a running count keeps UIDs unique and nonzero even
                // when entries with a null title are skipped.
                ChapterUID = i + 1; //unique and not 0 in the edition

                Byte[] t = encoding.GetBytes(chapters[i].title);

                DataSizeString = CreateDataSizeField(t.Length);
                // ChapterDisplay payload: the title, its size field and the one-byte ChapString
                // ID.
                DataSizeStringTotal = CreateDataSizeField(t.Length + DataSizeString.Length + 1);
                // Integers are stored in GetDataSizeLength(value) bytes. For example, a start of
                // 90,000 ms is 90,000,000,000 ns, which lies between 34,359,738,367 and
                // 4,398,046,511,103, so it takes 6 bytes with a one-byte size field.
                DataSizeStart = CreateDataSizeField(GetDataSizeLength(StartTime));
                DataSizeEnd = CreateDataSizeField(GetDataSizeLength(EndTime));
                DataSizeUID = CreateDataSizeField(GetDataSizeLength(ChapterUID));
                // The 6 counts the child IDs: one byte each for time start, time end,
                // ChapterDisplay and ChapString, and two for ChapterUID.
                ChapAtomSize = 6 + DataSizeString.Length + DataSizeStringTotal.Length +
                    DataSizeStart.Length + GetDataSizeLength(StartTime) + DataSizeEnd.Length + GetDataSizeLength(EndTime) + t.Length +
                    DataSizeUID.Length + GetDataSizeLength(ChapterUID);

                DataSizeChAtom = CreateDataSizeField(ChapAtomSize);

                // Adds the one-byte ChapterAtom ID and its size field.
                EditionEntrySize += 1 + ChapAtomSize + DataSizeChAtom.Length;
            }

            Byte[] DataSizeEditionEntry = CreateDataSizeField(EditionEntrySize);
            // The Chapters payload is the EditionEntry payload, its size field and its two-byte
            // ID.
            Byte[] DataSizeChapters = CreateDataSizeField(EditionEntrySize + DataSizeEditionEntry.Length + 2);
            // The 6 is the four-byte Chapters ID plus the two-byte EditionEntry ID.
            Byte[] FileBytes = new Byte[EditionEntrySize + DataSizeEditionEntry.Length + DataSizeChapters.Length + 6];

            FileBytes[0] = 0x10;
            FileBytes[1] = 0x43;
            FileBytes[2] = 0xA7;
            FileBytes[3] = 0x70;

            Int32 index = 4;

            for (i = DataSizeChapters.Length - 1; i >= 0; i--)
            {
                FileBytes[index++] = DataSizeChapters[i];
            }

            //EditionEntry ID
            FileBytes[index++] = 0x45;
            FileBytes[index++] = 0xB9;

            for (i = DataSizeEditionEntry.Length - 1; i >= 0; i--)
            {
                FileBytes[index++] = DataSizeEditionEntry[i];
            }

            for (int j = 0; j < chapters.Length; j++)
            {
                if (chapters[j].title == null)
                {
                    continue;
                }
                
                StartTime = chapters[j].startTime * 1000000L;
                EndTime = chapters[j].endTime * 1000000L;
                ChapterUID = j + 1; //unique and not 0 in the edition
                Byte[] t = encoding.GetBytes(chapters[j].title);
                DataSizeString = CreateDataSizeField(t.Length);
                DataSizeStringTotal = CreateDataSizeField(t.Length + DataSizeString.Length + 1);
                DataSizeStart = CreateDataSizeField(GetDataSizeLength(StartTime));
                DataSizeEnd = CreateDataSizeField(GetDataSizeLength(EndTime));
                DataSizeUID = CreateDataSizeField(GetDataSizeLength(ChapterUID));
                ChapAtomSize = 6 + DataSizeString.Length + DataSizeStringTotal.Length +
                    DataSizeStart.Length + GetDataSizeLength(StartTime) + DataSizeEnd.Length + GetDataSizeLength(EndTime) + t.Length +
                    DataSizeUID.Length + GetDataSizeLength(ChapterUID);

                DataSizeChAtom = CreateDataSizeField(ChapAtomSize);


                //ChapAtom ID
                FileBytes[index++] = 0xB6;
                for (i = DataSizeChAtom.Length - 1; i >= 0; i--)
                {
                    FileBytes[index++] = DataSizeChAtom[i];
                }

                //start time ID
                FileBytes[index++] = 0x91;
                for (i = DataSizeStart.Length - 1; i >= 0; i--)
                {
                    FileBytes[index++] = DataSizeStart[i];
                }
                // Copying the low GetDataSizeLength bytes of the little-endian form from high to
                // low gives the big-endian integer at minimal width.
                byte[] tb = BitConverter.GetBytes(StartTime);
                for (i = GetDataSizeLength(StartTime) - 1; i >= 0; i--)
                {
                    FileBytes[index++] = tb[i];
                }

                //end time
                FileBytes[index++] = 0x92;
                for (i = DataSizeEnd.Length - 1; i >= 0; i--)
                {
                    FileBytes[index++] = DataSizeEnd[i];
                }
                tb = BitConverter.GetBytes(EndTime);
                for (i = GetDataSizeLength(EndTime) - 1; i >= 0; i--)
                {
                    FileBytes[index++] = tb[i];
                }

                //ChapterUID
                FileBytes[index++] = 0x73;
                FileBytes[index++] = 0xC4;
                for (i = DataSizeUID.Length - 1; i >= 0; i--)
                {
                    FileBytes[index++] = DataSizeUID[i];
                }
                tb = BitConverter.GetBytes(ChapterUID);
                for (i = GetDataSizeLength(ChapterUID) - 1; i >= 0; i--)
                {
                    FileBytes[index++] = tb[i];
                }

                // ChapterDisplay, whose payload is the ChapString (0x85) that follows.
                FileBytes[index++] = 0x80;
                for (i = DataSizeStringTotal.Length - 1; i >= 0; i--)
                {
                    FileBytes[index++] = DataSizeStringTotal[i];
                }
                FileBytes[index++] = 0x85;
                for (i = DataSizeString.Length - 1; i >= 0; i--)
                {
                    FileBytes[index++] = DataSizeString[i];
                }
                for (i = 0; i < t.Length; i++)
                {
                    FileBytes[index++] = t[i];
                }
            }
            return FileBytes;
        }

        /// <summary>
        /// Encodes blockLength as an EBML size of forceLen bytes, or of minimal width when forceLen
        /// is 0, by adding the length marker 1 &lt;&lt; (7 × width). The bytes come back least
        /// significant first, so callers write them in reverse. Example: 300 needs 2 bytes, and
        /// 0x4000 + 300 = 0x412C is returned as {0x2C, 0x41}. Widths outside 1 to 8 return null.
        /// Callers must pass a forceLen wide enough for the value; PutDataSize checks this before
        /// calling.
        /// </summary>
        private static Byte[] CreateDataSizeField(Int64 blockLength, Int32 forceLen = 0)
        {
            if (forceLen == 0)
            {
                forceLen = GetDataSizeLength(blockLength);
            }
            Int64 val;
            switch (forceLen)
            {
                case 1:
                    val = 0x80 + blockLength;
                    break;
                case 2:
                    val = 0x4000 + blockLength;
                    break;
                case 3:
                    val = 0x200000 + blockLength;
                    break;
                case 4:
                    val = 0x10000000 + blockLength;
                    break;
                case 5:
                    val = 0x800000000 + blockLength;
                    break;
                case 6:
                    val = 0x40000000000 + blockLength;
                    break;
                case 7:
                    val = 0x2000000000000 + blockLength;
                    break;
                case 8:
                    val = 0x100000000000000 + blockLength;
                    break;
                default:
                    return null;
            }

            Byte[] ByteArray = new Byte[forceLen];

            for (Int32 i = 0; i < forceLen; i++)
            {
                ByteArray[i] = (Byte)((val >> 8 * i) & 0xFF);
            }
            return ByteArray;
        }

        /// <summary>
        /// Appends one SimpleTag with a TagName and a TagString child when value is non-empty. A
        /// null or empty value adds nothing, so that tag disappears from the rebuilt Tags element.
        /// The name size comes from name.Length, which equals its UTF-8 byte count only for ASCII
        /// names such as the constants CreateSimpleTags passes.
        /// </summary>
        private static void CreateNameValue(ref List<Byte> byteArray, String name, String value)
        {
            if (value != null && value != "")
            {
                byteArray.Add(0x67);
                byteArray.Add(0xC8);
                Int32 i;
                Byte[] valueByteArray = encoding.GetBytes(value);

                Byte[] dsName = CreateDataSizeField(name.Length);
                Byte[] dsValue = CreateDataSizeField(valueByteArray.Length);
                // SimpleTag payload: each child's data, its size field and its two-byte ID.
                Int64 blockLength = name.Length + dsName.Length + 2;
                blockLength += valueByteArray.Length + dsValue.Length + 2;

                Byte[] dsSimpleTag = CreateDataSizeField(blockLength);

                for (i = dsSimpleTag.Length - 1; i >= 0; i--)
                {
                    byteArray.Add(dsSimpleTag[i]);
                }

                byteArray.Add(0x45);
                byteArray.Add(0xA3);
                for (i = dsName.Length - 1; i >= 0; i--)
                {
                    byteArray.Add(dsName[i]);
                }

                valueByteArray = encoding.GetBytes(name);

                for (i = 0; i < valueByteArray.Length; i++)
                {
                    byteArray.Add(valueByteArray[i]);
                }

                byteArray.Add(0x44);
                byteArray.Add(0x87);
                for (i = dsValue.Length - 1; i >= 0; i--)
                {
                    byteArray.Add(dsValue[i]);
                }
                valueByteArray = encoding.GetBytes(value);

                for (i = 0; i < valueByteArray.Length; i++)
                {
                    byteArray.Add(valueByteArray[i]);
                }


            }
        }

        /// <summary>
        /// Lays out the primary SeekHead within maxSize bytes, the space the existing SeekHead and
        /// its trailing Voids occupy. The first pass reserves a Seek to a secondary SeekHead placed
        /// at the current end of file. It then adds Seeks in the order tags, attachments, chapters,
        /// info, tracks, cues, clusters. If everything fits, a second pass redoes the layout
        /// without the reserved Seek and returns it. If space runs out, the buffer is cut back, and
        /// the Seeks left out keep a false Written flag for CreateSecondarySeekHead.
        /// </summary>
        private static Byte[] CreatePrimarySeekHead(Int64 secondaryOffset, Int64 maxSize, Boolean writing)
        {
            List<Byte> SeekHeadData = new List<Byte>();
            Int32 len;

            Stack<elemWrittenStackElement> ElemSort = new Stack<elemWrittenStackElement>();
            
            elemWrittenStackElement inferior = new elemWrittenStackElement(0, 0);

            // A zero size lifts the limit.
            if (maxSize == 0)
            {
                NoSecondarySeekNeeded = true;
                maxSize = Int64.MaxValue;
            }

            // Every call begins with the layout that reserves a Seek to a secondary SeekHead.
            NoSecondarySeekNeeded = false;

            Int32 primarySize;

            while (true)
            {
                SeekHeadData.Add(0x11); //SeekHead ID
                SeekHeadData.Add(0x4D);
                SeekHeadData.Add(0x9B);
                SeekHeadData.Add(0x74);
                SeekHeadData.Add(0); //max length 2 bytes
                SeekHeadData.Add(0);

                if (!NoSecondarySeekNeeded)
                {
                    len = 0;
                    //Write Seek placeholder for secondary SeekHead
                    if (secondarySeekHeadOffset != -1 && writing)
                    {
                        // With writing set, the old secondary SeekHead and any Voids after it
                        // become one Void, and its offset is cleared so a new one is appended.
                        CreateVoid(secondarySeekHeadOffset, GetCollapsedBlockSize(secondaryOffset));
                        secondarySeekHeadOffset = -1;
                    }

                    //write String to parent location (secondary SeekHead)
                    secondaryOffset = br.BaseStream.Length;
                    primarySize = SeekHeadData.Count;
                    // The reserved Seek points at the current end of file, where RewriteSeekHead
                    // appends the secondary SeekHead afterwards.
                    CreateSeek(ref SeekHeadData, 0x114D9B74, secondaryOffset);
                    primarySize = SeekHeadData.Count - len;
                    // primarySize is 27: the six-byte header plus one 21-byte Seek. Adding it to
                    // maxSize lets the checks below measure the other Seeks as if those 27 bytes
                    // took no space. The same amount is taken off again before the final cut.
                    maxSize += primarySize;
                }
                else
                {
                    secondaryOffset = -1;
                    primarySize = 0;
                }

                // At this point only the header and the reserved Seek are in place. An exact fit
                // returns them, and too little room returns null, which OpenFile reports as an
                // error and RewriteSeekHead treats as nothing to write.
                if (SeekHeadData.Count == maxSize)
                {
                    return SeekHeadData.ToArray();
                }
                else if (SeekHeadData.Count > maxSize - 3)
                {
                    return null;
                }

                // Elements with no known offset need no Seek and count as placed.
                if (tagsOffset == -1)
                {
                    tagsWritten = true;
                }
                if (attachmentsOffset == -1)
                {
                    attachmentsWritten = true;
                }
                if (chaptersOffset == -1)
                {
                    chaptersWritten = true;
                }
                if (segmentInfoOffset == -1)
                {
                    segmentInfoWritten = true;
                }
                if (tracksOffset == -1)
                {
                    tracksWritten = true;
                }
                if (cuesOffset == -1)
                {
                    cuesWritten = true;
                }
                if (clustersOffset == -1)
                {
                    clustersWritten = true;
                }

                // Marker for cutting back to just the header and any reserved Seek.
                len = SeekHeadData.Count;
                ElemSort.Push(new elemWrittenStackElement(len, 0));
                if (tagsOffset != -1)
                {
                    CreateSeek(ref SeekHeadData, 0x1254C367, tagsOffset);
                }
                // Each CheckSeekLength call either stops the loop or records the new length, which
                // the following push stores with the ID just placed.
                if (CheckSeekLength(ref tagsWritten, ref SeekHeadData, maxSize, ref len))
                {
                    break;
                }
                ElemSort.Push(new elemWrittenStackElement(len, 0x1254C367));

                if (attachmentsOffset != -1)
                {
                    CreateSeek(ref SeekHeadData, 0x1941A469, attachmentsOffset);
                }
                if (CheckSeekLength(ref attachmentsWritten, ref SeekHeadData, maxSize, ref len))
                {
                    break;
                }
                ElemSort.Push(new elemWrittenStackElement(len, 0x1941A469));

                if (chaptersOffset != -1)
                {
                    CreateSeek(ref SeekHeadData, 0x1043A770, chaptersOffset);
                }
                if (CheckSeekLength(ref chaptersWritten, ref SeekHeadData, maxSize, ref len))
                {
                    break;
                }
          
                ElemSort.Push(new elemWrittenStackElement(len, 0x1043A770));
                if (segmentInfoOffset != -1)
                {
                    CreateSeek(ref SeekHeadData, 0x1549A966, segmentInfoOffset);
                }
                if (CheckSeekLength(ref segmentInfoWritten, ref SeekHeadData, maxSize, ref len))
                {
                    break;
                }
               
                ElemSort.Push(new elemWrittenStackElement(len, 0x1549A966));
                if (tracksOffset != -1)
                {
                    CreateSeek(ref SeekHeadData, 0x1654AE6B, tracksOffset);
                }
                if (CheckSeekLength(ref tracksWritten, ref SeekHeadData, maxSize, ref len))
                {
                    break;
                }
               
                ElemSort.Push(new elemWrittenStackElement(len, 0x1654AE6B));
                if (cuesOffset != -1)
                {
                    CreateSeek(ref SeekHeadData, 0x1C53BB6B, cuesOffset);
                }
                if (CheckSeekLength(ref cuesWritten, ref SeekHeadData, maxSize, ref len))
                {
                    break;
                }
                
                ElemSort.Push(new elemWrittenStackElement(len, 0x1C53BB6B));
                if (clustersOffset != -1)
                {
                    CreateSeek(ref SeekHeadData, 0x1F43B675, clustersOffset);
                }
                if (CheckSeekLength(ref clustersWritten, ref SeekHeadData, maxSize, ref len))
                {
                    break;
                }
                // Second pass: every Seek fitted without the reserved one.
                if (NoSecondarySeekNeeded)
                {
                    return SeekHeadData.ToArray();
                }

                //If too big
                maxSize -= primarySize;
                // All Seeks fitted alongside the reserved one, so the layout is retried without
                // it; the second pass sets the Written flags afresh.
                NoSecondarySeekNeeded = true;
                SeekHeadData = new List<Byte>();
            }
            
            // Restores the real space before choosing where to cut.
            maxSize -= primarySize;

            // Pops lengths from the latest back until one fills the space exactly or leaves room
            // for a Void, and marks each Seek passed over for the secondary SeekHead. Example:
            // with maxSize 200 and pushed lengths 157, 178 and 199, the entry 199 is neither 200
            // nor below 197. Its element is therefore sent to the secondary list, and the buffer
            // is cut to 178.
            while (ElemSort.Count > 0)
            {
                inferior = ElemSort.Pop();
                if (inferior.len == maxSize || inferior.len < maxSize - 3)
                {
                    break;
                }
                switch (inferior.elemID)
                {
                    case 0x1043A770:
                        chaptersWritten = false;
                        break;
                    case 0x1254C367:
                        tagsWritten = false;
                        break;
                    case 0x1549A966:
                        segmentInfoWritten = false;
                        break;
                    case 0x1654AE6B:
                        tracksWritten = false;
                        break;
                    case 0x1941A469:
                        attachmentsWritten = false;
                        break;
                    case 0x1C53BB6B:
                        cuesWritten = false;
                        break;
                    default:
                        break;
                }
            }

            if (SeekHeadData.Count == 0)
            {
                RaiseCustomException("Couldn't fit data into Primary SeekHead");
                return null;
            }
            
            // Cuts the buffer at the chosen length; the caller fills the rest of the space with a
            // Void.
            SeekHeadData.RemoveRange(inferior.len, (SeekHeadData.Count - inferior.len));
            return SeekHeadData.ToArray();
        }

        /// <summary>
        /// Builds a SeekHead listing every known element whose Seek did not make it into the
        /// primary one. The two size bytes stay zero for RewriteSeekHead to fill. A positive adjust
        /// is subtracted from each listed offset before use, and the shifted value is kept in the
        /// static field.
        /// </summary>
        private static Byte[] CreateSecondarySeekHead(Int64 adjust)
        {
            List<Byte> SeekHeadData = new List<Byte>();
            SeekHeadData.Add(0x11); //SeekHead ID
            SeekHeadData.Add(0x4D);
            SeekHeadData.Add(0x9B);
            SeekHeadData.Add(0x74);
            SeekHeadData.Add(0); //max length 2 bytes
            SeekHeadData.Add(0);

            if (tagsOffset != -1 && !tagsWritten)
            {
                if (adjust > 0)
                {
                    tagsOffset -= adjust;
                }
                CreateSeek(ref SeekHeadData, 0x1254C367, tagsOffset);
            }
            if (segmentInfoOffset != -1 && !segmentInfoWritten)
            {
                if (adjust > 0)
                {
                    segmentInfoOffset -= adjust;
                }
                CreateSeek(ref SeekHeadData, 0x1549A966, segmentInfoOffset);
            }
            if (tracksOffset != -1 && !tracksWritten)
            {
                if (adjust > 0)
                {
                    tracksOffset -= adjust;
                }
                CreateSeek(ref SeekHeadData, 0x1654AE6B, tracksOffset);
            }
            if (cuesOffset != -1 && !cuesWritten)
            {
                if (adjust > 0)
                {
                    cuesOffset -= adjust;
                }
                CreateSeek(ref SeekHeadData, 0x1C53BB6B, cuesOffset);
            }
            if (attachmentsOffset != -1 && !attachmentsWritten)
            {
                if (adjust > 0)
                {
                    attachmentsOffset -= adjust;
                }
                CreateSeek(ref SeekHeadData, 0x1941A469, attachmentsOffset);
            }
            if (clustersOffset != -1 && !clustersWritten)
            {
                if (adjust > 0)
                {
                    clustersOffset -= adjust;
                }
                CreateSeek(ref SeekHeadData, 0x1F43B675, clustersOffset);
            }
            if (chaptersOffset != -1 && !chaptersWritten)
            {
                if (adjust > 0)
                {
                    chaptersOffset -= adjust;
                }
                CreateSeek(ref SeekHeadData, 0x1043A770, chaptersOffset);
            }
            return SeekHeadData.ToArray();
        }

        /// <summary>
        /// Appends one 21-byte Seek. It holds the Seek ID with a fixed size of 18 (0x92), then
        /// SeekID with a four-byte value and SeekPosition with an eight-byte value, so every Seek
        /// costs the same 21 bytes whatever its values. The position is stored relative to
        /// segmentDataOffset.
        /// </summary>
        private static void CreateSeek(ref List<Byte> data, Int32 ID, Int64 position)
        {
            data.Add(0x4D); //Seek Atom
            data.Add(0xBB);
            data.Add(0x92);
            data.Add(0x53); //Seek ID
            data.Add(0xAB);
            data.Add(0x84);
            AddIntToList(ref data, ID);
            data.Add(0x53); //Seek Position
            data.Add(0xAC);
            data.Add(0x88);
            AddLongToList(ref data, position - segmentDataOffset);
        }

        /// <summary>
        /// Concatenates a SimpleTag for every toggled field in a fixed order. Three fields go out
        /// under two names each (ARTIST and ACTOR, DATE_RELEASED and DATE_RELEASE, DESCRIPTION and
        /// SUMMARY), and DecodeTag maps each pair back to one field. An untoggled field contributes
        /// nothing, so it is absent from the rewritten file.
        /// </summary>
        private static Byte[] CreateSimpleTags(MKVTags tags)
        {
            List<Byte> byteArray = new List<Byte>();

            if (tags.nameToggle)
            {
                CreateNameValue(ref byteArray, "TITLE", tags.name);
            }
            if (tags.artistToggle)
            {
                CreateNameValue(ref byteArray, "ARTIST", tags.artist);
                CreateNameValue(ref byteArray, "ACTOR", tags.artist);
            }
            if (tags.directorToggle)
            {
                CreateNameValue(ref byteArray, "DIRECTOR", tags.director);
            }
            if (tags.producerToggle)
            {
                CreateNameValue(ref byteArray, "PRODUCER", tags.producer);
            }
            if (tags.screenwriterToggle)
            {
                CreateNameValue(ref byteArray, "SCREENPLAY_BY", tags.screenWriter);
            }
            if (tags.studioToggle)
            {
                CreateNameValue(ref byteArray, "PRODUCTION_STUDIO", tags.studio);
            }
            if (tags.commentToggle)
            {
                CreateNameValue(ref byteArray, "COMMENT", tags.comment);
            }
            if (tags.genreToggle)
            {
                CreateNameValue(ref byteArray, "GENRE", tags.genre);
            }
            if (tags.releaseDateToggle)
            {
                CreateNameValue(ref byteArray, "DATE_RELEASED", tags.releaseDate);
                CreateNameValue(ref byteArray, "DATE_RELEASE", tags.releaseDate);
            }
            if (tags.kindToggle)
            {
                CreateNameValue(ref byteArray, "CONTENT_TYPE", tags.kind);
            }
            if (tags.descriptionToggle)
            {
                CreateNameValue(ref byteArray, "DESCRIPTION", tags.description);
                CreateNameValue(ref byteArray, "SUMMARY", tags.description);
            }
            if (tags.longDescriptionToggle)
            {
                CreateNameValue(ref byteArray, "SYNOPSIS", tags.longDescription);
            }
            if (tags.contentRatingToggle)
            {
                CreateNameValue(ref byteArray, "LAW_RATING", tags.contentRating);
            }
            if (tags.sortNameToggle)
            {
                CreateNameValue(ref byteArray, "SORT_WITH", tags.sortName);
            }
            if(tags.copyrightToggle)
            {
                CreateNameValue(ref byteArray, "COPYRIGHT", tags.copyright);
            }
            if (tags.encodingToolToggle)
            {
                CreateNameValue(ref byteArray, "ENCODER", tags.encodingTool);
            }
            if (tags.encodedByToggle)
            {
                CreateNameValue(ref byteArray, "ENCODED_BY", tags.encodedBy);
            }
            if (tags.keywordsToggle)
            {
                CreateNameValue(ref byteArray, "KEYWORDS", tags.keywords);
            }

            return byteArray.ToArray();
        }

        /// <summary>
        /// Wraps the SimpleTags in one element with ID 7373, which FillTags hands to ReadTag,
        /// inside a Tags element, sizing the inner element before the outer. Example: 200 bytes of
        /// SimpleTags need a 2-byte size, and the 204-byte inner element also needs 2, so the array
        /// is 6 + 2 + 2 + 200 = 210 bytes. With every toggle off, the result is still a Tags
        /// element, holding an empty inner element.
        /// </summary>
        private static Byte[] CreateTags(MKVTags tags)
        {
                Byte[] simpleTags = CreateSimpleTags(tags);
                Int32 i;

                Byte[] dsa = CreateDataSizeField(simpleTags.Length);
                Int64 blockLength = simpleTags.Length + dsa.Length + 2;
                Byte[] dsb = CreateDataSizeField(blockLength);
                blockLength += dsb.Length + 4;

                // The 6 is the four-byte Tags ID plus the two-byte 7373 ID.
                Byte[] byteArray = new Byte[6 + dsa.Length + dsb.Length + simpleTags.Length];

                byteArray[0] = 0x12;
                byteArray[1] = 0x54;
                byteArray[2] = 0xC3;
                byteArray[3] = 0x67;
                Int32 index = 4;
                for (i = dsb.Length - 1; i >= 0; i--)
                {
                    byteArray[index++] = dsb[i];
                }

                byteArray[index++] = 0x73; //SimpleTags Element ID
                byteArray[index++] = 0x73;

                for (i = dsa.Length - 1; i >= 0; i--)
                {
                    byteArray[index++] = dsa[i];
                }

                for (i = 0; i < simpleTags.Length; i++)
                {
                    byteArray[index++] = simpleTags[i];
                }

            return byteArray;
        }

        /// <summary>
        /// Writes only the header of a Void (EC plus a size) meant to span blockLength bytes. It
        /// starts at offset, or at the writer's current position when skipSeek is set, and the
        /// bytes it covers are left as they are. The ID byte and the size field are taken out of
        /// blockLength to get the payload. Example: 130 bytes leave 129, which needs a 2-byte size,
        /// so the payload is 127 and the Void spans 1 + 2 + 127 = 130 bytes.
        /// </summary>
        private static void CreateVoid(Int64 offset, Int64 blockLength, Boolean skipSeek = false)
        {
            if (!skipSeek)
            {
                bw.BaseStream.Seek(offset, SeekOrigin.Begin);
            }
            blockLength--;
            Int32 encodeLen = GetDataSizeLength(blockLength);
            blockLength -= encodeLen; //end -= encodeLen - 1 + 1
            if (encodeLen > GetDataSizeLength(blockLength)) //32768 -> 2 (max is 32767)
            {
                blockLength++;
            }
            bw.Write((Byte)0xEC);
            // newBlock makes PutDataSize use the minimal width rather than read an existing field.
            PutDataSize(blockLength, true);
        }

        /// <summary>
        /// Returns the width in bytes of an EBML size field, judged from its first byte: the count
        /// of leading zeros before the first set bit, plus one. IDLength handles the top nibble (1
        /// to 4 bytes). When that nibble is zero, the low nibble is shifted up and checked the same
        /// way, adding 4. Example: 0x41 gives 2, 0x08 gives 5 and 0x01 gives 8; 0x00 also gives 8.
        /// </summary>
        private static Int32 DataSizeLength(Byte b)
        {
            Byte bo = (Byte)(b >> 4);
            if (bo == 0)
            {
                b <<= 4;
                return IDLength(b) + 4;
            }
            return IDLength(b);
        }

        /*
         * Writes the tag to the supplied MKVTags struct
         */
        private static void DecodeTag(ref MKVTags tags, String tagName, String tagValue)
        {
            // Tag names are matched case-sensitively, and unknown names are ignored. When two
            // names map to one field, the one read later wins.
            switch (tagName)
            {
                case "NAME":
                    tags.name = tagValue;
                    break;
                case "TITLE":
                    tags.name = tagValue;
                    break;
                case "ARTIST":
                    tags.artist = tagValue;
                    break;
                case "ACTOR":
                    tags.artist = tagValue;
                    break;
                case "DIRECTOR":
                    tags.director = tagValue;
                    break;
                case "PRODUCER":
                    tags.producer = tagValue;
                    break;
                case "SCREENPLAY_BY":
                    tags.screenWriter = tagValue;
                    break;
                case "PRODUCTION_STUDIO":
                    tags.studio = tagValue;
                    break;
                case "COMMENT":
                    tags.comment = tagValue;
                    break;
                case "GENRE":
                    tags.genre = tagValue;
                    break;
                case "DATE_RELEASED":
                    tags.releaseDate = tagValue;
                    break;
                case "DATE_RELEASE":
                    tags.releaseDate = tagValue;
                    break;
                case "CONTENT_TYPE":
                    tags.kind = tagValue;
                    break;
                case "SUMMARY":
                    tags.description = tagValue;
                    break;
                case "DESCRIPTION":
                    tags.description = tagValue;
                    break;
                case "SYNOPSIS":
                    tags.longDescription = tagValue;
                    break;
                case "LAW_RATING":
                    tags.contentRating = tagValue;
                    break;
                case "SORT_WITH":
                    tags.sortName = tagValue;
                    break;
                case "COPYRIGHT":
                    tags.copyright = tagValue;
                    break;
                case "ENCODER":
                    tags.encodingTool = tagValue;
                    break;
                case "ENCODED_BY":
                    tags.encodedBy = tagValue;
                    break;
                case "KEYWORDS":
                    tags.keywords = tagValue;
                    break;
            }
        }

        /// <summary>
        /// Reads the Info Duration float, which is stored big-endian, and reverses it for
        /// BitConverter on a little-endian host. An eight-byte value is read as a double and
        /// narrowed; any other length is read as a four-byte float.
        /// </summary>
        private static void Duration(Int64 len)
        {
            Byte[] dur = br.ReadBytes((Int32)len);
            Array.Reverse(dur);
            duration = len == 8 ? (Single)BitConverter.ToDouble(dur, 0) : BitConverter.ToSingle(dur, 0);
        }

        /*
         * Expand void element that is directly after (empty) block that is too small
         */
        private static Boolean ExpandBlock(Int64 offset)
        {
            // Rewrites the header at offset as a Void covering the element's whole span, merging
            // in any Void that directly follows. True means a Void was merged, and the caller
            // should call again to absorb the next one. On return the header at offset is a Void
            // in every branch, so callers may read its size at offset + 1. There are three cases:
            // the element ends the file, a Void follows it, or something else follows it.
            br.BaseStream.Seek(offset, SeekOrigin.Begin);
            MKID mkid = GetID();

            Int64 collapsedSize = br.BaseStream.Position - offset; //Block size is size of block while collapsed

            br.BaseStream.Seek(mkid.len, SeekOrigin.Current);

            // The element ends the file. The header is rewritten as EC with the same size-field
            // width; the ID shrinks from IDLen bytes to one, so the IDLen − 1 bytes gained go into
            // the payload and the span stays the same.
            if (br.BaseStream.Position >= br.BaseStream.Length)
            {
                bw.BaseStream.Seek(offset, SeekOrigin.Begin);
                bw.Write((Byte)0xEC);
                Byte[] dsNew = CreateDataSizeField(mkid.len + mkid.IDLen - 1, mkid.dsLen);
                for (Int32 i = dsNew.Length - 1; i >= 0; i--)
                {
                    bw.Write(dsNew[i]);
                }
                bw.Flush();
                return false;
            }
            else if (br.ReadByte() == 0xEC)
            {
                /*
                 * By increasing the EC block size, we need to ensure
                 * that the final data size is always 8 bytes
                 */
                Int32 dsLen;
                // Reads the following Void's payload size and size-field width.
                Int64 dataLen = GetDataSize(out dsLen);

                // The new payload is both spans minus the new 9-byte header (EC plus an 8-byte
                // size). Example: a 6-byte header with 100 data bytes, followed by a Void of 1 + 1
                // + 50 bytes, spans 158 bytes. The payload is 100 + 50 + 1 + 6 − 8 = 149, and 1 +
                // 8 + 149 = 158.
                mkid.len += (dataLen + dsLen + collapsedSize - 8); //8 is size of block if created starting at offset
                bw.BaseStream.Position = offset;
                bw.Write((Byte)0xEC);
                Byte[] dsNew = CreateDataSizeField(mkid.len, 8);
                for (Int32 i = dsNew.Length - 1; i >= 0; i--)
                {
                    bw.Write(dsNew[i]);
                }
                bw.Flush();
                return true;
            }
            else
            {
                // Something else follows. A non-Void element becomes a Void of the same span with
                // an 8-byte size field, taking its ID byte count from the hex string's length
                // halved and rounded up. Example: the Tags ID 1254C367 (4 bytes), a 2-byte size
                // and 100 data bytes span 106. The payload becomes 100 + 4 − 9 + 2 = 97, and 1 + 8
                // + 97 = 106.
                if (mkid.ID != "EC")
                {
                    mkid.len += ((Int64)(Math.Ceiling((Double)mkid.ID.Length / 2) - 9) + mkid.dsLen);
                    Byte[] dsNew = CreateDataSizeField(mkid.len, 8);
                    bw.BaseStream.Position = offset;
                    bw.Write((Byte)0xEC);
                    for (Int32 i = dsNew.Length - 1; i >= 0; i--)
                    {
                        bw.Write(dsNew[i]);
                    }
                    bw.Flush();
                }
                return false;
            }       
        }

        /// <summary>
        /// Parses the Tags element found through the SeekHead into a fresh MKVTags, then adds cover
        /// art, chapters and duration. It assumes a four-byte Tags ID and skips straight to the
        /// size field. All toggle fields are left false; MergeTags sets them when it copies values
        /// across.
        /// </summary>
        private static MKVTags FillTags()
        {
            Int32 dsLen;
            MKVTags tags = new MKVTags();
            
            br.BaseStream.Seek(tagsOffset + 4, SeekOrigin.Begin);

            Int64 tagsLen = tagsOffset != -1 ? GetDataSize(out dsLen) : 0; // without a Tags element there is nothing to read
            Int64 tagEnd = br.BaseStream.Position;
            while (br.BaseStream.Position < tagEnd + tagsLen)
            {
                MKID mkid = GetID();
                switch (mkid.ID)
                {
                    case "7373":
                        ReadTag(mkid.len, ref tags);
                        break;
                    default:
                        br.BaseStream.Seek(mkid.len, SeekOrigin.Current);
                        break;
                }
            }
            tags.coverArt = GetCoverArt();
            tags.chapters = GetChapters();
            // Ticks × nanoseconds per tick / 1,000,000 gives milliseconds; for example, a duration
            // of 5000 with the default scale of 1,000,000 yields 5000.
            tags.duration = (Int64)((duration * timecodeScale) / 1000000);
            return tags;
        }

        /*
         * Returns array of Chapter structs with the each 
         * chapter's title, start time, and end time.
         * Returns null if no chapters in file
         */
        private static chapData[] GetChapters()
        {
            // A ChapterAtom starts a new entry and flushes the previous one if it has a title;
            // untitled entries are dropped. EditionEntry, ChapterAtom and ChapterDisplay are
            // entered rather than skipped, so their children come through this same loop, and
            // nested atoms appear as further entries. Reaching an EditionEntry narrows the end to
            // that edition, so only the first one is read.
            List<chapData> chapters = new List<chapData>();
            if (chaptersOffset != -1)
            {
                Int32 dsLen;
                Int64 chapsLen;
                chapData c = new chapData();
                c.title = "";

                br.BaseStream.Seek(chaptersOffset + 4, SeekOrigin.Begin);
                chapsLen = GetDataSize(out dsLen);
                Int64 chapEnd = br.BaseStream.Position + chapsLen;
                while (br.BaseStream.Position < chapEnd)
                {
                    MKID mkid = GetID();
                    switch (mkid.ID)
                    {
                        case "45B9":
                            chapEnd = br.BaseStream.Position + mkid.len;
                            break;
                        case "B6":
                            if (c.title != "")
                            {
                                chapters.Add(c);
                            }
                            c = new chapData();
                            c.title = "";
                            break;
                        case "91":
                            c.startTime = (UInt32)(ReadNumber(mkid.len) / 1000000);
                            break;
                        case "92":
                            c.endTime = (UInt32)(ReadNumber(mkid.len) / 1000000);
                            break;
                        case "80":
                            break;
                        case "85":
                            c.title = ReadString(mkid.len);
                            break;
                        default:
                            br.BaseStream.Seek(mkid.len, SeekOrigin.Current);
                            break;
                    }
                }
                if (c.title != "")
                {
                    chapters.Add(c);
                }
                if (chapters.Count != 0)
                {
                    return chapters.ToArray();
                }
            }
            return null;
        }

        /*
         * Returns total number of bytes that the element at offset occupies,
         * including any Voids directly following it
         */
        private static Int64 GetCollapsedBlockSize(Int64 offset)
        {
            // Recurses on each Void that starts right after the element, so a chain of Voids adds
            // up. Example: a 6-byte header with 200 data bytes, followed by a 50-byte Void, gives
            // 206 + 50 = 256. At end of file only the element itself counts.
            br.BaseStream.Seek(offset, SeekOrigin.Begin);

            MKID mkid = GetID();
            Int64 size = mkid.IDLen + mkid.dsLen;
            size += mkid.len;

            br.BaseStream.Seek(mkid.len, SeekOrigin.Current);

            if (br.BaseStream.Position >= br.BaseStream.Length)
            {
                return size;
            }
            if (br.ReadByte() == 0xEC)
            {
                size += GetCollapsedBlockSize(offset + size);
            }
            return size;
        }

        private static coverData GetCoverArt()
        {
            // Reads only the first AttachedFile, because entering it narrows the end to that
            // element, so later attachments are never reached. Fields that are absent stay null,
            // and with no Attachments element all three are null.
            coverData cdata = new coverData();

            if (attachmentsOffset != -1)
            {
                br.BaseStream.Seek(attachmentsOffset + 4, SeekOrigin.Begin);
                Int32 dsLen;
                Int64 attLen = GetDataSize(out dsLen);

                Int64 attEnd = br.BaseStream.Position + attLen;
                while (br.BaseStream.Position < attEnd)
                {
                    MKID mkid = GetID();
                    switch (mkid.ID)
                    {
                        case "61A7":
                            attEnd = br.BaseStream.Position + mkid.len;
                            break;
                        case "466E":
                            cdata.filename = ReadString(mkid.len);
                            break;
                        case "4660":
                            cdata.mimeType = ReadString(mkid.len);
                            break;
                        case "465C":
                            cdata.data = ReadElementData(mkid.len);
                            break;
                        default:
                            br.BaseStream.Seek(mkid.len, SeekOrigin.Current);
                            break;
                    }
                }
            }
            return cdata;
        }

        public static Int32 GetVersion()
        {
            return Version;
        }

        /// <summary>
        /// Returns the byte count of an EBML ID from its first byte, judged on the top nibble only:
        /// 1xxx gives 1, 01xx gives 2, 001x gives 3, and 0001 or 0000 gives 4. Example: 0x1A gives
        /// 4, 0x4D gives 2 and 0xEC gives 1. DataSizeLength reuses it for size fields.
        /// </summary>
        private static Int32 IDLength(Byte b)
        {
            b >>= 4;
            if (b >= 8)
            {
                return 1;
            }
            else if (b >= 4)
            {
                return 2;
            }
            else if (b >= 2)
            {
                return 3;
            }
            return 4;
        }

        /// <summary>
        /// Adds len to the Segment's data size in place. It keeps the existing width of the size
        /// field, because PutDataSize reads the current first byte, so the writer must stand at the
        /// field before that call. If the new size needs more bytes than the field has, it throws
        /// and leaves the field unchanged. A len of zero needs no write.
        /// </summary>
        private static void IncreaseSegmentSize(Int64 len)
        {
            if (len == 0)
            {
                return;
            }
            br.BaseStream.Seek(segmentOffset + 4, SeekOrigin.Begin);
            Int32 fieldLen;
            Int64 segmentLen = GetDataSize(out fieldLen);

            bw.BaseStream.Seek(segmentOffset + 4, SeekOrigin.Begin);
            segmentLen += len;
            if (!PutDataSize(segmentLen))
            {
                RaiseCustomException("Can't increase size of Segment Element");
            }
            bw.Flush();
        }

        /// <summary>
        /// Descends so that TimecodeScale and Duration, the Info children listed in Elements, reach
        /// their handlers.
        /// </summary>
        private static void Info(Int64 len)
        {
            ProcessSubElements(len);
        }

        /*
         * Take MKVTags struct passed by reference, and fills all blank tag
         * fields with values from tag2 struct
         */
        private static void MergeTags(ref MKVTags tag1, MKVTags tag2)
        {
            // A field counts as blank when its toggle is off, not when its value is empty, so a
            // toggled field the caller set to null or empty stays that way and drops that tag.
            // Copied fields get their toggle set, so WriteData writes them again. Chapters, cover
            // art and duration are not merged. Tag names that DecodeTag does not know never reach
            // tag2, so they are absent from the rebuilt Tags element.
            if(!tag1.nameToggle && tag2.name != null)
            {
                tag1.name = tag2.name;
                tag1.nameToggle = true;
            }
            if (!tag1.artistToggle && tag2.artist != null)
            {
                tag1.artist = tag2.artist;
                tag1.artistToggle = true;
            }
            if(!tag1.directorToggle && tag2.director != null)
            {
                tag1.director = tag2.director;
                tag1.directorToggle = true;
            }
            if(!tag1.producerToggle && tag2.producer != null)
            {
                tag1.producer = tag2.producer;
                tag1.producerToggle = true;
            }
            if(!tag1.screenwriterToggle && tag2.screenWriter != null)
            {
                tag1.screenWriter = tag2.screenWriter;
                tag1.screenwriterToggle = true;
            }
            if(!tag1.studioToggle && tag2.studio != null)
            {
                tag1.studio = tag2.studio;
                tag1.studioToggle = true;
            }
            if(!tag1.commentToggle && tag2.comment != null)
            {
                tag1.comment = tag2.comment;
                tag1.commentToggle = true;
            }
            if(!tag1.genreToggle && tag2.genre != null)
            {
                tag1.genre = tag2.genre;
                tag1.genreToggle = true;
            }
            if(!tag1.releaseDateToggle && tag2.releaseDate != null)
            {
                tag1.releaseDate = tag2.releaseDate;
                tag1.releaseDateToggle = true;
            }
            if(!tag1.kindToggle && tag2.kind != null)
            {
                tag1.kind = tag2.kind;
                tag1.kindToggle = true;
            }
            if(!tag1.descriptionToggle && tag2.description != null)
            {
                tag1.description = tag2.description;
                tag1.descriptionToggle = true;
            }
            if(!tag1.longDescriptionToggle && tag2.longDescription != null)
            {
                tag1.longDescription = tag2.longDescription;
                tag1.longDescriptionToggle = true;
            }
            if(!tag1.contentRatingToggle && tag2.contentRating != null)
            {
                tag1.contentRating = tag2.contentRating;
                tag1.contentRatingToggle = true;
            }
            if(!tag1.sortNameToggle && tag2.sortName != null)
            {
                tag1.sortName = tag2.sortName;
                tag1.sortNameToggle = true;
            }
            if(!tag1.copyrightToggle && tag2.copyright != null)
            {
                tag1.copyright = tag2.copyright;
                tag1.copyrightToggle = true;
            }
            if(!tag1.encodingToolToggle && tag2.encodingTool != null)
            {
                tag1.encodingTool = tag2.encodingTool;
                tag1.encodingToolToggle = true;
            }
            if(!tag1.encodedByToggle && tag2.encodedBy != null )
            {
                tag1.encodedBy = tag2.encodedBy;
                tag1.encodedByToggle = true;
            }
            if(!tag1.keywordsToggle && tag2.keywords != null)
            {
                tag1.keywords = tag2.keywords;
                tag1.keywordsToggle = true;
            }
        }

        /// <summary>
        /// Resets all static state, opens the file and parses up to the first Cluster to fill in
        /// offsets. A reader is always opened, and a writer only when readOnly is false, both on
        /// the same file. It throws through RaiseCustomException when the Segment is missing, or
        /// when the existing SeekHead space cannot hold its header and a Seek to a secondary
        /// SeekHead. Otherwise it returns the tags that FillTags reads.
        /// </summary>
        private static MKVTags OpenFile(String filename, Boolean readOnly)
        {
            segmentOffset = -1;
            secondarySeekHeadOffset = -1;
            seekHeadOffset = -1;
            cuesOffset = -1;
            tagsOffset = -1;
            attachmentsOffset = -1;
            tracksOffset = -1;
            segmentInfoOffset = -1;
            chaptersOffset = -1;
            clustersWritten = false;
            chaptersWritten = false;
            tagsWritten = false;
            NoSecondarySeekNeeded = false;
            cuesWritten = false;
            attachmentsWritten = false;
            tracksWritten = false;
            segmentInfoWritten = false;
            segmentDataOffset = -1;
            timecodeScale = 1000000;
            duration = 0;
            readComplete = false;
            // Creates a fresh list, so entries left by an earlier call that ended in an exception
            // are discarded.
            backTrace = new LinkedList<stackElement>();
        
            Int64 mkvSize;
            br = new BinaryReader(File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            if (!readOnly)
            {
                bw = new BinaryWriter(File.Open(filename, FileMode.Open, FileAccess.Write, FileShare.ReadWrite));
            }
            mkvSize = br.BaseStream.Length;
            MKElement element;
            ElementProcessor ElemProc;
            // Top-level walk. The Segment handler descends, and the first Cluster sets
            // readComplete, which stops this loop and all nested ones.
            while (br.BaseStream.Position < mkvSize && readComplete == false)
            {
                MKID mkid = GetID();
                stackElement s = new stackElement(mkid.ID, mkid.len, mkid.offset, false);
                backTrace.AddLast(s);
                if (Elements.TryGetValue(mkid.ID, out element))
                {
                    ElemProc = ProcessorFunctions[(Int32)element.processor];
                }
                else
                {
                    ElemProc = ProcessorFunctions[(Int32)EPIndex.SkipElement];
                }
                ElemProc(mkid.len);
                backTrace.RemoveLast();
            }
            if (secondarySeekHeadOffset != -1)
            {
                //the Seeks that did not fit in the primary SeekHead
                br.BaseStream.Seek(secondarySeekHeadOffset, SeekOrigin.Begin);
                // Cluster left readComplete set, which would stop ProcessSubElements at once, so
                // it is cleared before walking the secondary SeekHead's Seeks.
                readComplete = false;
                ProcessSubElements(GetID().len);
            }
            if (segmentOffset == -1)
            {
                RaiseCustomException("No Segment Element in file.");
                return new MKVTags();
            }
            Int64 primarySize = GetCollapsedBlockSize(seekHeadOffset);
            if (CreatePrimarySeekHead(secondarySeekHeadOffset, primarySize, false) == null)
            {
                RaiseCustomException("SeekHead not large enough for Seek to secondary SeekHead");
            }

            return FillTags();
        }

        /// <summary>
        /// Reads child elements until len bytes past the current position are consumed or
        /// readComplete is set. Each child is dispatched the same way OpenFile does it, with its
        /// header pushed on backTrace while the handler runs. Positions stay aligned only if each
        /// handler consumes exactly its element's data.
        /// </summary>
        private static void ProcessSubElements(Int64 len)
        {
            Int64 endPos = (br.BaseStream.Position + len);

            while (br.BaseStream.Position < endPos && !readComplete)
            {
                //Add to stack
                MKElement element;
                ElementProcessor ElemProc;
                MKID mkid = GetID();
                stackElement s = new stackElement(mkid.ID, mkid.len, mkid.offset, false);
                backTrace.AddLast(s);

                if (Elements.TryGetValue(mkid.ID, out element))
                {
                    ElemProc = ProcessorFunctions[(Int32)element.processor];
                }
                else
                {
                    ElemProc = ProcessorFunctions[(Int32)EPIndex.SkipElement];
                }
                ElemProc(mkid.len);

                //pop stack
                backTrace.RemoveLast();
            }
        }

        /// <summary>
        /// Writes len as an EBML size at the writer's position. A new block uses the minimal width.
        /// Otherwise the reader is moved to the same position to read the existing field's width,
        /// which is kept so that nothing after it shifts. Returns false without writing if len
        /// needs more bytes. Example: an existing field starting 0x41 is 2 bytes wide, so 16,000
        /// fits but 20,000 needs 3 and fails.
        /// </summary>
        private static Boolean PutDataSize(Int64 len, Boolean newBlock = false)
        {
            Int32 dSize;
            Int32 vintLen = GetDataSizeLength(len);
            if (newBlock)
            {
                dSize = vintLen;
            }
            else
            {
                br.BaseStream.Position = bw.BaseStream.Position;
                dSize = DataSizeLength(br.ReadByte());
            }

            if (vintLen > dSize)
            {
                return false;
            }

            Byte[] DataSize = CreateDataSizeField(len, dSize);
            for (Int32 i = DataSize.Length - 1; i >= 0; i--)
            {
                bw.Write(DataSize[i]);
            }

            return true;

        }

        /// <summary>
        /// Throws MKVLibException, so code after a call never runs.
        /// </summary>
        private static void RaiseCustomException(String message)
        {
            throw new MKVLibException(message);
        }
      
        /// <summary>
        /// Closes whatever reader and writer exist. Both public entry points call it from their
        /// finally blocks, so the file is released even when parsing throws.
        /// </summary>
        private static void CloseFiles()
        {
            if (br != null)
            {
                br.Close();
            }
            if (bw != null)
            {
                bw.Close();
            }
        }

        /// <summary>
        /// Parses the file read-only and returns its tags, chapters, cover art and duration. Errors
        /// propagate as exceptions after the file is closed.
        /// </summary>
        public static MKVTags ReadMKVTags(String filename)
        {
            MKVTags t;
            try
            {
                t = OpenFile(filename, true);
            }
            finally
            {
                CloseFiles();
            }
            return t;
        }

        /*
         * Returns number of bytes that ID should have to write a Block of data with
         * length = len.
         */
        private static Int32 GetDataSizeLength(Int64 len)
        {
            // The thresholds are 2^(7n) − 1, compared with <, so the all-ones value for each width
            // is never chosen; for one byte that would be 0xFF, which GetDataSize rejects as an
            // unknown size. Example: 126 takes 1 byte and 127 takes 2. CreateChapters also uses
            // this as the byte width of plain unsigned integers.
            if (len < 127)
            {
                return 1;
            }
            else if (len < 16383)
            {
                return 2;
            }
            else if (len < 2097151)
            {
                return 3;
            }
            else if (len < 268435455)
            {
                return 4;
            }
            else if (len < 34359738367)
            {
                return 5;
            }
            else if (len < 4398046511103)
            {
                return 6;
            }
            else if (len < 562949953421311)
            {
                return 7;
            }
            return 8;
        }

        /// <summary>
        /// Reads an element header at the current position: the ID, the byte count of the ID, then
        /// the data size via GetDataSize. The ID string is the uppercase hex of each byte
        /// concatenated with no padding. Afterwards the stream is at the first data byte. Example:
        /// bytes 1A 45 DF A3 give ID 1A45DFA3 and IDLen 4.
        /// </summary>
        private static MKID GetID()
        {
            MKID mkid = new MKID();
            mkid.offset = br.BaseStream.Position;
            Byte id_start = br.ReadByte();

            Int32 idLen = IDLength(id_start);
            String id = id_start.ToString("X");

            for (Int32 i = 0; i < idLen - 1; i++)
            {
                id += br.ReadByte().ToString("X");
            }
            mkid.ID = id;
            mkid.IDLen = (Int32)(br.BaseStream.Position - mkid.offset);

            mkid.len = GetDataSize(out mkid.dsLen);
            return mkid;
        }

        private static Int64 GetDataSize(out Int32 fieldLen)
        {
            /*
             * fieldLen is number of bytes that data length field occupies
             * explicitly if unkown length bits are all 1's (up to 8 bytes)
             */

            //if len = 0x80 (8 bits), fieldLen = 1; len = 0x4000 (16 bits), fieldLen = 2...
            Int64 length = 0;
            // Example: 0x41 0x2C has width 2. XOR clears the 0x40 marker to leave 1, and shifting
            // in 0x2C gives 300, the value CreateDataSizeField encodes as the same two bytes.
            Byte data = br.ReadByte();
            if (data == 0xFF)
            {
                RaiseCustomException("Unknown length not supported.");
            }
            fieldLen = DataSizeLength(data);

            // For a one-byte field the marker bit is masked off; for example, 0x85 is 5.
            if (fieldLen == 1)
            {
                return data & 0x7F;
            }

            // For width 8 the first byte holds only the marker, so the value starts at zero.
            if (fieldLen < 8)
            {
                length = data ^ (1 << (8 - fieldLen));
            }

            for (Int32 i = 0; i < fieldLen - 1; ++i)
            {
                data = br.ReadByte();
                length <<= 8;
                length += data;
            }
            return length;
        }

        /// <summary>
        /// Reads an unsigned big-endian integer of len bytes; a len of 0 gives 0. It is used for
        /// SeekID, SeekPosition, TimecodeScale and chapter times.
        /// </summary>
        private static Int64 ReadNumber(Int64 len)
        {
            Int64 val = 0;

            for (Int32 i = 0; i < len; i++)
            {
                val <<= 8;
                val += br.ReadByte();
            }
            return val;
        }

        private static String ReadString(Int64 len)
        {
            return encoding.GetString(ReadElementData(len));
        }

        /// <summary>
        /// Checks len against the remaining stream before reading, so a size running past the end
        /// throws MKVLibException rather than returning a short array.
        /// </summary>
        private static Byte[] ReadElementData(Int64 len)
        {
            if (len < 0 || len > Int32.MaxValue || len > br.BaseStream.Length - br.BaseStream.Position)
            {
                RaiseCustomException("Element extends past end of file");
            }
            return br.ReadBytes((Int32)len);
        }

        /// <summary>
        /// Walks one element of ID 7373. SimpleTag (67C8) is entered rather than skipped, so its
        /// TagName and TagString children arrive in this same loop. Each new SimpleTag flushes the
        /// pair gathered so far, and the last pair is flushed after the loop. A name with no
        /// TagString is decoded with an empty value.
        /// </summary>
        private static void ReadTag(Int64 len, ref MKVTags tags)
        {
            String tagName = "", tagValue = "";
            Int64 start = br.BaseStream.Position;
            while (br.BaseStream.Position < start + len)
            {
                MKID mkid = GetID();
                switch (mkid.ID)
                {
                    case "63C0": //targets element... not interested
                        br.BaseStream.Seek(mkid.len, SeekOrigin.Current);
                        break;
                    case "67C8":
                        if (tagName != "")
                        {
                            DecodeTag(ref tags, tagName, tagValue);
                        }
                        tagName = tagValue = "";
                        break;
                    case "45A3":
                        tagName = ReadString(mkid.len);
                        break;
                    case "4487":
                        tagValue = ReadString(mkid.len);
                        break;
                    default:
                        br.BaseStream.Seek(mkid.len, SeekOrigin.Current);
                        break;
                }
            }
            if (tagName != "")
            {
                DecodeTag(ref tags, tagName, tagValue);
            }
        }
           
        /*
         * This method attempts to write data to the Element at offset.  If
         * the element has been filled with Voids, it will try to use the 
         * Voids that fit, otherwise, it tries to expand a Void before/after
         * the block.  If data doesn't fit, or the Element was destroyed and
         * overwritten with Void by failed writes, we append data to the
         * end of file and create an equally sized Void at offset, and
         * update the offset argument.
         */
        private static Int64 ReplaceBlock(ref Int64 offset, Byte[] data)
        {
            // Returns the number of bytes appended to the file, or 0 when written in place, so
            // callers can grow the Segment by the sum. Data fits the old space when it fills it
            // exactly or leaves at least three bytes for a trailing Void. Example: 500 bytes of
            // space take 480 bytes of data plus a 20-byte Void, but 498 bytes would leave 2, so
            // that data goes to the end instead. An offset of -1 means appending with nothing to
            // void.
            Int64 origLen = 0;
            if (offset != -1)
            {
                while (ExpandBlock(offset))
                {
                    ;
                }
                // ExpandBlock has left a Void header at offset, so its one-byte ID is skipped and
                // its size is read. origLen then covers the ID, the size field and the payload.
                br.BaseStream.Seek(offset + 1, SeekOrigin.Begin);
                Int32 fieldLen;
                origLen = GetDataSize(out fieldLen) + fieldLen;
                origLen += 1;
            }

            if (offset != -1 && (origLen >= data.Length + 3 || origLen == data.Length))
            {
                bw.BaseStream.Seek(offset, SeekOrigin.Begin);
                bw.Write(data);
                if (origLen != data.Length)
                {
                    //(32768 -> 2)
                    origLen -= data.Length;
                    // The writer already stands right after the data, so the Void is written there
                    // without seeking.
                    CreateVoid(0, origLen, true);
                }
                return 0;
            }
           
            if (offset != -1)
            {
                CreateVoid(offset, origLen);
            }
            // offset is updated through ref, so the SeekHead built later points at the new copy.
            bw.BaseStream.Seek(0, SeekOrigin.End);
            offset = bw.BaseStream.Position;
            bw.Write(data);
            bw.Flush();
            
            return data.Length;
        }

        /*
         * Used to panic write over Tags, Chapters, CoverArt, etc.
         * If the first part of the file doesn't have enough space (Void Elements),
         * a secondary SeekHead is created with Seek elements pointing to where
         * the primary is normally set so that Tags, Chapters, etc. can be read without
         * being foudn by the primary SeekHead.
         */
        private static void RewriteSeekHead()
        {
            // Grows the SeekHead over the Voids after it and lays out the primary Seeks in that
            // space. It writes them with a Void over any remainder, then appends a secondary
            // SeekHead when some Seeks did not fit. The secondary must be the next thing appended,
            // because the primary's reserved Seek points at the end of file as it stood when the
            // primary was built.
            Byte[] SHOut;
            Byte[] ds;
            Int64 adjustTags = 0;
            if (seekHeadOffset != -1)
            {
                while (ExpandBlock(seekHeadOffset))
                {
                    ;
                }
                Int64 primarySize = GetCollapsedBlockSize(seekHeadOffset);

                SHOut = CreatePrimarySeekHead(secondarySeekHeadOffset, primarySize, true);

                if (SHOut != null)
                {
                    //Write primary
                    bw.BaseStream.Seek(seekHeadOffset, SeekOrigin.Begin);
                    // The payload length is the total minus the four-byte ID and the two
                    // placeholder bytes, forced to a 2-byte size. CreateDataSizeField returns the
                    // low byte first, so ds[1] goes into byte 4. Example: 132 bytes give a payload
                    // of 126, encoded 0x407E and written 40 7E.
                    ds = CreateDataSizeField(SHOut.Length - 2 - 4, 2);
                    SHOut[4] = ds[1];
                    SHOut[5] = ds[0];
                    bw.Write(SHOut);
                    // Whatever is left of the collapsed space becomes a Void, written right after
                    // the SeekHead.
                    primarySize -= SHOut.Length;
                    if (primarySize > 0)
                    {
                        CreateVoid(bw.BaseStream.Position, primarySize, true);
                    }

                    if (!NoSecondarySeekNeeded)
                    {
                        SHOut = CreateSecondarySeekHead(adjustTags);
                        ds = CreateDataSizeField(SHOut.Length - 2 - 4, 2);
                        SHOut[4] = ds[1];
                        SHOut[5] = ds[0];
                        // The return value is the number of bytes appended, which grows the
                        // Segment.
                        Int64 adjust = ReplaceBlock(ref secondarySeekHeadOffset, SHOut);
                        if (segmentOffset != -1)
                        {
                            IncreaseSegmentSize(adjust);
                        }
                    }
                }
            }
            else
            {
                RaiseCustomException("No SeekHead Element");
            }
            bw.Flush();
        }

        private static void Seek(Int64 len)
        {
            // Cleared so that a Seek without a SeekID cannot reuse the previous Seek's ID.
            lastSeekID = 0;
            ProcessSubElements(len);
        }

        private static void SeekHead(Int64 len)
        {
            // Only the first SeekHead met is kept as the primary; a secondary one later reached
            // through this same handler leaves it alone. backTrace.Last is this SeekHead's own
            // header, pushed by the caller.
            if (seekHeadOffset == -1)
            {
                seekHeadOffset = backTrace.Last.Value.offset;
            }
            ProcessSubElements(len);
        }

        private static void SeekID(Int64 len)
        {
            // The ID is kept as a number, e.g. bytes 12 54 C3 67 give 0x1254C367, to match the
            // cases in SeekPosition.
            lastSeekID = ReadNumber(len);
        }

        private static void SeekPosition(Int64 len)
        {
            // Positions are relative to the Segment's data, so the start of that data must already
            // be known.
            if (segmentDataOffset == -1)
            {
                RaiseCustomException("Seek found before Segment Element");
                return;
            }
            // Example: with Segment data starting at 52, a stored position of 4096 becomes offset
            // 4148. An ID not listed leaves every offset as it was, and a later Seek for the same
            // ID overwrites the earlier one.
            Int64 position = ReadNumber(len) + segmentDataOffset;
            switch (lastSeekID)
            {
                case 0x1043A770: //Chapters
                    chaptersOffset = position;
                    break;
                case 0x1254C367: //Tags
                    tagsOffset = position;
                    break;
                case 0x114D9B74: //SeekHead
                    secondarySeekHeadOffset = position;
                    break;
                case 0x1549A966: //Info
                    segmentInfoOffset = position;
                    break;
                case 0x1654AE6B: //Tracks
                    tracksOffset = position;
                    break;
                case 0x1941A469: //Attachments
                    attachmentsOffset = position;
                    break;
                case 0x1C53BB6B: //Cues
                    cuesOffset = position;
                    break;
                case 0x1F43B675: //Cluster
                    clustersOffset = position;
                    break;
                default:
                    break;
            }
        }

        private static void Segment(Int64 len)
        {
            // Only the first Segment sets these offsets.
            if (segmentDataOffset == -1)
            {
                segmentDataOffset = br.BaseStream.Position;
                segmentOffset = backTrace.Last.Value.offset;
            }
            ProcessSubElements(len);
        }

        private static void SkipElement(Int64 len)
        {
            br.BaseStream.Seek(len, SeekOrigin.Current);
        }

        private static void TimecodeScale(Int64 len)
        {
            // Replaces the default of 1,000,000 set in OpenFile.
            timecodeScale = ReadNumber(len);
        }

        /// <summary>
        /// Writes the prepared tags after OpenFile has parsed the file. The Tags element is always
        /// rebuilt. The Attachments and Chapters elements change only when their toggles are set:
        /// they are replaced or added, or voided and forgotten when the new value is empty. Each
        /// ReplaceBlock may move an element to the end of file and returns the bytes appended.
        /// These are summed into the Segment size before RewriteSeekHead builds Seeks from the
        /// updated offsets.
        /// </summary>
        private static void WriteData(MKVTags tags)
        {
            Int64 segmentIncrease = 0, tagLen;
            Int32 dsLen;

            // Cleared because OpenFile's run of CreatePrimarySeekHead changed them.
            clustersWritten = false;
            chaptersWritten = false;
            tagsWritten = false;
            NoSecondarySeekNeeded = false;
            cuesWritten = false;
            attachmentsWritten = false;
            tracksWritten = false;
            segmentInfoWritten = false;

            Byte[] TagBytes = CreateTags(tags);

            segmentIncrease = ReplaceBlock(ref tagsOffset,TagBytes);

            if (tags.coverArtToggle)
            {
                if (attachmentsOffset != -1)
                {
                    if (tags.coverArt.data != null)
                    {
                        TagBytes = CreateAttachments(tags.coverArt);
                        segmentIncrease += ReplaceBlock(ref attachmentsOffset, TagBytes);
                    }
                    else
                    {
                        // The Attachments ID is four bytes, so the size field starts at offset +
                        // 4. The Void covers the ID, the size field and the payload, and the
                        // offset is cleared so no Seek points at it.
                        br.BaseStream.Seek(attachmentsOffset + 4, SeekOrigin.Begin);
                        tagLen = GetDataSize(out dsLen);
                        tagLen += (4 + dsLen);
                        CreateVoid(attachmentsOffset, tagLen);
                        attachmentsOffset = -1;
                    }
                }
                else if(tags.coverArt.data != null)
                {
                    TagBytes = CreateAttachments(tags.coverArt);
                    segmentIncrease += ReplaceBlock(ref attachmentsOffset, TagBytes);
                }
            }

            if (tags.chaptersToggle)
            {
                if (chaptersOffset != -1)
                {
                    if (tags.chapters == null || tags.chapters.Length == 0)
                    {
                        // Same removal as for Attachments, using the four-byte Chapters ID.
                        br.BaseStream.Seek(chaptersOffset + 4, SeekOrigin.Begin);
                        tagLen = GetDataSize(out dsLen);
                        tagLen += (4 + dsLen);
                        CreateVoid(chaptersOffset, tagLen);
                        chaptersOffset = -1;
                    }
                    else
                    {
                        TagBytes = CreateChapters(tags.chapters);

                        segmentIncrease += ReplaceBlock(ref chaptersOffset, TagBytes);
                    }
                }
                else if (tags.chapters != null && tags.chapters.Length != 0)
                {
                    TagBytes = CreateChapters(tags.chapters);
                    segmentIncrease += ReplaceBlock(ref chaptersOffset, TagBytes);
                }
            }
            // Covers every byte ReplaceBlock appended for Tags, Attachments and Chapters.
            IncreaseSegmentSize(segmentIncrease);
            RewriteSeekHead();
        }
            
        /// <summary>
        /// Reads the file's current tags, fills every field the caller left untoggled from them,
        /// and writes the result back into the same file. It returns true whenever it returns;
        /// failures propagate as exceptions after the files are closed in finally.
        /// </summary>
        public static Boolean WriteMKV(String filename, MKVTags tags)
        {
            try
            {
                MKVTags oldTags = OpenFile(filename, false);

                // The caller's toggled fields stay as they are; the rest are filled from oldTags.
                MergeTags(ref tags, oldTags);

                WriteData(tags);
            }
            finally
            {
                CloseFiles();
            }
            return true;
        }
    }

    /// <summary>
    /// Exception type that RaiseCustomException throws for the format problems this class detects.
    /// </summary>
    public class MKVLibException : ApplicationException
    {
        public MKVLibException(string message)
            : base(message)
        {

        }
    }
}
