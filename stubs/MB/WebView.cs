// Stand-in for MB, the embedded Chromium-based browser, with the members NPSReport calls.
// It renders nothing: it shows the URL it was given in the bound control and writes it to
// standard output, and takes the page's side from standard input, one line at a time, acted
// on the UI thread:
//   finish      raises OnLoadingFinish
//   fail        raises OnLoadUrlFail
//   NAME TEXT   calls the function bound as NAME with TEXT as its one argument
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace MB
{
    public delegate long wkeJsNativeFunction(IntPtr es, IntPtr param);

    public class LoadUrlFailEventArgs : EventArgs
    {
    }

    public class LoadingFinishEventArgs : EventArgs
    {
    }

    public static class MBApi
    {
        // The values of the call in progress; a jsValue is an index into them.
        internal static readonly List<object> Values = new List<object>();

        public static int jsArgCount(IntPtr es)
        {
            return ((object[])GCHandle.FromIntPtr(es).Target).Length;
        }

        public static long jsArg(IntPtr es, int index)
        {
            Values.Add(((object[])GCHandle.FromIntPtr(es).Target)[index]);
            return Values.Count - 1;
        }
    }

    public class WebView
    {
        private Control host;
        private readonly Label page = new Label { Dock = DockStyle.Fill, UseMnemonic = false };
        private readonly Dictionary<string, wkeJsNativeFunction> functions = new Dictionary<string, wkeJsNativeFunction>();

        public event EventHandler<LoadUrlFailEventArgs> OnLoadUrlFail;
        public event EventHandler<LoadingFinishEventArgs> OnLoadingFinish;

        public void Bind(Control control, bool isTransparent)
        {
            host = control;
            host.Controls.Add(page);
        }

        public void LoadURL(string url)
        {
            page.Text = url;
            Console.WriteLine(url);
            new Thread(ReadPage) { IsBackground = true }.Start();
        }

        public void BindFunction(string name, wkeJsNativeFunction function, int argCount)
        {
            functions[name] = function;
        }

        public object ToNetValue(long value, bool isObject)
        {
            return MBApi.Values[(int)value];
        }

        private void ReadPage()
        {
            string line;
            try
            {
                while ((line = Console.ReadLine()) != null)
                {
                    string command = line;
                    host.BeginInvoke((MethodInvoker)(() => Act(command)));
                }
            }
            catch (InvalidOperationException)
            {
                // The window is gone; the rest of the input has nothing to act on.
            }
        }

        private void Act(string line)
        {
            int space = line.IndexOf(' ');
            string name = space < 0 ? line : line.Substring(0, space);
            wkeJsNativeFunction function;
            if (name == "finish")
                OnLoadingFinish?.Invoke(this, new LoadingFinishEventArgs());
            else if (name == "fail")
                OnLoadUrlFail?.Invoke(this, new LoadUrlFailEventArgs());
            else if (functions.TryGetValue(name, out function))
            {
                GCHandle args = GCHandle.Alloc(new object[] { space < 0 ? "" : line.Substring(space + 1) });
                try
                {
                    function(GCHandle.ToIntPtr(args), IntPtr.Zero);
                }
                finally
                {
                    args.Free();
                    MBApi.Values.Clear();
                }
            }
        }
    }
}
