// Stand-in for the metadata editor of WMVCore.dll, the Windows Media Format runtime, which these
// machines lack. It implements the members of IWMMetadataEditor2 and IWMHeaderInfo3 that
// WMVLibrary calls, over real ASF files, and hands the header work to TagLibSharp. The native
// shim wmcreateeditor.c (libWMVCore.so) gives WMVLibrary an editor made by Create.
//
// The attributes of stream 0 are, in this order: Title, Author, Copyright, Description and Rating
// of the Content Description object (those that are set), Duration of the File Properties object
// (read-only), the descriptors of the Extended Content Description object, then the stream-0
// records of the Metadata Library object (where GUID values and values over 64 KB live).
// Markers are the entries of the Marker object; their times leave out the file's preroll, as
// players show them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using TagLib;
using TagLib.Asf;
using WMVLibrary;
using AsfFile = TagLib.Asf.File;

namespace WMVCoreStandIn
{
	/// <summary>
	/// Keeps the stream-0 attributes and markers of an ASF file in memory from Open and writes them
	/// back through TagLibSharp when Flush or Close runs. Unlike the Windows Media Format editor,
	/// it serves stream 0 alone, keeps no language list and throws NotImplementedException for
	/// scripts, codec info and the calls without Ex.
	/// </summary>
	public class AsfMetadataEditor : IWMMetadataEditor2, IWMHeaderInfo3
	{
		const int NS_E_FILE_OPEN_FAILED = unchecked((int)0xC00D001D);
		const int NS_E_ATTRIBUTE_READ_ONLY = unchecked((int)0xC00D0BD6);
		const int NS_E_INVALID_REQUEST = unchecked((int)0xC00D002B);
		const int E_NOTIMPL = unchecked((int)0x80004001);
		static readonly string[] ContentNames = { "Title", "Author", "Copyright", "Description", "Rating" };
		static readonly System.Guid MarkerGuid = new System.Guid("F487CD01-A951-11CF-8EE6-00C00C205365");
		static readonly System.Guid MarkerReserved = new System.Guid("4CFEDB20-75F6-11CF-9C0F-00A0C90349CB");

		enum Place { Content, File, Extended, Library }

		class Attribute
		{
			public string Name;
			public WMT_ATTR_DATATYPE Type;
			public byte[] Value;    // strings as UTF-16 without the terminator, WM/Picture as it is stored in the file
			public Place Place;
		}

		class Marker
		{
			public string Name;
			public ulong Time;
			public ulong Offset;
		}

		AsfFile file;
		HeaderObject header;
		TagLib.Asf.Tag tag;
		ulong preroll;
		List<Attribute> attributes;
		List<Marker> markers;
		bool attributesChanged, markersChanged;
		readonly List<IntPtr> pictureMemory = new List<IntPtr>();

		/// <summary>
		/// Called by the native WMCreateEditor: a new editor as an IWMMetadataEditor2 pointer.
		/// </summary>
		public static IntPtr Create()
		{
			return Marshal.GetComInterfaceForObject(new AsfMetadataEditor(), typeof(IWMMetadataEditor2));
		}

