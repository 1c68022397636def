/*
 * Command-line entry point that sorts its arguments into switch options (prefixed by '/' or '-')
 * and plain positional values, then runs one command. Exactly one option is accepted: "?" prints
 * the embedded readme, and the letters a, d, l and c each call one method on a FileAssocTool. That
 * tool is built from a FileAssocInfo filled with up to four positional values. Failures are
 * reported on standard error as "# Error: " plus the exception message.
 */
using OBRONO.FileAssociation.Properties;
using OBRONO.Files;
using System;
using System.Collections.Generic;
using System.Text;

namespace OBRONO.FileAssociation {
    class Program {
        static void Main(string[] args) {
            // A null or empty argument list exits silently, without even the syntax error.
            if (args == null || args.Length == 0)
                return;

            string[] CommandOptions;
            string[] CommandValues;

            ParseArguments(args, out CommandOptions, out CommandValues);
            // Zero options (only values) and two options (for example "/a /d") both count as a
            // syntax error.
            if (CommandOptions.Length != 1) {
                ShowSyntaxError();
                return;
            }

            string cmd = CommandOptions[0].ToLower();
            // Values are taken by position, and missing ones become empty strings. For example,
            // "/a app.exe" leaves execPath, friendlyName and region all "".
            string execName = CommandValues.Length > 0 ? CommandValues[0] : "";
            string execPath = CommandValues.Length > 1 ? CommandValues[1] : "";
            string friendlyName = CommandValues.Length > 2 ? CommandValues[2] : "";
            string region = CommandValues.Length > 3 ? CommandValues[3] : "";

            // Help is handled before the try block, so it never constructs FileAssocInfo or
            // FileAssocTool.
            if (cmd == "?") {
                ShowHelp();
                return;
            }

            try {
                // Both objects are built before the switch. An unknown letter therefore still
                // constructs them, and an exception from construction is reported instead of the
                // syntax error.
                FileAssocInfo info = new FileAssocInfo(execName, execPath, friendlyName, "", region);
                FileAssocTool tool = new FileAssocTool(info);
                switch (cmd) {
                    case "a":   // Associate.
                        tool.Associate();
                        Console.WriteLine("Associated.");
                        break;

                    case "d":   // Disassociate.
                        tool.Disassociate();
                        Console.WriteLine("Disassociated.");
                        break;

                    case "l":   // Link format.
                        tool.LinkFormats();
                        Console.WriteLine("link.");
                        break;

                    case "c":   // Clean.
                        tool.Clean();
                        Console.WriteLine("Cleaned association.");
                        break;

                    default:
                        ShowSyntaxError();
                        break;
                }
            }
            catch (Exception ex) {
                // The error is only printed. Main returns void, so the process still ends
                // normally.
                Console.Error.Write("# Error: ");
                Console.Error.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Splits arguments by their first character. {"/A", "app.exe", "-", "x"} gives options
        /// {"A"} and values {"app.exe", "x"}.
        /// </summary>
        private static void ParseArguments(string[] args, out string[] commandOptions, out string[] commandValues) {
            char[] delimiter = new char[] { '/', '-' };     // Windows uses forward slash, Unix can use dash.
            List<string> options = new List<string>();
            List<string> values = new List<string>();
            foreach (string arg in args) {
                if (arg.Length > 0 && Array.IndexOf(delimiter, arg[0]) >= 0) {
                    // A lone "/" or "-" is dropped, becoming neither an option nor a value.
                    if (arg.Length > 1)
                        options.Add(arg.Substring(1));
                }
                else
                    values.Add(arg);
            }

            commandOptions = options.ToArray();
            commandValues = values.ToArray();
        }

        private static void ShowSyntaxError() {
            Console.Error.WriteLine("The syntax of the command is incorrect.");
        }

        private static void ShowHelp() {
            // The embedded README resource is raw bytes and is decoded as UTF-8 before printing.
            string readme = Encoding.UTF8.GetString(Resource.README);
            Console.WriteLine(readme);
        }

    }
}
