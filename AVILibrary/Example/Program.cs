using System;
using System.Reflection;
using AVILibrary;

// Prints the library version and every tag of an AVI; with field=value pairs, writes those fields.
// Usage: AVIExample.exe file.avi [field=value ...]   (fields as in AVILib.AVITags, e.g. name=Title)
class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine("AVILib version " + AVILib.GetVersion());
        if (args.Length > 1)
        {
            object tags = new AVILib.AVITags();
            for (int i = 1; i < args.Length; i++)
            {
                int eq = args[i].IndexOf('=');
                string field = args[i].Substring(0, eq);
                typeof(AVILib.AVITags).GetField(field).SetValue(tags, args[i].Substring(eq + 1));
                typeof(AVILib.AVITags).GetField(field + "Toggle").SetValue(tags, true);
            }
            AVILib.WriteAVI(args[0], (AVILib.AVITags)tags);
            Console.WriteLine("Written.");
        }
        object read = AVILib.ReadAVITags(args[0]);
        foreach (FieldInfo f in typeof(AVILib.AVITags).GetFields())
            if (f.FieldType == typeof(string))
                Console.WriteLine(f.Name + " = " + f.GetValue(read));
    }
}
