/*
 * Exposes the native WMCreateEditor entry point. PreserveSig false turns a failing HRESULT into an
 * exception, which FillTags catches; the private constructor blocks instances.
 */
using System.Runtime.InteropServices;

namespace WMVLibrary
{
    public class WindowsMediaWrapper
    {
        [DllImport(@"WMVCore.dll",
            EntryPoint = "WMCreateEditor",
            CharSet = CharSet.Unicode,
            PreserveSig = false, ExactSpelling = true,
            SetLastError = true)]
        public static extern void CreateEditor([MarshalAs(UnmanagedType.Interface)] out IWMMetadataEditor2 ppEditor);

        private WindowsMediaWrapper() {}
    }
}
