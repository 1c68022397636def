/*
 * Static lookup tables that translate file extensions to MIME types and back, plus two private
 * tables between dotted type identifiers (such as "public.jpeg") and MIME types. The static
 * constructor fills all four dictionaries once, before first use. The extension-to-MIME table is
 * the primary one, and the MIME-to-extension table is derived from it, so each MIME type keeps a
 * single extension. The two public lookups differ in how they treat input: extensions are trimmed,
 * stripped of leading dots and lowercased, while MIME types must match exactly. Both return an
 * empty string for null or empty input.
 */
using System;
using System.Collections.Generic;

namespace OBRONO.Files {
    /// <summary>
    /// http://en.wikipedia.org/wiki/MIME_type
    /// </summary>
    static class MimeTypes {
        #region MimeTypeByExtension
        public const string MP4Video = "video/mp4";

        /// <summary>
        /// The same value is also used for the mp2, mpa and mpga extensions in the table below.
        /// </summary>
        public const string MP3Audio = "audio/mpeg";
        // M4A, M4P, M4B: audio/x-m4a

        public const string BMPImage = "image/bmp"; 
        public const string JPEGImage = "image/jpeg";   // image/jpg is a non-canonical form, but many companies use it
        public const string PNGImage = "image/png";
        public const string GIFImage = "image/gif";

        public const string HEICImage = "image/heic";
        public const string HEIFImage = "image/heif";

        public const string TIFFImage = "image/tiff";

        /// <summary>
        /// PlainText and TextFile hold the same string, so no lookup can tell them apart.
        /// </summary>
        public const string PlainText = "text/plain";   // text.txt
        public const string TextFile = "text/plain";    // TEXT, text .text
        public const string RtfFile = "text/rtf";
        public const string HtmlFile = "text/html";
        public const string XmlFile = "text/xml";
        public const string vCardText = "text/vcard";   // text/x-vcard is not standard
        public const string CSVFile = "text/csv";

        public const string AndroidvCardText = "text/x-vcard";

        public const string ePubBook = "application/epub+zip";
        public const string ZipArchive = "application/zip";
        public const string iPhoneApp = "application/iphone";
        public const string SmilText = "application/smil";

        // The catch-all for binary data.
        // http://www.ietf.org/rfc/rfc2046.txt
        public const string OctetStream = "application/octet-stream";

        // http://filext.com/faq/office_mime_types.php?ref=34
        public const string Word2003Document = "application/vnd.ms-word";
        public const string Excel2003Document = "application/vnd.ms-excel";
        public const string PPT2003Document = "application/vnd.ms-powerpoint";
        public const string PPS2003Document = "application/vnd.ms-powerpoint";   // Same with ppt;

        public const string Word2007Document = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
        public const string Excel2007Document = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        public const string PPT2007Document = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
        public const string PPS2007Document = "application/vnd.openxmlformats-officedocument.presentationml.slideshow";    // Same with pptx

        // http://en.wikipedia.org/wiki/Apple_File_Formats
        public const string PagesDocument = "application/x-iwork-pages-sffpages";
        public const string KeynoteDocument = "application/x-iwork-keynote-sffkey";
        public const string NumbersDocument = "application/x-iwork-numbers-sffnumbers";

        public const string DXFFile = "application/x-dxf";      // AutoDesk Drawing Exchange Format File
        #endregion MimeTypeByExtension

        #region MimeType

        /// <summary>
        /// Maps dotted identifiers to MIME types. Several of its targets are literals that are not
        /// among the constants above.
        /// </summary>
        private static Dictionary<string, string> UTIMimeType;
        /// <summary>
        /// This is a reverse direction, not a mirror of UTIMimeType. Here "image/x-icon" maps to
        /// com.microsoft.ico, while the forward table maps com.microsoft.ico to "image/x-ico".
        /// Several MIME types also share one identifier.
        /// </summary>
        private static Dictionary<string, string> mimeTypeUTI;

