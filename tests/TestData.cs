using System;
using System.IO;

// The libraries keep their state in statics and some tests redirect the console, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class TestData
{
    public static string Dir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

    // A fresh copy of a test file in a temporary folder, so a test may write it.
    public static string Copy(string name)
    {
        string dir = Path.Combine(Path.GetTempPath(), "mediatests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, name);
        File.Copy(Path.Combine(Dir, name), path);
        return path;
    }
}