		public void Open(string pwszFilename)
		{
			try
			{
				file = new AsfFile(pwszFilename);
				file.Mode = TagLib.File.AccessMode.Read;
				header = new HeaderObject(file, 0);
				file.Mode = TagLib.File.AccessMode.Closed;
			}
			catch (Exception e)
			{
				Release();
				throw new COMException("Can not open " + pwszFilename + ": " + e.Message, NS_E_FILE_OPEN_FAILED);
			}
			tag = new TagLib.Asf.Tag(header);
			attributes = new List<Attribute>();
			ContentDescriptionObject content = tag.ContentDescriptionObject;
			string[] contentValues = { content.Title, content.Author, content.Copyright, content.Description, content.Rating };
			for (int i = 0; i < ContentNames.Length; i++)
				if (!string.IsNullOrEmpty(contentValues[i]))
					attributes.Add(new Attribute { Name = ContentNames[i], Type = WMT_ATTR_DATATYPE.WMT_TYPE_STRING, Value = Encoding.Unicode.GetBytes(contentValues[i]), Place = Place.Content });
			FilePropertiesObject properties = header.Children.OfType<FilePropertiesObject>().First();
			preroll = properties.Preroll * 10000;
			attributes.Add(new Attribute { Name = "Duration", Type = WMT_ATTR_DATATYPE.WMT_TYPE_QWORD,
				Value = BitConverter.GetBytes((ulong)properties.PlayDuration.Ticks - preroll), Place = Place.File });
			foreach (ContentDescriptor d in tag.ExtendedContentDescriptionObject)
			{
				// A descriptor that repeats a content field (some muxers write "title" in both) joins
				// that field, and is saved in the Content Description object alone.
				string contentName = ContentNames.FirstOrDefault(n => n.Equals(d.Name, StringComparison.OrdinalIgnoreCase));
				bool repeatsContent = contentName != null && d.Type == DataType.Unicode;
				if (repeatsContent && attributes.Any(a => a.Name == contentName))
					continue;
				attributes.Add(FromFile(repeatsContent ? contentName : d.Name, d.Type, d.ToString, d.ToByteVector, d.ToBool, d.ToDWord, d.ToQWord, d.ToWord, null,
					repeatsContent ? Place.Content : Place.Extended));
			}
			foreach (DescriptionRecord r in tag.MetadataLibraryObject.Where(r => r.StreamNumber == 0))
				attributes.Add(FromFile(r.Name, r.Type, r.ToString, r.ToByteVector, r.ToBool, r.ToDWord, r.ToQWord, r.ToWord, r.ToGuid, Place.Library));
			markers = ReadMarkers();
			attributesChanged = markersChanged = false;
		}

		public void Close()
		{
			Flush();
		}

		/// <summary>
		/// Saves the changes to the file and closes it.
		/// </summary>
		public void Flush()
		{
			try
			{
				if (attributesChanged || markersChanged)
					Save();
			}
			finally
			{
				Release();
			}
		}

		/// <summary>
		/// The access and share flags are ignored and the file is opened just as Open does, whereas
		/// the Windows Media Format editor opens it with the rights and sharing these flags ask
		/// for.
		/// </summary>
		public void OpenEx(string pwszFilename, uint dwDesiredAccess, uint dwShareMode)
		{
			Open(pwszFilename);
		}

		/// <summary>
		/// Any stream other than 0 reports no attributes here, where the Windows Media Format
		/// editor reports each stream's own attributes.
		/// </summary>
		public void GetAttributeCountEx(ushort wStreamNum, out ushort pcAttributes)
		{
			pcAttributes = (ushort)(wStreamNum == 0 ? attributes.Count : 0);
		}

		/// <summary>
		/// Null buffers ask for the sizes only; the name length counts its terminator.
		/// </summary>
		public void GetAttributeByIndexEx(ushort wStreamNum, ushort wIndex, StringBuilder pwszName, ref ushort pwNameLen,
			out WMT_ATTR_DATATYPE pType, out ushort pwLangIndex, byte[] pValue, ref uint pdwDataLength)
		{
			Attribute attribute = Find(wStreamNum, wIndex);
			pType = attribute.Type;
			// The language index is always 0 here, while the Windows Media Format editor returns
			// the attribute's index in the language list.
			pwLangIndex = 0;
			pwNameLen = (ushort)(attribute.Name.Length + 1);
			if (pwszName != null)
				pwszName.Append(attribute.Name);
			if (pValue == null)
			{
				pdwDataLength = (uint)ValueForCaller(attribute, false).Length;
				return;
			}
			byte[] value = ValueForCaller(attribute, true);
			if (pValue.Length < value.Length)
				throw new COMException("The buffer is too small.", NS_E_INVALID_REQUEST);
			Array.Copy(value, pValue, value.Length);
			pdwDataLength = (uint)value.Length;
		}