        private static Dictionary<string, string> MimeTypeExtensionDictionary;
        private static Dictionary<string, string> MimeTypeDictionary;

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so every key added below must be unique within
        /// its table. Otherwise the static constructor fails, and the first use of MimeTypes throws
        /// a TypeInitializationException.
        /// </summary>
        static MimeTypes() {
            UTIMimeType = new Dictionary<string, string>();
            UTIMimeType.Add("public.jpeg", JPEGImage);
            UTIMimeType.Add("public.png", PNGImage);
            UTIMimeType.Add("public.heic", HEICImage);
            UTIMimeType.Add("public.tiff", TIFFImage);
            UTIMimeType.Add("public.jpeg-2000", "image/jp2");
            UTIMimeType.Add("com.compuserve.gif", GIFImage);
            UTIMimeType.Add("com.microsoft.ico", "image/x-ico");
            UTIMimeType.Add("com.microsoft.bmp", BMPImage);
            UTIMimeType.Add("com.apple.pict", "image/pict");
            UTIMimeType.Add("com.apple.icns", "image/icns");
            UTIMimeType.Add("com.apple.quicktime-movie", "video/quicktime");
            UTIMimeType.Add("com.apple.m4v-video", "video/m4v");
            UTIMimeType.Add("public.mpeg-4", MimeTypes.MP4Video);
            UTIMimeType.Add("public.mpeg", "video/mpeg");
            UTIMimeType.Add("com.apple.m4a-audio", "audio/m4a");
            UTIMimeType.Add("com.apple.protected-mpeg-4-audio", "audio/m4b");
            UTIMimeType.Add("public.mp3", "audio/mp3");
            UTIMimeType.Add("public.plain-text", MimeTypes.PlainText);
            // Both identifiers map to PlainText, but the reverse table maps PlainText back only to
            // "public.plain-text".
            UTIMimeType.Add("public.text", MimeTypes.PlainText);
            UTIMimeType.Add("public.url", "text/url");
            UTIMimeType.Add("public.vcard", vCardText);
            UTIMimeType.Add("public.rtf", RtfFile);
            UTIMimeType.Add("public.html", HtmlFile);
            UTIMimeType.Add("com.apple.notes.sketch", "application/com.apple.notes.sketch");
            UTIMimeType.Add("com.apple.drawing", "application/com.apple.drawing");
            UTIMimeType.Add("com.apple.notes.gallery", "application/com.apple.notes.gallery");
            UTIMimeType.Add("com.apple.notes.table", "application/com.apple.notes.table");
            UTIMimeType.Add("org.openxmlformats.presentationml.presentation", PPT2007Document);

            mimeTypeUTI = new Dictionary<string, string>();
            mimeTypeUTI.Add(JPEGImage, "public.jpeg");
            mimeTypeUTI.Add(PNGImage, "public.png");
            mimeTypeUTI.Add(GIFImage, "com.compuserve.gif");
            mimeTypeUTI.Add("image/x-icon", "com.microsoft.ico");
            mimeTypeUTI.Add(BMPImage, "com.microsoft.bmp");
            mimeTypeUTI.Add(HEICImage, "public.heic");
            mimeTypeUTI.Add(HEIFImage, "public.heif");
            mimeTypeUTI.Add(TIFFImage, "public.tiff");
            mimeTypeUTI.Add("video/m4v", "com.apple.m4v-video");
            mimeTypeUTI.Add("audio/m4a", "com.apple.m4a-audio");
            mimeTypeUTI.Add(MimeTypes.MP4Video, "public.mpeg-4");
            mimeTypeUTI.Add("video/quicktime", "com.apple.quicktime-movie");
            mimeTypeUTI.Add(vCardText, "public.vcard");
            // Both "text/vcard" and this MIME type map to the same "public.vcard" identifier.
            mimeTypeUTI.Add("text/x-vlocation", "public.vcard");
            mimeTypeUTI.Add(MimeTypes.PlainText, "public.plain-text");
            mimeTypeUTI.Add(PPT2007Document, "org.openxmlformats.presentationml.presentation");
            mimeTypeUTI.Add("application/x-diskcopy", "dyn.age80k5ph");
            mimeTypeUTI.Add("application/com.apple.notes.sketch", "com.apple.notes.sketch");
            mimeTypeUTI.Add("application/com.apple.drawing", "com.apple.drawing");
            mimeTypeUTI.Add("application/com.apple.notes.gallery", "com.apple.notes.gallery");
            mimeTypeUTI.Add("application/com.apple.notes.table", "com.apple.notes.table");
            // These three values are bare extension words rather than dotted identifiers. Their
            // keys use vnd.apple types, whereas the extension table maps key, pages and numbers to
            // the x-iwork constants.
            mimeTypeUTI.Add("application/vnd.apple.keynote", "key");
            mimeTypeUTI.Add("application/vnd.apple.pages", "pages");
            mimeTypeUTI.Add("application/vnd.apple.numbers", "numbers");

            MimeTypeExtensionDictionary = new Dictionary<string, string>();
            // These two entries are preset because no extension in MimeTypeDictionary maps to the
            // sequence types. The fill loop below only adds missing keys, so they survive.
            // ExtensionByMimeType("image/heic-sequence") therefore returns "heic".
            MimeTypeExtensionDictionary.Add("image/heif-sequence", "heif");
            MimeTypeExtensionDictionary.Add("image/heic-sequence", "heic");

            MimeTypeDictionary = new Dictionary<string, string>();
            // Keys are lowercase and carry no leading dot, matching the normalized form
            // MimeTypeByExtension looks up. A key written with uppercase letters or a dot could
            // never be found.
            MimeTypeDictionary.Add("3g2", "video/3gpp2");
            MimeTypeDictionary.Add("3gp", "video/3gpp");
            MimeTypeDictionary.Add("3gp2", "video/3gpp2");
            MimeTypeDictionary.Add("3gpp", "video/3gpp");
            MimeTypeDictionary.Add("mp4", MimeTypes.MP4Video);
            MimeTypeDictionary.Add("mpe", "video/mpeg");
            MimeTypeDictionary.Add("mpeg", "video/mpeg");
            MimeTypeDictionary.Add("mpg", "video/mpeg");
            MimeTypeDictionary.Add("avi", "video/x-msvideo");
            MimeTypeDictionary.Add("m4u", "video/vnd.mpegurl");
            MimeTypeDictionary.Add("m4v", "video/m4v");
            MimeTypeDictionary.Add("mov", "video/quicktime");
            MimeTypeDictionary.Add("mkv", "video/x-matroska");
            MimeTypeDictionary.Add("flv", "video/x-flv");
            MimeTypeDictionary.Add("movie", "video/x-sgi-movie");
            MimeTypeDictionary.Add("m2t", "video/vnd.dlna.mpeg-tts");
            MimeTypeDictionary.Add("m2ts", "video/vnd.dlna.mpeg-tts");
            MimeTypeDictionary.Add("m2v", "video/mpeg");
            MimeTypeDictionary.Add("mp2v", "video/mpeg");
            MimeTypeDictionary.Add("wmv", "video/x-ms-wmv");
            MimeTypeDictionary.Add("asf", "video/x-ms-asf");
            MimeTypeDictionary.Add("f4v", "video/x-f4v");
            MimeTypeDictionary.Add("vob", "video/x-ms-vob");
            MimeTypeDictionary.Add("rm", "video/vnd.rn-realmedia");
            MimeTypeDictionary.Add("rmvb", "video/vnd.rn-realvideo");
            MimeTypeDictionary.Add("mts", "video/avchd");
            MimeTypeDictionary.Add("mod", "video/mpeg");
            MimeTypeDictionary.Add("tp", "video/tp");
            MimeTypeDictionary.Add("trp", "video/trp");
            // "ts" and "m2t"/"m2ts" map to different MIME types, even though they sit in the same
            // group.
            MimeTypeDictionary.Add("ts", "video/mp2t");

            MimeTypeDictionary.Add("mp3", MimeTypes.MP3Audio);
            MimeTypeDictionary.Add("mp2", MimeTypes.MP3Audio);
            // This value differs from the "audio/m4a" used by the identifier tables, so m4a files
            // do not round-trip through both kinds of table.
            MimeTypeDictionary.Add("m4a", "audio/mp4a-latm");
            MimeTypeDictionary.Add("mpa", MimeTypes.MP3Audio);

            MimeTypeDictionary.Add("m4b", "audio/x-m4b"); //If the MIME type is set to application/x-m4b, Firefox thinks this format as MPEG video. That's a huge bug.
            MimeTypeDictionary.Add("m4p", "audio/x-m4p"); //If the MIME type is set to application/x-m4p, Firefox thinks this format as MPEG video. That's a huge bug.
            MimeTypeDictionary.Add("m4r", "audio/x-m4r"); //If the MIME type is set to application/x-m4r, Firefox thinks this format as MPEG video. That's a huge bug.

            MimeTypeDictionary.Add("mpga", MimeTypes.MP3Audio);
            MimeTypeDictionary.Add("aac", "audio/aac");
            MimeTypeDictionary.Add("ac3", "audio/ac3");
            MimeTypeDictionary.Add("aif", "audio/x-aiff");
            MimeTypeDictionary.Add("aifc", "audio/x-aiff");
            MimeTypeDictionary.Add("aiff", "audio/x-aiff");
            MimeTypeDictionary.Add("au", "audio/basic");
            MimeTypeDictionary.Add("ra", "audio/x-pn-realaudio");
            MimeTypeDictionary.Add("ram", "audio/x-pn-realaudio");
            MimeTypeDictionary.Add("wav", "audio/x-wav");
            MimeTypeDictionary.Add("wma", "audio/x-ms-wma");
            MimeTypeDictionary.Add("snd", "audio/basic");
            MimeTypeDictionary.Add("mid", "audio/midi");
            MimeTypeDictionary.Add("midi", "audio/midi");
            MimeTypeDictionary.Add("mka", "audio/x-matroska");
            MimeTypeDictionary.Add("flac", "audio/x-flac");
            MimeTypeDictionary.Add("amr", "audio/amr");
            MimeTypeDictionary.Add("ogg", "audio/ogg");
            MimeTypeDictionary.Add("ape", "audio/ape");
            MimeTypeDictionary.Add("m3u", "audio/x-mpegurl");

            MimeTypeDictionary.Add("bmp", MimeTypes.BMPImage);
            MimeTypeDictionary.Add("gif", MimeTypes.GIFImage);
            MimeTypeDictionary.Add("jp2", "image/jp2"); //Since no MIME Type defined for .JP2(JPEG2000)
            MimeTypeDictionary.Add("jpg", MimeTypes.JPEGImage);
            MimeTypeDictionary.Add("jpeg", MimeTypes.JPEGImage);
            MimeTypeDictionary.Add("jpe", MimeTypes.JPEGImage);
            MimeTypeDictionary.Add("png", MimeTypes.PNGImage);
            MimeTypeDictionary.Add("tif", MimeTypes.TIFFImage);
            MimeTypeDictionary.Add("tiff", MimeTypes.TIFFImage);
            MimeTypeDictionary.Add("ico", "image/x-icon");
            MimeTypeDictionary.Add("pic", "image/pict");
            MimeTypeDictionary.Add("pict", "image/pict");
            MimeTypeDictionary.Add("wbmp", "image/vnd.wap.wbmp");
            MimeTypeDictionary.Add("heif", MimeTypes.HEIFImage);
            MimeTypeDictionary.Add("heic", MimeTypes.HEICImage);
            MimeTypeDictionary.Add("cpbitmap", "image/cpbitmap");
            MimeTypeDictionary.Add("webp", "image/webp");

            // Because TextFile equals PlainText, ExtensionByMimeType("text/plain") returns "txt".
            MimeTypeDictionary.Add("txt", MimeTypes.TextFile);
            MimeTypeDictionary.Add("htm", MimeTypes.HtmlFile);
            MimeTypeDictionary.Add("html", MimeTypes.HtmlFile);
            MimeTypeDictionary.Add("xml", MimeTypes.XmlFile);

            MimeTypeDictionary.Add("vcf", MimeTypes.vCardText);
            MimeTypeDictionary.Add("rtf", MimeTypes.RtfFile);

            MimeTypeDictionary.Add("smi", MimeTypes.SmilText);
            MimeTypeDictionary.Add("smil", MimeTypes.SmilText);

            MimeTypeDictionary.Add("ipa", MimeTypes.iPhoneApp);
            MimeTypeDictionary.Add("apk", "application/vnd.android.package-archive");
            MimeTypeDictionary.Add("zip", MimeTypes.ZipArchive);

            // rar is the only extension mapped to OctetStream, so
            // ExtensionByMimeType("application/octet-stream") returns "rar".
            MimeTypeDictionary.Add("rar", MimeTypes.OctetStream);
            MimeTypeDictionary.Add("pdf", "application/pdf");
            MimeTypeDictionary.Add("epub", MimeTypes.ePubBook);
            MimeTypeDictionary.Add("fdf", "application/vnd.fdf");

            MimeTypeDictionary.Add("doc", MimeTypes.Word2003Document);
            MimeTypeDictionary.Add("xls", MimeTypes.Excel2003Document);
            // ppt and pps share a value, so the reverse table keeps only one of them for
            // "application/vnd.ms-powerpoint".
            MimeTypeDictionary.Add("ppt", "application/vnd.ms-powerpoint");
            MimeTypeDictionary.Add("pps", "application/vnd.ms-powerpoint");

            MimeTypeDictionary.Add("docx", MimeTypes.Word2007Document);
            MimeTypeDictionary.Add("xlsx", MimeTypes.Excel2007Document);
            MimeTypeDictionary.Add("pptx", MimeTypes.PPT2007Document);
            MimeTypeDictionary.Add("ppsx", MimeTypes.PPS2007Document);

            MimeTypeDictionary.Add("key", MimeTypes.KeynoteDocument);
            MimeTypeDictionary.Add("pages", MimeTypes.PagesDocument);
            MimeTypeDictionary.Add("numbers", MimeTypes.NumbersDocument);

            MimeTypeDictionary.Add("dxf", MimeTypes.DXFFile);
            MimeTypeDictionary.Add("svg", "image/svg+xml");

            // Fill MimeTypeExtensionDictionary.
            foreach (KeyValuePair<string, string> pair in MimeTypeDictionary) {
                if (!MimeTypeExtensionDictionary.ContainsKey(pair.Value))
                    MimeTypeExtensionDictionary.Add(pair.Value, pair.Key);
            }
        }

