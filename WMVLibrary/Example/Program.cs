using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using WMVLibrary;

// Prints every tag, the chapters and the cover art of a WMV file.
// With pairs after the file it writes them first:
//   field=value          a string field of mainClass.WMVTags, e.g. title=Title or kind=Movie
//   cover=image.jpg      the cover art (cover= with no file removes it)
//   chapter=1000:Intro   a chapter starting at 1000 ms, repeat for more (chapter= alone removes them)
class Program
{
    static void Main(string[] args)
    {
        if (args.Length > 1)
        {
            object tags = new mainClass.WMVTags();
            var chapters = new List<mainClass.chapData>();
            for (int i = 1; i < args.Length; i++)
            {
                int eq = args[i].IndexOf('=');
                string field = args[i].Substring(0, eq), value = args[i].Substring(eq + 1);
                if (field == "cover")
                {
                    var cover = new mainClass.coverData();
                    if (value != "")
                    {
                        cover.mimeType = value.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "image/jpeg";
                        cover.data = File.ReadAllBytes(value);
                    }
                    Set(tags, "coverArt", cover);
                }
                else if (field == "chapter")
                {
                    if (value != "")
                    {
                        int colon = value.IndexOf(':');
                        chapters.Add(new mainClass.chapData
                        {
                            number = chapters.Count,
                            duration = TimeSpan.FromMilliseconds(double.Parse(value.Substring(0, colon))),
                            title = value.Substring(colon + 1)
                        });
                    }
                    Set(tags, "chapters", chapters.ToArray());
                }
                else
                    Set(tags, field, value);
            }
            mainClass.WriteWMVTags(args[0], (mainClass.WMVTags)tags);
            Console.WriteLine("Written.");
        }
        mainClass.WMVTags read = mainClass.ReadWMVTags(args[0]);
        foreach (FieldInfo f in typeof(mainClass.WMVTags).GetFields())
            if (f.FieldType == typeof(string) || f.FieldType == typeof(TimeSpan))
                Console.WriteLine(f.Name + " = " + f.GetValue(read));
        foreach (mainClass.chapData c in read.chapters ?? new mainClass.chapData[0])
            Console.WriteLine("chapter " + c.duration + ": " + c.title);
        if (read.coverArt.data != null)
            Console.WriteLine("cover " + read.coverArt.mimeType + " " + read.coverArt.data.Length + " bytes");
    }

    // Sets a field of the boxed tags and its Toggle flag.
    static void Set(object tags, string field, object value)
    {
        typeof(mainClass.WMVTags).GetField(field).SetValue(tags, value);
        typeof(mainClass.WMVTags).GetField(field + "Toggle").SetValue(tags, true);
    }
}