		/// <summary>
		/// wLangIndex is ignored, so a language given by the caller is not kept, unlike in the
		/// Windows Media Format editor.
		/// </summary>
		public void ModifyAttribute(ushort wStreamNum, ushort wIndex, WMT_ATTR_DATATYPE Type, ushort wLangIndex, byte[] pValue, ulong dwLength)
		{
			Attribute attribute = Writable(Find(wStreamNum, wIndex));
			attribute.Type = Type;
			attribute.Value = ValueFromCaller(attribute.Name, Type, pValue, dwLength);
			attribute.Place = PlaceOf(attribute);
			attributesChanged = true;
		}

		public void AddAttribute(ushort wStreamNum, string pszName, ref ushort pwIndex, WMT_ATTR_DATATYPE Type, ushort wLangIndex, byte[] pValue, ulong dwLength)
		{
			// The Windows Media Format editor can add attributes to the file's other streams; here
			// only stream 0 is accepted.
			if (wStreamNum != 0)
				throw new COMException("Only stream 0 is supported.", NS_E_INVALID_REQUEST);
			var attribute = Writable(new Attribute { Name = pszName, Type = Type });
			attribute.Value = ValueFromCaller(pszName, Type, pValue, dwLength);
			attribute.Place = PlaceOf(attribute);
			attributes.Add(attribute);
			pwIndex = (ushort)(attributes.Count - 1);
			attributesChanged = true;
		}

		public void DeleteAttribute(ushort wStreamNum, ushort wIndex)
		{
			attributes.Remove(Writable(Find(wStreamNum, wIndex)));
			attributesChanged = true;
		}

		public void GetMarkerCount(out ushort pcMarkers)
		{
			pcMarkers = (ushort)markers.Count;
		}

		/// <summary>
		/// A null buffer asks for the name length only, which counts its terminator.
		/// </summary>
		public void GetMarker(ushort wIndex, StringBuilder pwszMarkerName, ref ushort pcchMarkerNameLen, out ulong pcnsMarkerTime)
		{
			if (wIndex >= markers.Count)
				throw new COMException("No marker " + wIndex + ".", NS_E_INVALID_REQUEST);
			Marker marker = markers[wIndex];
			pcchMarkerNameLen = (ushort)(marker.Name.Length + 1);
			if (pwszMarkerName != null)
				pwszMarkerName.Append(marker.Name);
			pcnsMarkerTime = marker.Time;
		}

		/// <summary>
		/// Markers are kept in time order.
		/// </summary>
		public void AddMarker(string pwszMarkerName, ulong cnsMarkerTime)
		{
			int index = markers.FindLastIndex(m => m.Time <= cnsMarkerTime) + 1;
			markers.Insert(index, new Marker { Name = pwszMarkerName, Time = cnsMarkerTime });
			markersChanged = true;
		}

		public void RemoveMarker(ushort wIndex)
		{
			if (wIndex >= markers.Count)
				throw new COMException("No marker " + wIndex + ".", NS_E_INVALID_REQUEST);
			markers.RemoveAt(wIndex);
			markersChanged = true;
		}

		Attribute Find(ushort stream, ushort index)
		{
			if (stream != 0 || index >= attributes.Count)
				throw new COMException("No attribute " + index + " in stream " + stream + ".", NS_E_INVALID_REQUEST);
			return attributes[index];
		}

		static Attribute Writable(Attribute attribute)
		{
			if (attribute.Name == "Duration")
				throw new COMException("The attribute Duration is read-only.", NS_E_ATTRIBUTE_READ_ONLY);
			return attribute;
		}