        /// <summary>
        /// Normalizes the extension, then looks it up. Null or empty input returns string.Empty. An
        /// unknown non-empty extension returns null, because TryGetValue overwrites the out
        /// variable with its default on a miss.
        /// </summary>
        public static string MimeTypeByExtension(string extension) {
            string mimeType = string.Empty;
            if (!string.IsNullOrEmpty(extension)) {
                // Leading and trailing spaces and every leading dot are removed, and the result is
                // lowercased with invariant culture. For example, " ..JPG " becomes "jpg", which
                // maps to "image/jpeg".
                string ext = extension.Trim().TrimStart('.').ToLowerInvariant();
                MimeTypeDictionary.TryGetValue(ext, out mimeType);
            }
            return mimeType;
        }

        /// <summary>
        /// Every extension of the table, for callers that pick formats by their MIME type.
        /// </summary>
        internal static IEnumerable<string> Extensions {
            // Each extension appears once, since dictionary keys are unique. Entries are lowercase
            // with no leading dot.
            get { return MimeTypeDictionary.Keys; }
        }

        /// <summary>
        /// Looks up the MIME type as given, with no trimming or case folding, so "IMAGE/JPEG"
        /// misses while "image/jpeg" yields one of jpg, jpeg or jpe. Null or empty input returns
        /// string.Empty, and an unknown type returns null, because TryGetValue overwrites the out
        /// variable on a miss.
        /// </summary>
        public static string ExtensionByMimeType(string mimeType) {
            string extension = string.Empty;
            if (!string.IsNullOrEmpty(mimeType)) {
                MimeTypeExtensionDictionary.TryGetValue(mimeType, out extension);
            }
            return extension;
        }

        #endregion MimeType
    }
}
