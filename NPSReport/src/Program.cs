/*
 * Starts the survey process. It sets up file logging, reads flag/value pairs from the command
 * line, builds the survey URL with a JSON source parameter and runs NPSForm2 on it. Exception
 * hooks, language data and the skin are set before the form is created. iniPath is kept in a
 * static field so the form's close handler can update the popup interval there.
 */
using System;
using System.Windows.Forms;


using System.Diagnostics;
using System.IO;
using WUL.Core;
using WMM.Common;

using WUL.Core.Communal;
using WUL.Ctrls;
using WUL.Engine;
using WUL.Auxiliary;
using WUL.Localization;
using WUL.Configuration;
using Newtonsoft.Json;

namespace NPSReport
{
    /// <summary>
    /// iniPath and msgHandle keep their defaults unless their flags are given.
    /// </summary>
    static class Program
    {
        public static string iniPath;
        public static int msgHandle = 0;
        [STAThread]
        static void Main(string[] CmdArgs)
        {


            InitLog();
            Loger.WriteLine("start", LogLevel.除错);

            string pv = string.Empty;
            int pid = 0x3776;
            string lng = string.Empty;
            string email = string.Empty;
            string phone = string.Empty;
            string uid = string.Empty;
            int ut = 0;
            string tid = string.Empty;
            string did = string.Empty;
            string style = string.Empty;
            // Each flag takes the next argument as its value. The i + 1 bound means a flag given
            // last, with no value after it, is ignored. Matching uses StartsWith, and a later
            // occurrence overwrites an earlier one. For "-pid 12 -lng en", pid becomes 12 and lng
            // becomes "en".
            for (int i = 0; i + 1 < CmdArgs.Length; i++)
            {
                if (CmdArgs[i].StartsWith("-pid"))
                {
                    // A failed int.TryParse sets pid to 0, not back to its initial value.
                    int.TryParse(CmdArgs[i + 1], out pid);
                }
                if (CmdArgs[i].StartsWith("-pv"))
                {
                    pv = CmdArgs[i + 1];
                }
                if (CmdArgs[i].StartsWith("-lng"))
                {
                    lng = CmdArgs[i + 1];
                }
                if (CmdArgs[i].StartsWith("-email"))
                {
                    email = CmdArgs[i + 1];
                }
                if (CmdArgs[i].StartsWith("-phone"))
                {
                    phone = CmdArgs[i + 1];
                }
                if (CmdArgs[i].StartsWith("-uid"))
                {
                    uid = CmdArgs[i + 1];
                }
            }
            // This second pass follows the same rules for the remaining flags. A non-numeric -ut
            // or -msgHandle value leaves 0.
            for (int i = 0; i + 1 < CmdArgs.Length; i++)
            {
                if (CmdArgs[i].StartsWith("-ut"))
                {
                    int.TryParse(CmdArgs[i + 1], out ut);
                }
                if (CmdArgs[i].StartsWith("-tid"))
                {
                    tid = CmdArgs[i + 1];
                }
                if (CmdArgs[i].StartsWith("-did"))
                {
                    did = CmdArgs[i + 1];
                }
                if (CmdArgs[i].StartsWith("-style"))
                {
                    style = CmdArgs[i + 1];
                }
                if (CmdArgs[i].StartsWith("-iniPath"))
                {
                    iniPath = CmdArgs[i + 1];
                }
                if (CmdArgs[i].StartsWith("-msgHandle"))
                {
                    int.TryParse(CmdArgs[i + 1], out msgHandle);
                }
            }

            // The placeholders take, in order, -lng, -email, -style and the JSON built from tid,
            // did, pid, pv, uid and ut, each escaped for the query string.
            string surl = "https://survey.example/nps2/?embed=desktop&lang={0}&email={1}&theme={2}&source={3}";
            NPSURLPARAM oNPSURLPARAM = new NPSURLPARAM(tid, did, pid, pv, uid, ut);
            string url = string.Format(surl, Uri.EscapeDataString(lng), Uri.EscapeDataString(email), Uri.EscapeDataString(style), Uri.EscapeDataString(oNPSURLPARAM.ToString()));

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);


            // Both handlers are hooked before Application.Run, so errors raised during the form's
            // life reach them.
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            ML.LoadDefaultLanguages("*.dat");
            ML.LoadLangResById("ENU");
            SkinEngine.ChangeSkin("Default");
            Application.Run(new NPSForm2(url));
        }

        /// <summary>
        /// Writes only a fixed marker line.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Loger.WriteLine("CurrentDomain_UnhandledException", LogLevel.除错);
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Loger.Write(e.Exception);
        }

        /// <summary>
        /// The log goes to a "log" folder beside the executable, named after it; for
        /// C:\App\NPSReport.exe the file is C:\App\log\NPSReport.log. CreateDirectory does nothing
        /// if the folder exists, and AutoFlush pushes each trace write to the file.
        /// </summary>
        private static void InitLog()
        {
            string currentPath = Path.GetDirectoryName(Application.ExecutablePath);
            string logPath = Path.Combine(currentPath, "log");
            string logName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            logName = logName + ".log";
            string logFile = Path.Combine(logPath, logName);
            Directory.CreateDirectory(logPath);

            TimeTextWriterTraceListener olistener = new TimeTextWriterTraceListener(logFile);
            olistener.TraceOutputOptions |= TraceOptions.DateTime;
            System.Diagnostics.Trace.AutoFlush = true;
            System.Diagnostics.Trace.Listeners.Add(olistener);
        }

        /// <summary>
        /// Drops null or empty lines. When the DateTime option is set, it prefixes each line with
        /// the local time, except lines containing "========". Write errors are caught and passed
        /// to Loger.
        /// </summary>
        internal class TimeTextWriterTraceListener : TextWriterTraceListener
        {
            public TimeTextWriterTraceListener(string fileName)
                : base(fileName)
            {
            }

            public override void WriteLine(string message)
            {
                if (string.IsNullOrEmpty(message))
                {
                    return;
                }

                try
                {
                    if ((this.TraceOutputOptions & TraceOptions.DateTime) == TraceOptions.DateTime)
                    {
                        if (message.IndexOf("========") == -1)
                        {
                            this.Write(System.DateTime.Now.ToString());
                            this.Write(" ");
                        }
                    }

                    base.WriteLine(message);
                }
                catch (Exception ex)
                {
                    Loger.Write(ex);
                }
            }
        }
    }
}