		static Place PlaceOf(Attribute attribute)
		{
			if (Array.IndexOf(ContentNames, attribute.Name) >= 0 && attribute.Type == WMT_ATTR_DATATYPE.WMT_TYPE_STRING)
				return Place.Content;
			return attribute.Type == WMT_ATTR_DATATYPE.WMT_TYPE_GUID || attribute.Value.Length > ushort.MaxValue ? Place.Library : Place.Extended;
		}

		static Attribute FromFile(string name, DataType type, Func<string> text, Func<ByteVector> bytes, Func<bool> flag,
			Func<uint> dword, Func<ulong> qword, Func<ushort> word, Func<System.Guid> guid, Place place)
		{
			var attribute = new Attribute { Name = name, Place = place };
			switch (type)
			{
				case DataType.Unicode: attribute.Type = WMT_ATTR_DATATYPE.WMT_TYPE_STRING; attribute.Value = Encoding.Unicode.GetBytes(text()); break;
				case DataType.Bytes: attribute.Type = WMT_ATTR_DATATYPE.WMT_TYPE_BINARY; attribute.Value = bytes().Data; break;
				case DataType.Bool: attribute.Type = WMT_ATTR_DATATYPE.WMT_TYPE_BOOL; attribute.Value = BitConverter.GetBytes(flag() ? 1 : 0); break;
				case DataType.DWord: attribute.Type = WMT_ATTR_DATATYPE.WMT_TYPE_DWORD; attribute.Value = BitConverter.GetBytes(dword()); break;
				case DataType.QWord: attribute.Type = WMT_ATTR_DATATYPE.WMT_TYPE_QWORD; attribute.Value = BitConverter.GetBytes(qword()); break;
				case DataType.Word: attribute.Type = WMT_ATTR_DATATYPE.WMT_TYPE_WORD; attribute.Value = BitConverter.GetBytes(word()); break;
				default: attribute.Type = WMT_ATTR_DATATYPE.WMT_TYPE_GUID; attribute.Value = guid().ToByteArray(); break;
			}
			return attribute;
		}

		/// <summary>
		/// Strings get their terminator. WM/Picture becomes the packed WM_PICTURE layout (MIME type
		/// pointer, picture type, description pointer, data length, data pointer) followed by the
		/// strings and data it points to; the pointers stay valid until the editor is closed.
		/// </summary>
		byte[] ValueForCaller(Attribute attribute, bool allocate)
		{
			if (attribute.Type == WMT_ATTR_DATATYPE.WMT_TYPE_STRING)
				return attribute.Value.Concat(new byte[2]).ToArray();
			if (attribute.Name != "WM/Picture" || attribute.Type != WMT_ATTR_DATATYPE.WMT_TYPE_BINARY)
				return attribute.Value;

			var stored = new ByteVector(attribute.Value);
			byte pictureType = stored[0];
			int dataLength = (int)stored.Mid(1, 4).ToUInt(false);
			int mimeEnd = UnicodeEnd(stored, 5);
			int descriptionEnd = UnicodeEnd(stored, mimeEnd);
			string mimeType = Encoding.Unicode.GetString(attribute.Value, 5, mimeEnd - 7);
			string description = Encoding.Unicode.GetString(attribute.Value, mimeEnd, descriptionEnd - mimeEnd - 2);
			byte[] data = stored.Mid(descriptionEnd, dataLength).Data;

			IntPtr mimePtr = IntPtr.Zero, descriptionPtr = IntPtr.Zero, dataPtr = IntPtr.Zero;
			if (allocate)
			{
				mimePtr = Marshal.StringToCoTaskMemUni(mimeType);
				descriptionPtr = Marshal.StringToCoTaskMemUni(description);
				dataPtr = Marshal.AllocCoTaskMem(Math.Max(data.Length, 1));
				Marshal.Copy(data, 0, dataPtr, data.Length);
				pictureMemory.AddRange(new[] { mimePtr, descriptionPtr, dataPtr });
			}
			var packed = new System.IO.MemoryStream();
			var writer = new System.IO.BinaryWriter(packed);
			writer.Write((ulong)mimePtr.ToInt64());
			writer.Write(pictureType);
			writer.Write((ulong)descriptionPtr.ToInt64());
			writer.Write((uint)data.Length);
			writer.Write((ulong)dataPtr.ToInt64());
			writer.Write(attribute.Value, 5, attribute.Value.Length - 5);
			return packed.ToArray();
		}

