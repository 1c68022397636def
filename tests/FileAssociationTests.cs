/*
 * Drives the association tool through its own Main, capturing console output, and checks what it
 * leaves under HKEY_CURRENT_USER\Software\Classes. One test walks a made-up ProgID through
 * associate, link, disassociate and clean. Other tests cover the help text, syntax errors and the
 * MIME table lookups.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using OBRONO.Files;
using Xunit;

public class FileAssociationTests
{
    // Runs the tool's Main as the program does and returns what it wrote to stdout and stderr.
    static string[] Run(params string[] args)
    {
        var output = new StringWriter();
        var error = new StringWriter();
        TextWriter oldOut = Console.Out, oldError = Console.Error;
        Console.SetOut(output);
        Console.SetError(error);
        try
        {
            // Main is private and static, so it is reached through reflection with the arguments
            // wrapped in one object array.
            typeof(OBRONO.FileAssociation.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { args });
        }
        finally
        {
            // Restored in finally so a Main that throws does not leave the test runner's console
            // redirected.
            Console.SetOut(oldOut);
            Console.SetError(oldError);
        }
        return new[] { output.ToString(), error.ToString() };
    }

    static object Value(string key, string name)
    {
        using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + key))
            return k?.GetValue(name);
    }

    [Fact]
    public void HelpPrintsTheReadmeText()
    {
        string help = Encoding.UTF8.GetString(OBRONO.FileAssociation.Properties.Resource.README);
        Assert.Contains("/a", help);
        Assert.Equal(new[] { help + Environment.NewLine, "" }, Run("/?"));
    }

    [Fact]
    public void AssociatesLinksDisassociatesAndCleans()
    {
        // A fresh GUID keeps the ProgID apart from real entries and from earlier runs.
        string name = "MediaToolsTest" + Guid.NewGuid().ToString("N");
        string path = @"C:\Players\player.exe";

        Assert.Equal(new[] { "Associated." + Environment.NewLine, "" }, Run("/a", name, path));
        Assert.Equal(name, Value(name, ""));
        Assert.Equal("\"" + path + "\",0", Value(name + @"\DefaultIcon", ""));
        Assert.Equal("\"" + path + "\" \"%1\"", Value(name + @"\shell\open\command", ""));
        Assert.Equal(name, Value(".mp4", ""));
        Assert.Equal("video/mp4", Value(".mp4", "Content Type"));
        Assert.Equal("audio/mpeg", Value(".mp3", "Content Type"));
        Assert.NotEqual(name, Value(".jpg", ""));

        // Options may start with a dash as well as a slash.
        Assert.Equal("link." + Environment.NewLine, Run("-L", name, path)[0]);
        Assert.Equal("", Value(@".mkv\OpenWithProgids", name));

        // The option may also follow the name and path.
        Assert.Equal("Disassociated." + Environment.NewLine, Run(name, path, "/d")[0]);
        Assert.Null(Value(".mp4", ""));
        Assert.Equal("", Value(@".mp4\OpenWithProgids", name));

        Run("/a", name, path);
        Assert.Equal("Cleaned association." + Environment.NewLine, Run("/c", name, path)[0]);
        Assert.Null(Value(name, ""));
        Assert.Null(Value(".mp4", ""));
        Assert.Null(Value(@".mp4\OpenWithProgids", name));
        // Cleaning again, with nothing left, still reports success and writes nothing to stderr.
        Assert.Equal(new[] { "Cleaned association." + Environment.NewLine, "" }, Run("/c", name, path));
    }

    [Fact]
    public void ReportsSyntaxAndMissingValueErrors()
    {
        string syntax = "The syntax of the command is incorrect." + Environment.NewLine;
        // Two actions at once, none at all and an unknown option all count as syntax errors.
        Assert.Equal(new[] { "", syntax }, Run("/a", "/d", "name", "path"));
        Assert.Equal(new[] { "", syntax }, Run("name", "path"));
        Assert.Equal(new[] { "", syntax }, Run("/x", "name", "path"));
        Assert.Equal(new[] { "", "# Error: The program path is missing." + Environment.NewLine }, Run("/a", "name"));
    }

    [Fact]
    public void LooksUpMimeTypes()
    {
        Assert.Equal("video/mp4", MimeTypes.MimeTypeByExtension(" .MP4 "));
        Assert.Null(MimeTypes.MimeTypeByExtension("nosuch"));
        Assert.Equal("", MimeTypes.MimeTypeByExtension(""));
        Assert.Equal("mpe", MimeTypes.ExtensionByMimeType("video/mpeg"));
        // Extension lookup trims and ignores case, but MIME type lookup is case-sensitive.
        Assert.Null(MimeTypes.ExtensionByMimeType("VIDEO/MP4"));
    }
}
