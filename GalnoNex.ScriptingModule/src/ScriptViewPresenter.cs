/*
 * Runs a user script on a background thread for a script view. RunScript compiles a prelude plus
 * the script text with ScriptDotNet and exposes a log writer, every device, an output box and a
 * shared ScriptInfo to it. It then hands the compiled script to a ScriptThread and starts a new
 * thread on it, while StopScript sets Info.Cancel and aborts that thread. RichTextOutput lets the
 * script append to the RichTextBox on the control's own thread, and the other presenter methods
 * read the Script held in WorkItem.State["Script"].
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using System.IO;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.WinForms;

using GalnoNex.Infrastructure.Interface;
using GalnoNex.ScriptingModule.Properties;
using System.Collections.Generic;
using System.Globalization;
 
namespace GalnoNex.ScriptingModule
{
    public class ScriptViewPresenter : Presenter<IScriptView>
    {
        /// <summary>
        /// One holder is reused by every run, and each call to RunScript overwrites its fields
        /// before starting a new thread on it.
        /// </summary>
        private ScriptThread holder = new ScriptThread();
        private CultureInfo culture = new CultureInfo("en-us");
        private Thread thread;
        /// <summary>
        /// Info is exposed to the script under the name Info and is shared with StopScript, whose
        /// Cancel flag is the stop signal the script can read.
        /// </summary>
        private ScriptInfo Info = new ScriptInfo();
        public override void OnViewReady()
        {
            base.OnViewReady();
        }

        public void OnCloseView()
        {
            CloseView();
        }

        public void RunScript(string toRun, Control output)
        {
            try
            {
                string funcs = "";
                string logname = "";
                try
                {
                    thread = new Thread(new ThreadStart(holder.RunScript));
                    // The prelude defines Wait(n), which sleeps in slices of at most 100 ms and
                    // calls DoEvents after each one; Wait(250) sleeps 100, then 100, then 50.
                    funcs = "function Wait(n){\r\n                    x = n;\r\n                    while(x > 0)\r\n                    {\r\n                        if(x<100){\r\n                            Sleep(x);\r\n                            x = 0;\r\n                        }\r\n                        else{\r\n                            Sleep(100);\r\n                            x = x - 100;\r\n                        }\r\n                        DoEvents();\r\n                    }\r\n                     }\r\n                    ";
                    // If the state entry is missing or is not a Script, the empty catch below
                    // leaves logname empty, and the script runs without a log.
                    logname = ((Script)(WorkItem.State["Script"])).LogName;

                    // The appended Log.Close() lets a script that finishes normally close its own
                    // log.
                    if (logname.Length > 0)
                        toRun += "Log.Close();";
                }
                catch { }

                StreamWriter sw = null;
                try
                {
                    ScriptDotNet.Script s = ScriptDotNet.Script.Compile(funcs + toRun);
                    if (logname.Length > 0)
                    {
                        // A new file gets the CSV header row first, while an existing file is
                        // appended to without one.
                        if (!File.Exists(logname))
                        {
                            sw = new StreamWriter(File.Create(logname));
                            sw.WriteLine("Identifier,Pressure,Temperature,Volume,Mass,Set Point,Total,Gas,Date,Time");
                        }
                        else
                            sw = new StreamWriter(logname, true);
                        s.AddObject("Log", sw);
                        holder.log = sw;
                    }
                    List<IDevice> devices = (List<IDevice>)WorkItem.RootWorkItem.State["Devices"];
                    foreach (IDevice item in devices)
                    {
                        // Each device becomes a script object named by its WorkItemIdentifier with
                        // '@' replaced by '_', so "a@b" is reachable as a_b.
                        s.AddObject(item.WorkItemIdentifier.Replace('@', '_'), item);
                    }
                    // A control that is not a RichTextBox fails this cast and is reported through
                    // the catch below.
                    s.AddObject("Output", new RichTextOutput((RichTextBox)output));
                    s.AddObject("Info", Info);

                    s.AddType("MessageBox", typeof(MessageBox));
                    s.AddBuildInObject(typeof(System.Threading.Thread));
                    s.AddBuildInObject(typeof(System.Windows.Forms.Application));
                    // These fields must be set before Start, because the worker thread reads them
                    // as soon as it runs. Cancel is cleared so a run after a stop goes on.
                    holder.script = s;
                    holder.commands = funcs + toRun;
                    holder.exiting = false;
                    Info.Cancel = false;
                    thread.Start();

                }
                catch (Exception ex)
                {
                    // A run that cannot start, such as one with a syntax error, closes the log it
                    // opened and says why.
                    if (sw != null)
                        sw.Close();
                    output.Text += "Unable to run script: " + ex.Message + "\r\n";
                }
            }
            catch { }
        }

        /// <summary>
        /// CompileCommands runs before EvaluationCode is read, so the returned code comes from that
        /// step.
        /// </summary>
        public string GetCode()
        {
            ((Script)WorkItem.State["Script"]).CompileCommands();
            return ((Script)WorkItem.State["Script"]).EvaluationCode;
        }


        public IDevice FindDevice(string workItemIdentifier)
        {
            IDeviceList devices = new IDeviceList((List<IDevice>)WorkItem.RootWorkItem.State["Devices"]);
            return devices.FindByWorkItemIdentifier(workItemIdentifier);
        }

        /// <summary>
        /// Cancel is set before the abort so a script that checks Info.Cancel can end by itself.
        /// The loop then blocks the caller, printing "Waiting..." once a second until the thread
        /// has ended.
        /// </summary>
        public void StopScript(ref RichTextBox output)
        {
            try
            {
                Info.Cancel = true;
                if (thread != null && thread.IsAlive)
                {
                    thread.Abort();
                    while (thread.IsAlive)
                    {
                        output.AppendText("Waiting...\r\n");
                        Thread.Sleep(1000);
                    }
                }
                output.AppendText("Stopping script\r\n");
            }
            catch { }
        }

        /// <summary>
        /// Returns true when the Script holds at least one command, and false when its list is
        /// empty.
        /// </summary>
        public bool isSimpleScript()
        {
            if (((Script)WorkItem.State["Script"]).Commands.Count > 0)
                return true;

            return false;
        }

        public ScriptCommandList GetCommands()
        {
            return ((Script)WorkItem.State["Script"]).Commands;
        }

        /// <summary>
        /// The window form gets a fixed 500 by 500 size and the script icon. Any other type is
        /// built through its parameterless constructor, and only its Title and Description are set.
        /// </summary>
        internal ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            if (smartPartInfoType == typeof(WindowSmartPartInfo))
            {
                WindowSmartPartInfo si = new WindowSmartPartInfo();
                si.Width = 500;
                si.Height = 500;
                si.Icon = Resources.script1;
                si.Title = "Script - " + ((Script)(WorkItem.State["Script"])).Name;
                si.Description = "Script - " + ((Script)(WorkItem.State["Script"])).Name;
                return si;
            }

            ISmartPartInfo spi = (ISmartPartInfo)Activator.CreateInstance(smartPartInfoType);
            spi.Title = "Script - " + ((Script)(WorkItem.State["Script"])).Name;
            spi.Description = "Script - " + ((Script)(WorkItem.State["Script"])).Name;
            return spi;
        }
    }

    /// <summary>
    /// The presenter sets the script, commands, exiting flag and log fields before it starts a
    /// thread on RunScript.
    /// </summary>
    public class ScriptThread
    {
        public ScriptDotNet.Script script;
        public String commands = "";
        public bool exiting = false;
        public StreamWriter log;
        public void RunScript()
        {
            // The writer is copied at the start, so a later run that replaces log does not make
            // this run close the newer writer.
            StreamWriter runLog = log;
            try
            {
                script.Execute();
            }
            catch
            {
            }
            finally
            {
                // A stopped script never reaches its Log.Close, so this run's log is closed here
                // and the next run can open it again.
                if (runLog != null)
                    runLog.Close();
            }
        }

    }
    public class RichTextOutput
    {
        public delegate void WriteDelegate(string s);

        private RichTextBox _target;
        private WriteDelegate _write;
        public RichTextOutput(RichTextBox target)
        {
            _target = target;
            _write = new WriteDelegate(DelegateWrite);
        }

        public void Write(string toWrite)
        {
            try
            {
                // Invoke runs the append on the thread that owns the control and waits for it to
                // finish. Any failure is swallowed, so the script goes on after a write that could
                // not be shown.
                _target.Invoke(new MethodInvoker(delegate() { _target.AppendText(toWrite); }));
            }
            catch { }
        }

        public void WriteLine(string toWrite)
        {
            // WriteLine appends a CRLF and goes through the same marshalled Write.
            Write(toWrite + "\r\n");
        }

        public void DelegateWrite(string s)
        {
        }
        public void Clear()
        {
            _target.Clear();
        }

    }
}