		/// <summary>
		/// Strings lose their terminator; WM/Picture is read through the pointers of its packed
		/// WM_PICTURE layout into the form the file stores.
		/// </summary>
		static byte[] ValueFromCaller(string name, WMT_ATTR_DATATYPE type, byte[] value, ulong length)
		{
			value = value.Take((int)length).ToArray();
			if (type == WMT_ATTR_DATATYPE.WMT_TYPE_STRING)
				return Encoding.Unicode.GetBytes(Encoding.Unicode.GetString(value).TrimEnd('\0'));
			if (name != "WM/Picture" || type != WMT_ATTR_DATATYPE.WMT_TYPE_BINARY)
				return value;

			string mimeType = Marshal.PtrToStringUni((IntPtr)BitConverter.ToInt64(value, 0));
			byte pictureType = value[8];
			string description = Marshal.PtrToStringUni((IntPtr)BitConverter.ToInt64(value, 9));
			var data = new byte[BitConverter.ToUInt32(value, 17)];
			Marshal.Copy((IntPtr)BitConverter.ToInt64(value, 21), data, 0, data.Length);
			var stored = new ByteVector(new[] { pictureType });
			stored.Add(ByteVector.FromUInt((uint)data.Length, false));
			stored.Add(Encoding.Unicode.GetBytes(mimeType + "\0"));
			stored.Add(Encoding.Unicode.GetBytes(description + "\0"));
			stored.Add(data);
			return stored.Data;
		}

		// The offset just past the UTF-16 string that starts at start, terminator included.
		static int UnicodeEnd(ByteVector data, int start)
		{
			int i = start;
			while (i + 1 < data.Count && (data[i] != 0 || data[i + 1] != 0))
				i += 2;
			return i + 2;
		}

		List<Marker> ReadMarkers()
		{
			var list = new List<Marker>();
			UnknownObject markerObject = header.Children.OfType<UnknownObject>().FirstOrDefault(o => o.Guid == MarkerGuid);
			if (markerObject == null)
				return list;
			ByteVector data = markerObject.Data;
			uint count = data.Mid(16, 4).ToUInt(false);
			int position = 24 + data.Mid(22, 2).ToUShort(false);
			for (uint i = 0; i < count; i++)
			{
				var marker = new Marker { Offset = data.Mid(position, 8).ToULong(false) };
				ulong time = data.Mid(position + 8, 8).ToULong(false);
				marker.Time = time > preroll ? time - preroll : 0;
				int entryLength = data.Mid(position + 16, 2).ToUShort(false);
				int nameLength = (int)data.Mid(position + 26, 4).ToUInt(false);
				marker.Name = Encoding.Unicode.GetString(data.Mid(position + 30, nameLength * 2).Data).TrimEnd('\0');
				list.Add(marker);
				position += 18 + entryLength;
			}
			return list;
		}

