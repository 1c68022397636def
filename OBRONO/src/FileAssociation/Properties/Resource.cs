using System.IO;
using System.Reflection;

namespace OBRONO.FileAssociation.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up the program's resources.
    /// </summary>
    internal class Resource {
        internal Resource() {
        }

        /// <summary>
        ///   Looks up the help text, a UTF-8 file of type System.Byte[].
        /// </summary>
        internal static byte[] README {
            get {
                using (Stream stream = typeof(Resource).Assembly.GetManifestResourceStream("OBRONO.FileAssociation.Resources.README.txt"))
                using (MemoryStream memory = new MemoryStream()) {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }
    }
}
