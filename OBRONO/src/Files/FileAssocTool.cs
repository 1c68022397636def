using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;

namespace OBRONO.Files {
    /// <summary>
    /// Associates the video and audio formats of MimeTypes with a program, for the current user
    /// (HKEY_CURRENT_USER\Software\Classes). Each operation may run again without error.
    /// </summary>
    class FileAssocTool {
        private const string ClassesKey = @"Software\Classes";

        private readonly FileAssocInfo info;

        public FileAssocTool(FileAssocInfo info) {
            this.info = info;
        }

        /// <summary>
        /// The extensions whose MIME type is a video or audio type.
        /// </summary>
        public static IEnumerable<string> Formats {
            get {
                return MimeTypes.Extensions.Where(ext => {
                    string mimeType = MimeTypes.MimeTypeByExtension(ext);
                    return mimeType.StartsWith("video/") || mimeType.StartsWith("audio/");
                });
            }
        }

        /// <summary>
        /// Registers the ProgID and makes it the default of each format.
        /// </summary>
        public void Associate() {
            using (RegistryKey progId = Registry.CurrentUser.CreateSubKey(ProgIdKey)) {
                progId.SetValue("", info.FriendlyName);
                using (RegistryKey icon = progId.CreateSubKey("DefaultIcon"))
                    icon.SetValue("", info.IconPath);
                using (RegistryKey command = progId.CreateSubKey(@"shell\open\command"))
                    command.SetValue("", "\"" + info.ExecPath + "\" \"%1\"");
            }
            foreach (string ext in Formats) {
                using (RegistryKey format = Registry.CurrentUser.CreateSubKey(FormatKey(ext))) {
                    format.SetValue("", info.ExecName);
                    format.SetValue("Content Type", MimeTypes.MimeTypeByExtension(ext));
                }
            }
        }

        /// <summary>
        /// Adds the ProgID to each format's Open-with list, leaving the default alone.
        /// </summary>
        public void LinkFormats() {
            foreach (string ext in Formats) {
                using (RegistryKey openWith = Registry.CurrentUser.CreateSubKey(OpenWithKeyOf(ext)))
                    openWith.SetValue(info.ExecName, "");
            }
        }

        /// <summary>
        /// Clears each format's default where it is this ProgID.
        /// </summary>
        public void Disassociate() {
            foreach (string ext in Formats) {
                using (RegistryKey format = Registry.CurrentUser.OpenSubKey(FormatKey(ext), true)) {
                    if (format != null && info.ExecName.Equals(format.GetValue("")))
                        format.DeleteValue("");
                }
            }
        }

        /// <summary>
        /// Removes the ProgID and every default and Open-with entry of it.
        /// </summary>
        public void Clean() {
            Registry.CurrentUser.DeleteSubKeyTree(ProgIdKey, false);
            Disassociate();
            foreach (string ext in Formats) {
                using (RegistryKey openWith = Registry.CurrentUser.OpenSubKey(OpenWithKeyOf(ext), true)) {
                    if (openWith != null)
                        openWith.DeleteValue(info.ExecName, false);
                }
            }
        }

        private string ProgIdKey {
            get { return ClassesKey + @"\" + info.ExecName; }
        }

        private static string FormatKey(string ext) {
            return ClassesKey + @"\." + ext;
        }

        private static string OpenWithKeyOf(string ext) {
            return FormatKey(ext) + @"\OpenWithProgids";
        }
    }
}