		void Save()
		{
			ContentDescriptionObject content = tag.ContentDescriptionObject;
			content.Title = ContentValue("Title");
			content.Author = ContentValue("Author");
			content.Copyright = ContentValue("Copyright");
			content.Description = ContentValue("Description");
			content.Rating = ContentValue("Rating");

			ExtendedContentDescriptionObject extended = tag.ExtendedContentDescriptionObject;
			foreach (string name in extended.Select(d => d.Name).Distinct().ToList())
				extended.RemoveDescriptors(name);
			MetadataLibraryObject library = tag.MetadataLibraryObject;
			foreach (DescriptionRecord r in library.Where(r => r.StreamNumber == 0).ToList())
				library.RemoveRecords(r.LanguageListIndex, 0, r.Name);
			foreach (Attribute a in attributes)
			{
				if (a.Place == Place.Extended)
					extended.AddDescriptor(ToDescriptor(a));
				else if (a.Place == Place.Library)
					library.AddRecord(ToRecord(a));
			}

			header.AddUniqueObject(content);
			header.AddUniqueObject(extended);
			header.Extension.AddUniqueObject(library);
			if (markersChanged)
				header.AddUniqueObject(new MarkerObject(RenderMarkers()));
			file.Mode = TagLib.File.AccessMode.Write;
			ByteVector rendered = header.Render();
			// The File Properties object keeps the file's size after its GUID, size and file ID.
			int fileProperties = rendered.Find(TagLib.Asf.Guid.AsfFilePropertiesObject.ToByteArray());
			byte[] fileSize = BitConverter.GetBytes(file.Length - (long)header.OriginalSize + rendered.Count);
			for (int i = 0; i < 8; i++)
				rendered[fileProperties + 40 + i] = fileSize[i];
			file.Insert(rendered, 0, (long)header.OriginalSize);
		}

		string ContentValue(string name)
		{
			Attribute attribute = attributes.FirstOrDefault(a => a.Name == name && a.Place == Place.Content);
			return attribute == null ? null : Encoding.Unicode.GetString(attribute.Value);
		}

		static ContentDescriptor ToDescriptor(Attribute a)
		{
			switch (a.Type)
			{
				case WMT_ATTR_DATATYPE.WMT_TYPE_STRING: return new ContentDescriptor(a.Name, Encoding.Unicode.GetString(a.Value));
				case WMT_ATTR_DATATYPE.WMT_TYPE_BOOL: return new ContentDescriptor(a.Name, BitConverter.ToUInt32(a.Value, 0) != 0);
				case WMT_ATTR_DATATYPE.WMT_TYPE_DWORD: return new ContentDescriptor(a.Name, BitConverter.ToUInt32(a.Value, 0));
				case WMT_ATTR_DATATYPE.WMT_TYPE_QWORD: return new ContentDescriptor(a.Name, BitConverter.ToUInt64(a.Value, 0));
				case WMT_ATTR_DATATYPE.WMT_TYPE_WORD: return new ContentDescriptor(a.Name, BitConverter.ToUInt16(a.Value, 0));
				default: return new ContentDescriptor(a.Name, new ByteVector(a.Value));
			}
		}

		static DescriptionRecord ToRecord(Attribute a)
		{
			switch (a.Type)
			{
				case WMT_ATTR_DATATYPE.WMT_TYPE_STRING: return new DescriptionRecord(0, 0, a.Name, Encoding.Unicode.GetString(a.Value));
				case WMT_ATTR_DATATYPE.WMT_TYPE_BOOL: return new DescriptionRecord(0, 0, a.Name, BitConverter.ToUInt32(a.Value, 0) != 0);
				case WMT_ATTR_DATATYPE.WMT_TYPE_DWORD: return new DescriptionRecord(0, 0, a.Name, BitConverter.ToUInt32(a.Value, 0));
				case WMT_ATTR_DATATYPE.WMT_TYPE_QWORD: return new DescriptionRecord(0, 0, a.Name, BitConverter.ToUInt64(a.Value, 0));
				case WMT_ATTR_DATATYPE.WMT_TYPE_WORD: return new DescriptionRecord(0, 0, a.Name, BitConverter.ToUInt16(a.Value, 0));
				case WMT_ATTR_DATATYPE.WMT_TYPE_GUID: return new DescriptionRecord(0, 0, a.Name, new System.Guid(a.Value));
				default: return new DescriptionRecord(0, 0, a.Name, new ByteVector(a.Value));
			}
		}

