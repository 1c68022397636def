/*
 * Exception type thrown by this library's failure paths; it carries only a message string.
 */
using System;

namespace WMVLibrary
{
    public class WMVLibException : System.ApplicationException { 
        public WMVLibException(string message) : base(message) {}
    }
}
