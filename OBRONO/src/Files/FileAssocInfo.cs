using System;

namespace OBRONO.Files {
    /// <summary>
    /// The program that formats are associated with: its ProgID, executable, the name shown to
    /// the user, its icon and its region.
    /// </summary>
    class FileAssocInfo {
        public string ExecName { get; private set; }
        public string ExecPath { get; private set; }
        public string FriendlyName { get; private set; }
        public string IconPath { get; private set; }
        public string Region { get; private set; }

        /// <summary>
        /// The friendly name defaults to the name, and the icon to the executable's own.
        /// </summary>
        public FileAssocInfo(string execName, string execPath, string friendlyName, string iconPath, string region) {
            if (string.IsNullOrEmpty(execName))
                throw new ArgumentException("The program name is missing.");
            if (string.IsNullOrEmpty(execPath))
                throw new ArgumentException("The program path is missing.");

            ExecName = execName;
            ExecPath = execPath;
            FriendlyName = string.IsNullOrEmpty(friendlyName) ? execName : friendlyName;
            IconPath = string.IsNullOrEmpty(iconPath) ? "\"" + execPath + "\",0" : iconPath;
            Region = region;
        }
    }
}