		// The Marker object's body: reserved GUID, count, reserved word, an empty name, then the entries.
		ByteVector RenderMarkers()
		{
			var data = new ByteVector(MarkerReserved.ToByteArray());
			data.Add(ByteVector.FromUInt((uint)markers.Count, false));
			data.Add(new ByteVector(4));
			foreach (Marker marker in markers)
			{
				byte[] name = Encoding.Unicode.GetBytes(marker.Name + "\0");
				data.Add(ByteVector.FromULong(marker.Offset, false));
				data.Add(ByteVector.FromULong(marker.Time + preroll, false));
				data.Add(ByteVector.FromUShort((ushort)(12 + name.Length), false));
				data.Add(ByteVector.FromUInt((uint)((marker.Time + preroll) / 10000), false));
				data.Add(new ByteVector(4));
				data.Add(ByteVector.FromUInt((uint)(name.Length / 2), false));
				data.Add(name);
			}
			return data;
		}

		void Release()
		{
			foreach (IntPtr memory in pictureMemory)
				Marshal.FreeCoTaskMem(memory);
			pictureMemory.Clear();
			if (file != null)
				file.Dispose();
			file = null;
		}

		class MarkerObject : TagLib.Asf.Object
		{
			readonly ByteVector body;

			public MarkerObject(ByteVector body) : base(MarkerGuid)
			{
				this.body = body;
			}

			public override ByteVector Render()
			{
				return Render(body);
			}
		}

		// The rest of the interfaces is not used by WMVLibrary.
		public void GetAttributeCount(ushort wStreamNum, out ushort pcAttributes) { throw new NotImplementedException(); }
		/// <summary>
		/// These throw NotImplementedException, which COM callers see as E_NOTIMPL, whereas the
		/// Windows Media Format editor implements each of them.
		/// </summary>
		public void GetAttributeByIndex(ushort wIndex, ref ushort pwStreamNum, StringBuilder pwszName, ref ushort pcchNameLen, out WMT_ATTR_DATATYPE pType, byte[] pValue, ref ushort pcbLength) { throw new NotImplementedException(); }
		public void GetAttributeByName(ref ushort pwStreamNum, string pszName, out WMT_ATTR_DATATYPE pType, byte[] pValue, ref ushort pcbLength) { throw new NotImplementedException(); }
		public void SetAttribute(ushort wStreamNum, string pszName, WMT_ATTR_DATATYPE Type, byte[] pValue, ushort cbLength) { throw new NotImplementedException(); }
		public void GetScriptCount(out ushort pcScripts) { throw new NotImplementedException(); }
		public void GetScript(ushort wIndex, StringBuilder pwszType, ref ushort pcchTypeLen, StringBuilder pwszCommand, ref ushort pcchCommandLen, out ulong pcnsScriptTime) { throw new NotImplementedException(); }
		public void AddScript(string pwszType, string pwszCommand, ulong cnsScriptTime) { throw new NotImplementedException(); }
		public void RemoveScript(ushort wIndex) { throw new NotImplementedException(); }
		public void GetCodecInfoCount(out uint pcCodecInfos) { throw new NotImplementedException(); }
		public void GetCodecInfo(uint wIndex, ref ushort pcchName, StringBuilder pwszName, ref ushort pcchDescription, StringBuilder pwszDescription, out uint pCodecType, ref ushort pcbCodecInfo, byte[] pbCodecInfo) { throw new NotImplementedException(); }
		public void GetAttributeIndices(ushort wStreamNum, string pwszName, ref ushort pwLangIndex, ushort[] pwIndices, ref ushort pwCount) { throw new NotImplementedException(); }
		public void AddCodecInfo(string pwszName, string pwszDescription, uint codecType, ushort cbCodecInfo, byte[] pbCodecInfo) { throw new NotImplementedException(); }
	}
}
