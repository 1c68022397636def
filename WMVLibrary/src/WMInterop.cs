/*
 * Declares the COM interop types for editing the metadata of Windows Media files: the attribute
 * data-type enum and two interfaces. Both interfaces are declared InterfaceIsIUnknown, so each
 * call is routed by its slot position: the inherited methods must stay first and every method must
 * stay in its native order, or a call lands on the wrong function. The methods return void, so a
 * failing HRESULT is thrown as an exception instead of returned. The editor opens a file, and
 * IWMHeaderInfo3 reads and writes its attributes and markers.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WMVLibrary
{
	/// <summary>
	/// Attribute data types of the Windows Media Format SDK (wmsdkidl.h).
	/// </summary>
	public enum WMT_ATTR_DATATYPE
	{
		/// <summary>
		/// These numbers cross into native code as Type and back as pType, so they must equal the
		/// native enum values.
		/// </summary>
		WMT_TYPE_DWORD = 0,
		WMT_TYPE_STRING = 1,
		WMT_TYPE_BINARY = 2,
		WMT_TYPE_BOOL = 3,
		WMT_TYPE_QWORD = 4,
		WMT_TYPE_WORD = 5,
		WMT_TYPE_GUID = 6
	}

	/// <summary>
	/// IWMMetadataEditor2, with the methods of its base IWMMetadataEditor
	/// {96406BD9-2B2B-11d3-B36B-00C04F6108FF} first, in vtable order.
	/// </summary>
	[ComImport, Guid("203CFFE3-2E18-4fdf-B59D-6E71530534CF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IWMMetadataEditor2
	{
		/// <summary>
		/// Open comes before any header call. Flush writes pending changes to the file, and Close
		/// ends the session.
		/// </summary>
		void Open([In, MarshalAs(UnmanagedType.LPWStr)] string pwszFilename);
		void Close();
		void Flush();
		void OpenEx([In, MarshalAs(UnmanagedType.LPWStr)] string pwszFilename, [In] uint dwDesiredAccess, [In] uint dwShareMode);
	}

	/// <summary>
	/// IWMHeaderInfo3, with the methods of IWMHeaderInfo {96406BDA-2B2B-11d3-B36B-00C04F6108FF} and
	/// IWMHeaderInfo2 {15CF9781-454E-482e-B393-85FAE487A810} first, in vtable order.
	/// </summary>
	[ComImport, Guid("15CC68E3-27CC-4ecd-B222-3F5D02D80BD5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IWMHeaderInfo3
	{
		// IWMHeaderInfo
		void GetAttributeCount([In] ushort wStreamNum, [Out] out ushort pcAttributes);
		/// <summary>
		/// pcchNameLen counts characters and pcbLength counts bytes. A call with null buffers can
		/// return both sizes, and a second call with buffers of those sizes returns the data.
		/// </summary>
		void GetAttributeByIndex([In] ushort wIndex, [In, Out] ref ushort pwStreamNum, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszName,
			[In, Out] ref ushort pcchNameLen, [Out] out WMT_ATTR_DATATYPE pType, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] pValue, [In, Out] ref ushort pcbLength);
		void GetAttributeByName([In, Out] ref ushort pwStreamNum, [In, MarshalAs(UnmanagedType.LPWStr)] string pszName, [Out] out WMT_ATTR_DATATYPE pType,
			[Out, MarshalAs(UnmanagedType.LPArray)] byte[] pValue, [In, Out] ref ushort pcbLength);
		/// <summary>
		/// A WMT_TYPE_STRING value is UTF-16 with a null terminator, so "Intro" takes 12 bytes.
		/// cbLength is a ushort, so this method can't pass values over 65535 bytes.
		/// </summary>
		void SetAttribute([In] ushort wStreamNum, [In, MarshalAs(UnmanagedType.LPWStr)] string pszName, [In] WMT_ATTR_DATATYPE Type,
			[In, MarshalAs(UnmanagedType.LPArray)] byte[] pValue, [In] ushort cbLength);
		void GetMarkerCount([Out] out ushort pcMarkers);
		/// <summary>
		/// pcnsMarkerTime is in 100-nanosecond units, so a marker at 1000 ms reads as 10,000,000.
		/// </summary>
		void GetMarker([In] ushort wIndex, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszMarkerName, [In, Out] ref ushort pcchMarkerNameLen,
			[Out] out ulong pcnsMarkerTime);
		void AddMarker([In, MarshalAs(UnmanagedType.LPWStr)] string pwszMarkerName, [In] ulong cnsMarkerTime);
		void RemoveMarker([In] ushort wIndex);
		void GetScriptCount([Out] out ushort pcScripts);
		void GetScript([In] ushort wIndex, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszType, [In, Out] ref ushort pcchTypeLen,
			[Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszCommand, [In, Out] ref ushort pcchCommandLen, [Out] out ulong pcnsScriptTime);
		void AddScript([In, MarshalAs(UnmanagedType.LPWStr)] string pwszType, [In, MarshalAs(UnmanagedType.LPWStr)] string pwszCommand, [In] ulong cnsScriptTime);
		void RemoveScript([In] ushort wIndex);
		// IWMHeaderInfo2
		void GetCodecInfoCount([Out] out uint pcCodecInfos);
		void GetCodecInfo([In] uint wIndex, [In, Out] ref ushort pcchName, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszName,
			[In, Out] ref ushort pcchDescription, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszDescription, [Out] out uint pCodecType,
			[In, Out] ref ushort pcbCodecInfo, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] pbCodecInfo);
		// IWMHeaderInfo3
		void GetAttributeCountEx([In] ushort wStreamNum, [Out] out ushort pcAttributes);
		/// <summary>
		/// pwCount is in and out. A call with a null pwIndices can return the count, and a second
		/// call with an array of that size returns the indices.
		/// </summary>
		void GetAttributeIndices([In] ushort wStreamNum, [In, MarshalAs(UnmanagedType.LPWStr)] string pwszName, [In] ref ushort pwLangIndex,
			[Out, MarshalAs(UnmanagedType.LPArray)] ushort[] pwIndices, [In, Out] ref ushort pwCount);
		/// <summary>
		/// pdwDataLength is a uint, so this call can return values longer than the 65535 bytes that
		/// GetAttributeByIndex can carry.
		/// </summary>
		void GetAttributeByIndexEx([In] ushort wStreamNum, [In] ushort wIndex, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszName,
			[In, Out] ref ushort pwNameLen, [Out] out WMT_ATTR_DATATYPE pType, [Out] out ushort pwLangIndex,
			[Out, MarshalAs(UnmanagedType.LPArray)] byte[] pValue, [In, Out] ref uint pdwDataLength);
		void ModifyAttribute([In] ushort wStreamNum, [In] ushort wIndex, [In] WMT_ATTR_DATATYPE Type, [In] ushort wLangIndex,
			[In, MarshalAs(UnmanagedType.LPArray)] byte[] pValue, [In] ulong dwLength);
		/// <summary>
		/// pwIndex receives the index assigned to the new attribute.
		/// </summary>
		void AddAttribute([In] ushort wStreamNum, [In, MarshalAs(UnmanagedType.LPWStr)] string pszName, [In, Out] ref ushort pwIndex,
			[In] WMT_ATTR_DATATYPE Type, [In] ushort wLangIndex, [In, MarshalAs(UnmanagedType.LPArray)] byte[] pValue, [In] ulong dwLength);
		void DeleteAttribute([In] ushort wStreamNum, [In] ushort wIndex);
		void AddCodecInfo([In, MarshalAs(UnmanagedType.LPWStr)] string pwszName, [In, MarshalAs(UnmanagedType.LPWStr)] string pwszDescription,
			[In] uint codecType, [In] ushort cbCodecInfo, [In, MarshalAs(UnmanagedType.LPArray)] byte[] pbCodecInfo);
	}
}
