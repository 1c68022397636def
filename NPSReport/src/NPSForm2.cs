/*
 * Shows a web survey page in a borderless, topmost, rounded window and records in an INI file when
 * the survey should next pop up. The constructor loads the URL into a WebView and binds
 * WSClientFunction so page script can report a submit or ask the window to close. When the form
 * closes, NPSPopupInterval in Program.iniPath is rewritten, and the new value depends on whether a
 * submit was reported. A timer ends the application about five seconds after the form is created
 * if the page has not finished loading, and a load failure closes the form. The JSON data classes
 * below serialize themselves through ToString.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using WUL.Core;
using WMM.Common;

using WUL.Ctrls;
using WUL.Core.Communal;
using WUL.Engine;
using WUL.Auxiliary;
using WUL.Localization;
using WUL.Configuration;
using MB;

using System.IO;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Reflection;

namespace NPSReport
{
    public partial class NPSForm2 : GHostForm
    {
        /// <summary>
        /// Page script calls this through the binding made in the constructor. Only the first
        /// argument is read, and it must be JSON text with an "action" string. WS_APP_SUBMIT only
        /// sets submitClose, so that the close handler later picks the 30 interval.
        /// WS_APP_CLOSE_WINDOW closes the form. Parse errors, and a missing action that leaves the
        /// ToString call with nothing to call on, are caught and logged. The method returns 0 in
        /// every case.
        /// </summary>
        [Obfuscation]
        public long WSClientFunction(IntPtr es, IntPtr param)
        {
            try
            {
                // With no arguments, message stays null and nothing happens.
                List<object> args = GetArgs(es);
                object message = null;
                foreach (var a in args)
                {
                    message = a;
                    break;
                }
                if (message != null)
                {
                    JObject package = JObject.Parse(message.ToString());
                    if (package != null)
                    {
                        // Both checks run separately, so an action matches at most one of them.
                        string action = ((JValue)package["action"]).ToString();
                        if (action == "WS_APP_SUBMIT")
                        {
                            submitClose = true;
                        }
                        if (action == "WS_APP_CLOSE_WINDOW")
                        {
                            Close();
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }
            return 0;
        }
        /// <summary>
        /// Converts each script argument through the web view, in order; the argument count is
        /// queried again on each pass.
        /// </summary>
        private List<object> GetArgs(IntPtr es)
        {
            List<object> args = new List<object>();
            for (int i = 0; i < MBApi.jsArgCount(es); i++)
            {
                args.Add(m_wView.ToNetValue(MBApi.jsArg(es, i), false));
            }
            return args;
        }


        private bool loadError;
        private WebView m_wView;
        private bool loadFinished;
        private bool submitClose;
        /// <summary>
        /// Held in a field so the delegate given to BindFunction stays reachable for as long as the
        /// form exists.
        /// </summary>
        private wkeJsNativeFunction callBack;
        public NPSForm2(string sURL)
        {
            InitializeComponent();
            // Reading Handle creates the window. ORing CS_DROPSHADOW into the class style gives
            // the borderless window a drop shadow, and this affects the whole window class.
            SetClassLong(this.Handle, GCL_STYLE, GetClassLong(this.Handle, GCL_STYLE) | CS_DROPSHADOW);
            ShowInTaskbar = false;
            TopMost = true;
            m_wView = new WebView();
            m_wView.Bind(this, false);

            m_wView.LoadURL(sURL);
            m_wView.OnLoadUrlFail += new EventHandler<LoadUrlFailEventArgs>(m_wView_OnLoadUrlFail);
            m_wView.OnLoadingFinish += new EventHandler<LoadingFinishEventArgs>(m_wView_OnLoadingFinish);
            callBack = WSClientFunction;
            m_wView.BindFunction("WSClientFunction", callBack, 0);
            // Replaces the "11" skin set in InitializeComponent.
            SkinName = "1";
            AllowTransparency = false;

            FormClosed += NPSForm2_FormClosed;
        }


        /// <summary>
        /// Runs on every close, whether caused by the page, a load failure or the user. Nothing is
        /// written if the INI file is absent.
        /// </summary>
        private void NPSForm2_FormClosed(object sender, FormClosedEventArgs e)
        {
            Loger.WriteLine(Program.iniPath, LogLevel.除错);
            if (File.Exists(Program.iniPath))
            {
                try
                {
                    Loger.WriteLine(" Create IniConfig ", LogLevel.除错);
                    IniConfig ini = new IniConfig(Program.iniPath);
                    Loger.WriteLine(" Create IniConfig end ", LogLevel.除错);

                    // ReadInt is passed 0 as its default. Without a submit, the value steps 0 to
                    // 7, then 7 to 30, and any other value, such as 30, is written back unchanged.
                    // A submit always stores 30.
                    int NPSPopupInterval = ini.ReadInt("Product", "NPSPopupInterval", 0);
                    if (submitClose)
                    {
                        NPSPopupInterval = 30;
                    }
                    else if (NPSPopupInterval == 0)
                    {
                        NPSPopupInterval = 7;
                    }
                    else if (NPSPopupInterval == 7)
                    {
                        NPSPopupInterval = 30;
                    }
                    ini.WriteInt("Product", "NPSPopupInterval", NPSPopupInterval);
                    Loger.WriteLine(string.Format(" Write NPSPopupInterval ={0}", NPSPopupInterval), LogLevel.除错);
                }
                catch (Exception exception)
                {
                    Loger.Write(exception);
                }
            }
        }
        /// <summary>
        /// The new region is assigned before the old one is disposed, so the form is never left
        /// holding a disposed region.
        /// </summary>
        private void SetWindowRegion()
        {
            GraphicsPath FormPath;
            Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);
            FormPath = GetRoundedRectPath(rect, 14);
            Region oldRegion = this.Region;
            this.Region = new Region(FormPath);
            FormPath.Dispose();
            if (oldRegion != null)
                oldRegion.Dispose();
        }
        /// <summary>
        /// The corner size is used as the diameter, so 14 gives arcs of 7 pixel radius. For a
        /// 440x560 form, the arc boxes sit at (0,0), (426,0), (426,546) and (0,546). The path joins
        /// the four quarter arcs with straight edges, clockwise from the top left.
        /// </summary>
        private GraphicsPath GetRoundedRectPath(Rectangle rect, int radius)
        {
            int diameter = radius;
            Rectangle arcRect = new Rectangle(rect.Location, new Size(diameter, diameter));
            GraphicsPath path = new GraphicsPath();

            path.AddArc(arcRect, 180, 90);
            arcRect.X = rect.Right - diameter;
            path.AddArc(arcRect, 270, 90);
            arcRect.Y = rect.Bottom - diameter;
            path.AddArc(arcRect, 0, 90);
            arcRect.X = rect.Left;
            path.AddArc(arcRect, 90, 90);
            path.CloseFigure();
            return path;
        }
        /// <summary>
        /// The rounded region is applied only in the normal state and is cleared when the form is
        /// minimized or maximized.
        /// </summary>
        private void NPSForm2_Resize(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Normal)
            {
                this.SetWindowRegion();
            }
            else
            {
                this.Region = null;
            }
        }
        private void m_wView_OnLoadingFinish(object sender, LoadingFinishEventArgs e)
        {
            loadFinished = true;
        }
        private void m_wView_OnLoadUrlFail(object sender, LoadUrlFailEventArgs e)
        {
            loadError = true;
            Close();
        }
        protected override void OnShown(EventArgs e)

        {
            base.OnShown(e);
        }



        [DllImport("user32.dll", EntryPoint = "SetClassLong", CharSet = CharSet.Auto)]
        public static extern int SetClassLong(IntPtr hwnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "GetClassLong", CharSet = CharSet.Auto)]
        public static extern int GetClassLong(IntPtr hwnd, int nIndex);

        private const int CS_DROPSHADOW = 0x20000;
        private const int GCL_STYLE = (-26);

        private const int WM_NPS_HANDLE = 0x0d9a;

        /// <summary>
        /// Disables itself first, so the check runs only once. If the page has not loaded by then,
        /// the whole application exits rather than just this form.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            if (!loadFinished)
            {
                Application.Exit();
            }
        }
    }


    /// <summary>
    /// Newtonsoft serializes the public properties under their names as written, so the key is
    /// "_params" with the underscore.
    /// </summary>
    [Obfuscation]
    public class NPSRequest
    {
        public string mode { get; set; }
        public string session_id { get; set; }
        public string version { get; set; }
        public string action { get; set; }
        public Params _params { get; set; }
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    [Obfuscation]
    public class Params
    {
        public Source source { get; set; }
    }

    [Obfuscation]
    public class Source
    {
        public string system { get; set; }
        public string version { get; set; }
        public string _base { get; set; }
        public string session { get; set; }
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// Public fields are serialized by Newtonsoft in declaration order.
    /// </summary>
    [Obfuscation]
    public class User
    {
        public int rating;
        public string feedback;
        public bool check;
        public string email;
        public string answer;
        public string emotion;
        public int step;
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// Program serializes this into the URL's source parameter. For tid "a", did "b", pid 5, pv
    /// "1", ut 0 and uid "", it gives {"tid":"a","did":"b","pid":5,"pv":"1","ut":0,"uid":""}.
    /// </summary>
    [Obfuscation]
    class NPSURLPARAM
    {
        public string tid;
        public string did;
        public int pid;
        public string pv;
        public int ut;
        public string uid = string.Empty;

        public NPSURLPARAM(string tid, string did, int pid, string pv, string uid, int ut)
        {
            this.tid = tid;
            this.did = did;
            this.pid = pid;
            this.pv = pv;
            this.uid = uid;
            this.ut = ut;
        }
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

}
