// Stand-in for WUL, the maker's UI framework, with the members NPSReport calls: a plain
// WinForms host form and panel, skins and languages that change nothing, and real INI files
// through the ini-parser package.
using System.Windows.Forms;
using IniParser;
using IniParser.Model;

namespace WUL.Core
{
    public class GHostForm : Form
    {
        public string SkinName { get; set; }

        // Controls added here are put on the form.
        public Control.ControlCollection GControls
        {
            get { return Controls; }
        }
    }
}

namespace WUL.Core.Communal
{
    // Stands for the namespace that NPSReport imports; nothing of it is called.
    internal static class Namespace { }
}

namespace WUL.Auxiliary
{
    // Stands for the namespace that NPSReport imports; nothing of it is called.
    internal static class Namespace { }
}

namespace WUL.Ctrls
{
    public class GPanel : Panel
    {
    }
}

namespace WUL.Engine
{
    public static class SkinEngine
    {
        // Skins are drawn by the framework's renderer; the stand-in keeps the plain look.
        public static void ChangeSkin(string skinName)
        {
        }
    }
}

namespace WUL.Localization
{
    public static class ML
    {
        // The window's texts come from the page, so the stand-in loads no language files.
        public static void LoadDefaultLanguages(string pattern)
        {
        }

        public static void LoadLangResById(string id)
        {
        }
    }
}

namespace WUL.Configuration
{
    public class IniConfig
    {
        private readonly string path;
        private readonly FileIniDataParser parser = new FileIniDataParser();

        public IniConfig(string path)
        {
            this.path = path;
        }

        public int ReadInt(string section, string key, int defaultValue)
        {
            int value;
            string text = parser.ReadFile(path)[section][key];
            return int.TryParse(text, out value) ? value : defaultValue;
        }

        public void WriteInt(string section, string key, int value)
        {
            IniData data = parser.ReadFile(path);
            data[section][key] = value.ToString();
            parser.WriteFile(path, data, new System.Text.UTF8Encoding(false));
        }
    }
}
