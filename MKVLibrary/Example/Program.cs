using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MKVLibrary;

// Prints the library version, every tag, the chapters and the cover art of a Matroska file.
// With pairs after the file it writes them first:
//   field=value          a string field of MKVLib.MKVTags, e.g. name=Title
//   cover=image.jpg      the cover art (cover= with no file removes it)
//   chapter=0-1000:Intro a chapter from 0 to 1000 ms, repeat for more (chapter= alone removes them)
class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine("MKVLib version " + MKVLib.GetVersion());
        if (args.Length > 1)
        {
            object tags = new MKVLib.MKVTags();
            var chapters = new List<MKVLib.chapData>();
            for (int i = 1; i < args.Length; i++)
            {
                int eq = args[i].IndexOf('=');
                string field = args[i].Substring(0, eq), value = args[i].Substring(eq + 1);
                if (field == "cover")
                {
                    var cover = new MKVLib.coverData();
                    if (value != "")
                    {
                        cover.filename = Path.GetFileName(value);
                        cover.mimeType = value.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "image/jpeg";
                        cover.data = File.ReadAllBytes(value);
                    }
                    Set(tags, "coverArt", cover);
                }
                else if (field == "chapter")
                {
                    if (value != "")
                    {
                        int dash = value.IndexOf('-'), colon = value.IndexOf(':');
                        chapters.Add(new MKVLib.chapData
                        {
                            startTime = UInt32.Parse(value.Substring(0, dash)),
                            endTime = UInt32.Parse(value.Substring(dash + 1, colon - dash - 1)),
                            title = value.Substring(colon + 1)
                        });
                    }
                    Set(tags, "chapters", chapters.ToArray());
                }
                else
                    Set(tags, field, value);
            }
            MKVLib.WriteMKV(args[0], (MKVLib.MKVTags)tags);
            Console.WriteLine("Written.");
        }
        MKVLib.MKVTags read = MKVLib.ReadMKVTags(args[0]);
        foreach (FieldInfo f in typeof(MKVLib.MKVTags).GetFields())
            if (f.FieldType == typeof(string) || f.FieldType == typeof(long))
                Console.WriteLine(f.Name + " = " + f.GetValue(read));
        foreach (MKVLib.chapData c in read.chapters ?? new MKVLib.chapData[0])
            Console.WriteLine("chapter " + c.startTime + "-" + c.endTime + " ms: " + c.title);
        if (read.coverArt.data != null)
            Console.WriteLine("cover " + read.coverArt.filename + " " + read.coverArt.mimeType + " " + read.coverArt.data.Length + " bytes");
    }

    // Sets a field of the boxed tags and its Toggle flag.
    static void Set(object tags, string field, object value)
    {
        typeof(MKVLib.MKVTags).GetField(field).SetValue(tags, value);
        typeof(MKVLib.MKVTags).GetField(field + "Toggle", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase).SetValue(tags, true);
    }
}
