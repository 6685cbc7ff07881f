/*
 * Models a script as a list of time-stamped device commands. CompileCommands turns that list into
 * text stored in EvaluationCode. The generated text loops either a counted number of times or
 * endlessly. It waits between commands according to their time gaps and checks an Info.Cancel flag
 * around each step. ScriptInfo carries a Cancel flag that starts out false.
 */
using System;
using GalnoNex.Infrastructure.Interface;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;

namespace GalnoNex.ScriptingModule
{
    public class ScriptInfo
    {
        public bool Cancel = false;
        public ScriptInfo()
        { }
    }

    [Serializable]
    public class Script : IListBoxItem //for use with workspaces
    {
        private string _name;
        private string _evaluationCode;

        private ScriptCommandList _commands=new ScriptCommandList();
        private int _loops=0;
        private double _loopWaitTime=0;

        [XmlIgnore]
        private Point _lastLocation=new Point(0,0);

        private string _LogName=string.Empty;

        [XmlIgnore]
        public Image Icon
        { get {return global::GalnoNex.ScriptingModule.Properties.Resources.script;} 
        set{} }

        public string Name
        { get { return _name; } set { _name = value; } }

        /// <summary>
        /// Derived from the name, so "Warmup" gives "Script-Warmup" and a null name gives
        /// "Script-".
        /// </summary>
        public string WorkItemIdentifier
        { get { return "Script-" + _name; } }

        public string EvaluationCode
        { get { return _evaluationCode; } set { _evaluationCode = value; } }

        public ScriptCommandList Commands
        { get { return _commands; } set { _commands = value; } }

        public int Loops
        { get { return _loops; } set { _loops = value; } }

        public double LoopWaitTime
        { get { return _loopWaitTime; } set { _loopWaitTime = value; } }

        public Point LastLocation
        { get { return _lastLocation; } set { _lastLocation = value; } }

        public string LogName
        { get { return _LogName; } set { _LogName = value; } }

        /// <summary>
        /// A script needs no device connection, so it is always online.
        /// </summary>
        public bool IsOnline
        { get { return true; } }

        //Produce script based on command list
        public void CompileCommands()
        {
            // An empty command list leaves EvaluationCode unchanged. Sorting reorders Commands in
            // place, so the caller's list order changes too.
            if (Commands.Count > 0)
            {
                //sort command list to time ascending order
                Commands.Sort(new ScriptCommandComparer());

                string code = "";
                // A loop count of zero or below produces an endless loop; it ends only through the
                // cancel checks, which break out of it.
                if (_loops > 0)
                {
                    code += "loop_num = 0;\r\n";
                    code += "while(loop_num < " + _loops + ")\r\n";
                    code += "{\r\n";
                }
                else
                {
                    code += "while(true)\r\n";
                    code += "{\r\n";
                }
                // Strings in the generated code use single quotes, so the loop number is
                // concatenated inside the quoted text.
                code += "Output.WriteLine('Starting script";
                if (_loops > 0)
                    code += " loop '+ loop_num+'";
                code += "');\r\n";
                code += "DoEvents();\r\n";
                // The first wait is the first command's time in whole milliseconds, truncated; a
                // time of 1.5 gives Wait(1500).
                code += "Wait(" + (int)(Commands[0].Time * 1000.0) + ");\r\n";
                code += "if(Info.Cancel){break;}\r\n";

                //run actual commands
                for (int i = 0; i < Commands.Count; i++)
                {
                    code += "Output.WriteLine('Running " + Commands[i].MethodAttribute.DisplayName + "');\r\n";
                    code += "if(Info.Cancel){break;}\r\n";

                    // The trailing semicolon is stripped so the call can sit inside Log.WriteLine
                    // as an argument.
                    if (Commands[i].MethodName == "Poll_Log")
                        code += "Log.WriteLine(" + FindCommand(Commands[i]).Replace(";", "") + ");\r\n";
                    else
                        code += FindCommand(Commands[i]) + "\r\n";

                    code += "if(Info.Cancel){break;}\r\n";

                    // The gap between consecutive commands becomes the wait; times 1.0 and 2.25
                    // give Wait(1250). There is no wait after the last command apart from the
                    // optional loop wait.
                    if (i < Commands.Count - 1)
                        code += "Wait(" + (int)((Commands[i + 1].Time - Commands[i].Time) * 1000.0) + ");\r\n";
                }

                //close while loop
                if (_loops > 0)
                {
                    code += "loop_num++;\r\n";
                    if(_loopWaitTime>0)
                        code += "Wait(" + (int)(_loopWaitTime * 1000.0) + ");\r\n";
                    code += "}\r\n";
                }
                else
                {
                    if(_loopWaitTime>0)
                    code += "Wait(" + (int)(_loopWaitTime * 1000.0) + ");\r\n";
                    code += "}\r\n";
                }
                code += "Output.WriteLine('Script finished');\r\n";

                _evaluationCode = code;
            }
        }

        //find command string based on target device identifier, method name and parameters
        private string FindCommand(ScriptCommand s)
        {
            // For target "dev@1", method "Start" and parameters "5", this produces
            // "dev_1.Start(5);".
            string command = s.TargetDeviceIdentifier.Replace('@','_')+".";
            command += s.MethodName + "(";
            command += s.ParameterString;
            command += ");";

            return command;
        }
    }
}
