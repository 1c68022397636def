/*
 * Reads and writes file-level metadata of Windows Media files through the Windows Media Format
 * editor interfaces. ReadWMVTags and WriteWMVTags both go through FillTags, which opens the file,
 * walks every attribute through BuildHashTable and DecodeTag into the static tags struct, and
 * collects markers as chapters. Static fields hold the open editor, its header interface, the
 * decoded tags and a name-to-index map of recognized attributes, so only one file can be handled
 * at a time. A write then drops unchanged fields in MergeTags, sends the toggled ones through the
 * typed Write helpers down to coreWriteTag, and closes the editor last.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace WMVLibrary
{
    /// <summary>
    /// HRESULT values from the Windows Media Format calls, held as signed ints so they compare
    /// directly against COMException.ErrorCode; only NS_E_FILE_OPEN_FAILED is checked in this file.
    /// </summary>
    public enum ComError : int {
		ASF_E_NOTFOUND = unchecked((int)0xC00D07F0),
		NS_E_ATTRIBUTE_READ_ONLY = unchecked((int)0xC00D0BD6),
		NS_E_INVALID_REQUEST = unchecked((int)0xC00D002B),
		NS_E_FILE_OPEN_FAILED = unchecked((int)0xC00D001D)
    }

    public class mainClass
    {
		/// <summary>
		/// The single shared editor. FillTags creates and opens it. A read flushes it and drops the
		/// reference, while a write keeps it open until WriteWMVTags closes it.
		/// </summary>
		private static IWMMetadataEditor2 metadataEditor=null;

		/// <summary>
		/// Decoded tag values, each paired with a Toggle flag. On a write, only fields whose flag
		/// is set reach the file, and MergeTags clears any flag whose value already matches the
		/// file.
		/// </summary>
		public struct WMVTags {
			public string albumArtist;
			public string albumSortOrder;
			public string albumTitle;
			public string author;
			public string category;
			/// <summary>
			/// Filled from the file's markers; on a write, a non-null array replaces every existing
			/// marker.
			/// </summary>
			public chapData[] chapters;
			public string collectionID;
			public string contentID;
			public string copyright;
			public coverData coverArt;
			public string description;
			public string director;
			public TimeSpan duration;
			public string encodedBy;
			public string encodingTool;
			public string genre;
			public string kind;
			public string provider;
			public string producer;
			public string publisher;
			public string contentRating;
			public string rating2;
			public string releaseDate;
			public string screenWriter;
			public string title;
			public string catalogID;
			public bool albumArtistToggle;
			public bool albumSortOrderToggle;
			public bool albumTitleToggle;
			public bool authorToggle;
			public bool categoryToggle;
			public bool chaptersToggle;
			public bool collectionIDToggle;
			public bool contentIDToggle;
			public bool copyrightToggle;
			public bool coverArtToggle;
			public bool descriptionToggle;
			public bool directorToggle;
			public bool durationToggle;
			public bool encodingToolToggle;
			public bool encodedByToggle;
			public bool genreToggle;
			public bool kindToggle;
			public bool providerToggle;
			public bool producerToggle;
			public bool publisherToggle;
			public bool contentRatingToggle;
			public bool rating2Toggle;
			public bool screenWriterToggle;
			public bool releaseDateToggle;
			public bool titleToggle;
			public bool catalogIDToggle;
		}

		public struct coverData {
			public string mimeType;
			public byte[] data;
		}

		public struct chapData {
			public int number;
			public string title;
			public TimeSpan duration;
		}

		/// <summary>
		/// Managed form of the picture attribute that ByteArrayToWMPicture fills, with the
		/// pointed-to strings and bytes already copied out.
		/// </summary>
		public struct structWMPicture {
			public string	MIMEType;
			public byte		pictureType;
			public string	description;
			public ulong	dataLen;
			public byte[]   data;
		}

		/// <summary>
		/// Resets the shared tags so values from an earlier file cannot carry over, then reads with
		/// leaveOpen false so the editor is flushed and released before returning.
		/// </summary>
		public static WMVTags ReadWMVTags(string filename) {
			tags = new WMVTags();
			return FillTags(filename,false,false);
		}
	
		/// <summary>
		/// The file stays open from FillTags through WriteTags; closing the editor is what commits
		/// the changes, so it must come last. The shared tags are reset first, as on a read.
		/// </summary>
		public static void WriteWMVTags(string filename, WMVTags tags) {
			mainClass.tags = new WMVTags();
			// thisTag holds the file's current values; the editor stays open so the writes below
			// go to the same file.
			WMVTags thisTag = FillTags(filename,true,true);
			try {
				// Clears toggles for fields the caller left unchanged so they are not rewritten.
				MergeTags(ref tags,thisTag);
				WriteTags(tags,thisTag);
			} finally {
				metadataEditor.Close();
				metadataEditor = null;
			}
		}
	

		/// <summary>
		/// Wraps a message in WMVLibException; the catch blocks in this class use it to replace COM
		/// and other exceptions, keeping only their message text.
		/// </summary>
		static void RaiseCustomException(string message) {
			throw new WMVLibException(message);
		}

		/// <summary>
		/// Shared by FillTags, BuildHashTable and DecodeTag; the tags parameter of WriteTags and
		/// WriteWMVTags shadows it.
		/// </summary>
		static WMVTags tags;
		/// <summary>
		/// The open editor cast to its header interface; every attribute and marker call goes
		/// through it.
		/// </summary>
		static IWMHeaderInfo3 header;
		/// <summary>
		/// Maps a recognized attribute name to its index in the file. A deletion can shift later
		/// indices, so every deletion rebuilds this map.
		/// </summary>
		static Hashtable attributesHash;

		/// <summary>
		/// Uses the two-call pattern. The first call, with null buffers and zero lengths, only
		/// reports the name length in characters and the value size in bytes; the second fills
		/// buffers of those sizes. Stream 0 selects file-level attributes. The data type and
		/// language index are read but discarded, so callers tell values apart by name alone.
		/// </summary>
		private static void GetAttributeByIndex(UInt16 i, out string attrName, out byte[] attrValue) {
			System.Text.StringBuilder pwszName = null;
			attrValue = null;
			ushort pcchNameLen = 0;
			uint pcbLength = 0;
			WMT_ATTR_DATATYPE aType;
			ushort langIndex;
			header.GetAttributeByIndexEx(0,i,pwszName,ref pcchNameLen,out aType, out langIndex, attrValue, ref pcbLength);
			pwszName = new System.Text.StringBuilder(pcchNameLen);
			attrValue = new byte[pcbLength];
			header.GetAttributeByIndexEx(0,i,pwszName,ref pcchNameLen,out aType, out langIndex, attrValue, ref pcbLength);
			attrName = pwszName.ToString();
		}

		/// <summary>
		/// Re-reads every attribute from the header. This rebuilds the name-to-index map and, as a
		/// side effect, overwrites the decoded values in the shared tags. Any failure becomes a
		/// WMVLibException.
		/// </summary>
		private static void BuildHashTable() {
			try {
				UInt16 count;
				header.GetAttributeCountEx(0, out count);
                // count is only an initial capacity; unrecognized attributes are never added.
                attributesHash = new Hashtable(count);
				for (UInt16 i=0;i<count;i++) {
					string attrName;
					byte[] attrValue;
					GetAttributeByIndex(i,out attrName,out attrValue);
					DecodeTag(ref tags,attrName,attrValue, i);
				}
			} catch (Exception e) {
				RaiseCustomException(e.Message);
			}
		}

		/// <summary>
		/// Opens filename in a new editor, decodes its attributes into the shared tags and loads
		/// its markers as chapters. It returns a copy of the shared tags, since WMVTags is a
		/// struct.
		/// </summary>
		private static WMVTags FillTags(string filename, bool toggle, bool leaveOpen) {
			try {
                WindowsMediaWrapper.CreateEditor(out metadataEditor);
                metadataEditor.Open(filename);
			} catch (COMException e) {
				// A file-open HRESULT gets a message naming the file; any other COM error passes
				// its own message on.
				if (e.ErrorCode==(int)ComError.NS_E_FILE_OPEN_FAILED)
					RaiseCustomException("Failed to open " + filename + ". The file may  be missing or you may not have permission to open it.");
				else
					// Exception message just pasted in here so user knows what happened
					RaiseCustomException("Failed opening file: " + e.Message);
			}
			// RaiseCustomException always throws, so this block runs only after a successful open.
			try {
				header = (IWMHeaderInfo3)metadataEditor;
				BuildHashTable();
				ushort count;
				header.GetMarkerCount(out count);
				// With no markers, chapters keeps whatever the shared tags held, which is null
				// after the reset in both public entry points.
				if (count > 0) {
					tags.chapters = new chapData[count];
					for (UInt16 i = 0; i < count; i++) {
						System.Text.StringBuilder markerName = null;
						UInt16 nameLen = 0;
						UInt64 pTimeMarker = 0;
						// Same two-call pattern as GetAttributeByIndex: the first call reports the
						// name length, and the second fills a buffer of that capacity.
						header.GetMarker(i, markerName, ref nameLen, out pTimeMarker);
						markerName = new System.Text.StringBuilder(nameLen);
						UInt16 nameLen2 = nameLen;
						header.GetMarker(i, markerName, ref nameLen2, out pTimeMarker);
						// number is the zero-based marker index, and duration is the marker's time
						// position in 100-nanosecond ticks, not a length.
						tags.chapters[i].number = i;
						tags.chapters[i].title = markerName.ToString();
						tags.chapters[i].duration = new TimeSpan((long)pTimeMarker);
					}
				}
			} catch (Exception e) {
				RaiseCustomException(e.Message);
			} finally {
				// On a read, the editor is flushed and released here, even after an error; on a
				// write, it stays open for WriteWMVTags to close.
				if (!leaveOpen) {
					metadataEditor.Flush();
					metadataEditor = null;
				}
			}
			return tags;
		}

        /// <summary>
        /// Stores one attribute in its WMVTags field and records its index in the map when the name
        /// is one this class reads or writes. Attribute names outside the switch are ignored
        /// entirely.
        /// </summary>
        private static void DecodeTag(ref WMVTags tags, string tagName, byte[] tagValue, ushort index) 
		{
			string decodedVal = "";
			bool useableTag = true;
			structWMPicture picture;

			// String values end in a two-byte UTF-16 terminator, which is trimmed before decoding:
			// "AB" arrives as 6 bytes, is cut to 4 and decodes to "AB". Math.Max keeps a value
			// shorter than two bytes from producing a negative size. Duration and WM/Picture are
			// binary and skip this step.
			if(tagName != "Duration" && tagName != "WM/Picture") 
			{
				Array.Resize(ref tagValue, Math.Max(tagValue.Length - 2, 0));
				decodedVal = System.Text.Encoding.Unicode.GetString(tagValue);
			}
	
			switch (tagName) 
			{
				case "WM/AlbumArtist":
					tags.albumArtist = decodedVal;
					break;
				case "WM/AlbumSortOrder":
					tags.albumSortOrder = decodedVal;
					break;
				case "WM/AlbumTitle":
					tags.albumTitle = decodedVal;
					break;
				case "WM/UniqueFileIdentifier":
					// WriteTags stores category wrapped as X_id={...}. For "X_id={abc}" (10
					// chars), Substring(6, 3) leaves "abc".
					if(decodedVal.StartsWith("X_id={"))
						decodedVal = decodedVal.Substring(6, decodedVal.Length - 7);
					tags.category = decodedVal;
					break;
				case "Author":
					tags.author = decodedVal;
					break;
				// WM/Category feeds kind, while category comes from WM/UniqueFileIdentifier above.
				case "WM/Category":
					tags.kind = decodedVal;
					break;
				case "WM/CollectionID":
					tags.collectionID = decodedVal;
					break;
				case "WM/ContentID":
					tags.contentID = decodedVal;
					break;
				case "Copyright":
					tags.copyright = decodedVal;
					break;
				case "Description":
				case "WM/SubTitleDescription":
					tags.description = decodedVal;
					break;
				case "WM/Director":
					tags.director = decodedVal;
					break;
				case "Duration":
					// The first 8 bytes are read as a tick count, so a stored value of 10,000,000
					// becomes one second.
					tags.duration = new TimeSpan(BitConverter.ToInt64(tagValue, 0));
					break;
				case "WM/ToolName":
					tags.encodingTool = decodedVal;
					break;
				case "WM/EncodedBy":
					tags.encodedBy = decodedVal;
					break;
				case "WM/Genre":
					tags.genre = decodedVal;
					break;
				case "WM/Picture":
					picture = new structWMPicture();
					ByteArrayToWMPicture(tagValue, ref picture);
					tags.coverArt = new coverData();
					tags.coverArt.data = picture.data;
					tags.coverArt.mimeType = picture.MIMEType;
					break;
				case "WM/Provider":
					tags.provider = decodedVal;
					break;
				case "WM/Producer":
					tags.producer = decodedVal;
					break;
				case "WM/Publisher":
					tags.publisher = decodedVal;
					break;
				case "Rating":
					tags.contentRating = decodedVal;
					break;
				case "WM/ParentalRating":
					tags.rating2 = decodedVal;
					break;
				case "WM/Year":
					tags.releaseDate = decodedVal;
					break;
				case "WM/Writer":
					tags.screenWriter = decodedVal;
					break;
				case "Title":
					tags.title = decodedVal;
					break;
				// These fill no field but are still recorded in the map, so the fixed values
				// written along with kind modify existing attributes instead of adding copies.
				case "WM/MediaClassPrimaryID":
				case "WM/MediaClassSecondaryID":
				case "WM/ContentDistributor":
				case "WM/EncodingSettings":
					break;
				default:
					useableTag = false;
					break;
			}

			// Only the first attribute seen with a given name is recorded. A later duplicate keeps
			// the earlier index, though its value has still overwritten the field above.
			if (useableTag && ! attributesHash.ContainsKey(tagName)) 
			{
				attributesHash.Add(tagName, index);
			}
		}

		/// <summary>
		/// tag1 is the caller's request and tag2 is what the file holds; a set toggle is cleared
		/// when both values are equal. For example, title "Pilot" in both leaves titleToggle false,
		/// so WriteTags skips it. chapters, coverArt, kind and catalogID are not compared, so
		/// toggling them always writes them.
		/// </summary>
		private static void MergeTags(ref WMVTags tag1, WMVTags tag2) 
		{
			if (tag1.albumArtistToggle && tag1.albumArtist == tag2.albumArtist)
				tag1.albumArtistToggle = false;

			if (tag1.albumSortOrderToggle && tag1.albumSortOrder == tag2.albumSortOrder)
				tag1.albumSortOrderToggle = false;

			if (tag1.albumTitleToggle && tag1.albumTitle == tag2.albumTitle)
				tag1.albumTitleToggle = false;

			if (tag1.albumTitleToggle && tag1.albumTitle == tag2.albumTitle)
				tag1.albumTitleToggle = false;

			if (tag1.authorToggle && tag1.author == tag2.author)
				tag1.authorToggle = false;

			if (tag1.categoryToggle && tag1.category == tag2.category)
				tag1.categoryToggle = false;
			
			if (tag1.collectionIDToggle && tag1.collectionID == tag2.collectionID)
				tag1.collectionIDToggle = false;

			if (tag1.contentIDToggle && tag1.contentID == tag2.contentID)
				tag1.contentIDToggle = false;

			if (tag1.copyrightToggle && tag1.copyright == tag2.copyright)
				tag1.copyrightToggle = false;

			if (tag1.descriptionToggle && tag1.description == tag2.description)
				tag1.descriptionToggle = false;

			if (tag1.directorToggle && tag1.director == tag2.director)
				tag1.directorToggle = false;

			if (tag1.durationToggle && tag1.duration == tag2.duration)
				tag1.durationToggle = false;

			if (tag1.encodedByToggle && tag1.encodedBy == tag2.encodedBy)
				tag1.encodedByToggle = false;

			if (tag1.encodingToolToggle && tag1.encodingTool == tag2.encodingTool)
				tag1.encodingToolToggle = false;

			if (tag1.genreToggle && tag1.genre == tag2.genre)
				tag1.genreToggle = false;

			if (tag1.providerToggle && tag1.provider == tag2.provider)
				tag1.providerToggle = false;

			if (tag1.producerToggle && tag1.producer == tag2.producer)
				tag1.producerToggle = false;

			if (tag1.publisherToggle && tag1.publisher == tag2.publisher)
				tag1.publisherToggle = false;

			if (tag1.contentRatingToggle && tag1.contentRating == tag2.contentRating)
				tag1.contentRatingToggle = false;

			if (tag1.rating2Toggle && tag1.rating2 == tag2.rating2)
				tag1.rating2Toggle = false;

			if (tag1.releaseDateToggle && tag1.releaseDate == tag2.releaseDate)
				tag1.releaseDateToggle = false;

			if (tag1.screenWriterToggle && tag1.screenWriter == tag2.screenWriter)
				tag1.screenWriterToggle = false;

			if (tag1.titleToggle && tag1.title == tag2.title)
				tag1.titleToggle = false;
		}

		/// <summary>
		/// Writes each toggled field in a fixed order through the typed helpers; a null or empty
		/// string deletes the attribute instead. description and contentRating each go to two
		/// attributes, so both stay in step.
		/// </summary>
		private static bool WriteTags(WMVTags tags, WMVTags currentTags) 
		{
			if (tags.albumArtistToggle)
				WriteStringTag("WM/AlbumArtist",tags.albumArtist);

			if (tags.albumSortOrderToggle)
				WriteStringTag("WM/AlbumSortOrder",tags.albumSortOrder);

			if (tags.albumTitleToggle)
				WriteStringTag("WM/AlbumTitle",tags.albumTitle);

			if (tags.authorToggle)
				WriteStringTag("Author",tags.author);

			// Wrapped in the X_id={...} form that DecodeTag strips when reading it back.
			if (tags.categoryToggle)
				WriteStringTag("WM/UniqueFileIdentifier","X_id={" + tags.category + "}");

			if (tags.chaptersToggle)
				WriteChapters(tags.chapters);

			if (tags.collectionIDToggle)
				WriteStringTag("WM/CollectionID",tags.collectionID);

			if (tags.contentIDToggle)
				WriteStringTag("WM/ContentID",tags.contentID);

			if (tags.copyrightToggle)
				WriteStringTag("Copyright",tags.copyright);

			if (tags.coverArtToggle)
				WriteCoverArt(tags.coverArt);

			if (tags.descriptionToggle) 
			{
				WriteStringTag("Description",tags.description);
				WriteStringTag("WM/SubTitleDescription",tags.description);
			}

			if (tags.directorToggle)
				WriteStringTag("WM/Director",tags.director);

			if (tags.durationToggle)
				WriteQuadTag("Duration", (ulong)tags.duration.Ticks);

			if (tags.encodedByToggle)
				WriteStringTag("WM/EncodedBy",tags.encodedBy);

			if (tags.encodingToolToggle)
				WriteStringTag("WM/ToolName",tags.encodingTool);

			if (tags.genreToggle)
				WriteStringTag("WM/Genre",tags.genre);

			// Setting kind also writes fixed media-class, distributor and encoding-settings
			// values. The secondary class gets the first GUID only when kind is exactly "Movie"
			// (case-sensitive), and the other GUID for any other kind, including null.
			if (tags.kindToggle)
			{
				WriteStringTag("WM/Category",tags.kind);
				
				WriteGUIDTag("WM/MediaClassPrimaryID",
					"DB9830BD-3AB3-4FAB-8A37-1A995F7FF74B"); // this is the GUID for Video
				WriteStringTag("WM/ContentDistributor",
					"xblwin");
				WriteStringTag("WM/EncodingSettings",
					"{891860F8-84D8-4B21-A177-BCE8AB1AD73B}");

				if(tags.kind == "Movie") {
					WriteGUIDTag("WM/MediaClassSecondaryID",
						"A9B87FC9-BD47-4BF0-AC4F-655B89F7D868");
				}
				else { // assume TV Show
					WriteGUIDTag("WM/MediaClassSecondaryID",
						"BA7F258A-62F7-47A9-B21F-4651C42A000E");
				}
			}
				
			if (tags.providerToggle)
				WriteStringTag("WM/Provider",tags.provider);

			if (tags.producerToggle)
				WriteStringTag("WM/Producer",tags.producer);

			if (tags.publisherToggle)
				WriteStringTag("WM/Publisher",tags.publisher);

			if (tags.contentRatingToggle) 
			{
				WriteStringTag("Rating",tags.contentRating);
				WriteStringTag("WM/ParentalRating",tags.contentRating);
			}

			if (tags.releaseDateToggle)
				WriteStringTag("WM/Year",tags.releaseDate);

			if (tags.screenWriterToggle)
				WriteStringTag("WM/Writer",tags.screenWriter);

			if (tags.titleToggle)
				WriteStringTag("Title",tags.title);

			return true;
		}

		/// <summary>
		/// When the map has the name's index, the attribute is replaced in place. Otherwise it is
		/// added, and the index AddAttribute returns is recorded, so a second write of the same
		/// name in one session modifies rather than duplicates. Stream 0 and language index 0 are
		/// used throughout.
		/// </summary>
		private static void coreWriteTag(string name, byte[] data, WMT_ATTR_DATATYPE type) {
			UInt16 theIndex = 0;
			ulong byteLength = (ulong)data.Length;
			bool indexed;
				
			try {
				if (attributesHash.ContainsKey(name)) {
					theIndex = (UInt16)attributesHash[name];
					indexed = true;
				} else
					indexed = false;
				if (indexed) { // tag is already in file, replace old tag
					header.ModifyAttribute(0, theIndex, type, 0, data, byteLength);
				} else { // tag not yet present in file, just set it
					header.AddAttribute(0, name, ref theIndex, type, 0, data, byteLength);
					attributesHash.Add(name, theIndex);
				}
			} catch (COMException e) {
				if (e.ErrorCode==(int)ComError.NS_E_FILE_OPEN_FAILED)
					RaiseCustomException("Failed open failed.");
				else
					// Exception message just pasted in here so user knows what happened
					RaiseCustomException("failed writing file.  Error = " + e.Message);
			} catch (Exception) {
			}
		}

		/// <summary>
		/// A null or empty value removes the attribute if it is present. The map is rebuilt right
		/// after because the deletion can shift the indices of later attributes. Non-empty values
		/// are stored as UTF-16 bytes.
		/// </summary>
		private static void WriteStringTag(string name, string value) {
			if (value == null || value == "") {
				if (attributesHash.ContainsKey(name)) {
					header.DeleteAttribute(0,(UInt16)attributesHash[name]);
					BuildHashTable();
				}
			} else {
				byte[] data = System.Text.Encoding.Unicode.GetBytes(value);
				coreWriteTag(name,data,WMT_ATTR_DATATYPE.WMT_TYPE_STRING);
			}
		}

		/// <summary>
		/// Same deletion rule as WriteStringTag. A non-empty value must parse as a GUID string, or
		/// the Guid constructor throws; ToByteArray gives its 16-byte layout.
		/// </summary>
		private static void WriteGUIDTag(string name, string value) {
			if (value == null || value == "") {
				if (attributesHash.ContainsKey(name)) {
					header.DeleteAttribute(0,(UInt16)attributesHash[name]);
					BuildHashTable();
				}
			} else {
				byte[] data = new Guid(value).ToByteArray();
				coreWriteTag(name,data,WMT_ATTR_DATATYPE.WMT_TYPE_GUID);
			}
		}

		/// <summary>
		/// Stored as 8 bytes in machine byte order. There is no delete path, so a zero duration is
		/// written as zero.
		/// </summary>
		private static void WriteQuadTag(string name, ulong quad) {
			byte[] data = BitConverter.GetBytes(quad);
			coreWriteTag(name,data,WMT_ATTR_DATATYPE.WMT_TYPE_QWORD);
		}

		/// <summary>
		/// Null data deletes the picture. Otherwise the attribute value is a packed record of
		/// pointers: the MIME type, the description and the image bytes are copied into COM task
		/// memory, and only their addresses go into the record.
		/// </summary>
		private static void WriteCoverArt(coverData cd) {
			if (cd.data == null) {
				if (attributesHash.ContainsKey("WM/Picture")) {
					header.DeleteAttribute(0,(UInt16)attributesHash["WM/Picture"]);
					BuildHashTable();
				}
			} else {
				IntPtr mimeTypePtr = Marshal.StringToCoTaskMemUni(cd.mimeType);
				IntPtr descriptionPtr = Marshal.StringToCoTaskMemUni("Tagged by UniConverter for Windows");
				IntPtr dataPtr = Marshal.AllocCoTaskMem(cd.data.Length);
				for (int i = 0; i < cd.data.Length; i++) 
				{
					Marshal.WriteByte(dataPtr, i, cd.data[i]);
				}
				
				// ok, now package it!
				byte[] data = new byte[29];
				System.IO.MemoryStream ms = new System.IO.MemoryStream(data);
				System.IO.BinaryWriter writer = new System.IO.BinaryWriter(ms);
				writer.Write((ulong)mimeTypePtr.ToInt64());
				writer.Write((byte)3); // cover front
				writer.Write((ulong)descriptionPtr.ToInt64());
				writer.Write((uint)cd.data.Length); // data length
				writer.Write((ulong)dataPtr.ToInt64());
				writer.Close();
				ms.Close();
				coreWriteTag("WM/Picture",data,WMT_ATTR_DATATYPE.WMT_TYPE_BINARY);

				// The copies are released only after coreWriteTag has returned.
				Marshal.FreeCoTaskMem(mimeTypePtr);
				Marshal.FreeCoTaskMem(descriptionPtr);
				Marshal.FreeCoTaskMem(dataPtr);
			}
		}

        /// <summary>
        /// Reverses the WriteCoverArt layout. It reads the two string pointers, the type byte, the
        /// length and the data pointer from the attribute bytes, then copies the strings and image
        /// bytes out of the memory they point to. A negative length, or one larger than the
        /// attribute array, raises WMVLibException before any copy.
        /// </summary>
        private static void ByteArrayToWMPicture(byte[] bytearray, ref structWMPicture picture) 
        {
			System.IO.MemoryStream ms = new System.IO.MemoryStream(bytearray);
			System.IO.BinaryReader br = new System.IO.BinaryReader(ms);

			picture.MIMEType =    Marshal.PtrToStringUni((IntPtr)br.ReadInt64());
			picture.pictureType = br.ReadByte();
			picture.description = Marshal.PtrToStringUni((IntPtr)br.ReadInt64());

			int dataLen = br.ReadInt32();
			if (dataLen < 0 || dataLen > bytearray.Length)
				RaiseCustomException("Invalid picture data length in file.");

			IntPtr dataPtr = (IntPtr)br.ReadInt64();

			picture.dataLen = (ulong)dataLen;
			// Array.Resize on the null data field allocates a new array of dataLen bytes.
			Array.Resize(ref picture.data, (int)picture.dataLen);
			for (int i = 0; i < dataLen; i++) 
			{
				picture.data[i] = Marshal.ReadByte(dataPtr ,i);
			}
		}

		/// <summary>
		/// A null array leaves the file's markers untouched. Otherwise every marker is removed and
		/// the array is added in order, so an empty array clears them all. With 3 markers, the loop
		/// removes index 0 three times and breaks once chapCount is 1. The number field is ignored;
		/// each marker gets the chapter's title and time in ticks.
		/// </summary>
		private static void WriteChapters(chapData[] chapters) {
			UInt16 chapCount;
			if (chapters == null) return;
 			header.GetMarkerCount(out chapCount);
			if (chapCount > 0) {
				while (true) {
					header.RemoveMarker(0);		// delete chapter
					if (chapCount == 1) break;
					chapCount--;
				}
			}
			for (int i = 0; i < chapters.Length; i++) {
				header.AddMarker(chapters[i].title, (UInt64)chapters[i].duration.Ticks);
			}
		}


	}
}
