// Stand-in for WMM.Common, the maker's logger, with the members NPSReport calls.
// It writes to System.Diagnostics.Trace, where the program's listener puts each line in its log.
using System;
using System.Diagnostics;

namespace WMM.Common
{
    public enum LogLevel
    {
        除错
    }

    public static class Loger
    {
        public static void WriteLine(string message, LogLevel level)
        {
            Trace.WriteLine("[" + level + "] " + message);
        }

        public static void Write(Exception exception)
        {
            Trace.WriteLine(exception.ToString());
        }
    }
}
