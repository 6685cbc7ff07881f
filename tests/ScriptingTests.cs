/*
 * Drives the scripting module end to end. It compiles a script's timed commands into evaluation
 * code and saves scripts through the new-script presenter into the parent work item's state. It
 * also runs, stops and reruns scripts against two simulated instruments, with their output going
 * to a RichTextBox and their readings to a CSV log. Root puts the device list into the root
 * WorkItem's "Devices" state, and each test adds child work items beneath it, where the presenters
 * find devices and scripts. The assembly-wide attribute makes all test collections in this
 * assembly run one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using GalnoNex.Devices.Simulated;
using GalnoNex.Infrastructure.Interface;
using GalnoNex.ScriptingModule;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalnoNex.Tests
{
    /// <summary>
    /// Counts RefreshItems events published through the CompositeUI event broker. Once added to a
    /// work item its subscription is active, so the save test can count how often the presenter
    /// announced a change.
    /// </summary>
    public class RefreshCounter
    {
        public int Count;

        [EventSubscription("RefreshItems")]
        public void OnRefresh(object sender, DataEventArgs<string> e) => Count++;
    }

    public class ScriptingTests
    {
        /// <summary>
        /// Builds a command for a SimulatedInstrument method and copies that method's
        /// ScriptableMethodAttribute. The [0] index throws if the method lacks the attribute.
        /// </summary>
        private static ScriptCommand Command(double time, string device, string method, string parameters = "") => new ScriptCommand
        {
            Time = time,
            TargetDeviceIdentifier = device,
            MethodName = method,
            ParameterString = parameters,
            MethodAttribute = (ScriptableMethodAttribute)typeof(SimulatedInstrument).GetMethod(method).GetCustomAttributes(typeof(ScriptableMethodAttribute), false)[0]
        };

        private static WorkItem Root()
        {
            WorkItem root = new WorkItem();
            // Identifiers such as "A@3" become script variable names with the @ turned into an
            // underscore, which is why A_3 and B_4 appear in the compiled code and in the
            // registered objects.
            root.State["Devices"] = new List<IDevice> { new SimulatedInstrument("Flow A", "A@3"), new SimulatedInstrument("Flow B", "B@4") };
            return root;
        }

        [Fact]
        public void CompileCommandsSortsByTimeAndWritesWaitsLoopsAndLog()
        {
            // Loops 2 becomes the bound of the while loop, and LoopWaitTime of 0.25 s becomes the
            // Wait(250) at the end of each pass.
            Script script = new Script { Loops = 2, LoopWaitTime = 0.25 };
            script.Commands.Add(Command(1.5, "A@3", "Set_SetPoint", "5"));
            script.Commands.Add(Command(0.5, "B@4", "Poll_Log"));
            // CompileCommands sorts the commands by time, so B's Poll_Log at 0.5 s comes first.
            script.CompileCommands();

            Assert.Equal(0.5, script.Commands[0].Time);
            // The waits are the gaps between command times in milliseconds: 500 before the first
            // command at 0.5 s, then 1000 before the next at 1.5 s.
            string[] expected =
            {
                "loop_num = 0;", "while(loop_num < 2)", "Output.WriteLine('Starting script loop '+ loop_num+'');", "Wait(500);",
                "Output.WriteLine('Running Poll and Log');", "Log.WriteLine(B_4.Poll_Log());", "Wait(1000);",
                "Output.WriteLine('Running Set Set Point');", "A_3.Set_SetPoint(5);", "loop_num++;", "Wait(250);", "}",
                "Output.WriteLine('Script finished');"
            };
            // Only lines named in expected are kept, in order of first appearance, so other
            // generated lines and repeated lines do not affect the check.
            Assert.Equal(expected, script.EvaluationCode.Split(new[] { "\r\n" }, StringSplitOptions.None).Where(line => expected.Contains(line)).Distinct());

            // A script with no commands keeps its hand-written EvaluationCode unchanged.
            Script hand = new Script { EvaluationCode = "Output.WriteLine('x');" };
            hand.CompileCommands();
            Assert.Equal("Output.WriteLine('x');", hand.EvaluationCode);
        }

        [Fact]
        public void SaveScriptAddsOrReplacesInTheParentAndRaisesRefreshItems()
        {
            // The module work item holds the Scripts list that SaveScript changes, and the
            // presenter lives in a NewScriptWorkItem below it.
            WorkItem module = Root().WorkItems.AddNew<WorkItem>();
            module.State["Scripts"] = new List<Script>();
            RefreshCounter counter = module.Items.AddNew<RefreshCounter>();

            NewScriptViewPresenter presenter = module.WorkItems.AddNew<NewScriptWorkItem>().Items.AddNew<NewScriptViewPresenter>();
            // Each registered object pairs a device name with its script variable name.
            Assert.Equal(new[] { new KeyValuePair<string, string>("Flow A", "A_3"), new KeyValuePair<string, string>("Flow B", "B_4") }, presenter.GetRegisteredObjects());
            Assert.Equal(new[] { "Poll_Log", "Set_SetPoint" }, presenter.GetMethods(typeof(SimulatedInstrument)).OrderBy(name => name));
            // The scan runs on another task with a 10 s limit, so a scan that stops for user input
            // fails the test instead of hanging it.
            Task<List<KeyValuePair<Assembly, Type>>> scan = Task.Run(() => presenter.GetScriptableObjects());
            Assert.True(scan.Wait(10000), "the scan waited on the user");
            Assert.Contains(typeof(SimulatedInstrument), scan.Result.Select(pair => pair.Value));
            Script first = new Script { Name = "First" };
            // With no TargetScript in state, saving adds the script, and the presenter's
            // NewScriptWorkItem is gone from the module afterwards, even with a null window.
            presenter.SaveScript(first, null);
            Assert.Empty(module.WorkItems);

            NewScriptWorkItem editing = module.WorkItems.AddNew<NewScriptWorkItem>();
            // With TargetScript set, saving replaces that script, so the list ends with only the
            // edited one. Each of the two saves raised RefreshItems once.
            editing.State["TargetScript"] = first;
            Script edited = new Script { Name = "Edited" };
            editing.Items.AddNew<NewScriptViewPresenter>().SaveScript(edited, null);

            Assert.Equal(new[] { edited }, (List<Script>)module.State["Scripts"]);
            Assert.Equal(2, counter.Count);
        }

        [Fact]
        public void RunScriptWritesOutputCallsDevicesAndLogsThenStopsAndRunsAgain()
        {
            // GetTempFileName creates the file. Deleting it at once lets the tests see whether a
            // run creates the log.
            string log = Path.GetTempFileName();
            File.Delete(log);
            WorkItem root = Root();
            WorkItem scriptItem = root.WorkItems.AddNew<WorkItem>();
            Script script = new Script { Loops = 2, LogName = log };
            script.Commands.Add(Command(0.1, "A@3", "Set_SetPoint", "5"));
            script.Commands.Add(Command(0.2, "A@3", "Poll_Log"));
            scriptItem.State["Script"] = script;
            ScriptViewPresenter presenter = scriptItem.Items.AddNew<ScriptViewPresenter>();
            RichTextBox output = new RichTextBox();
            using (Form form = new Form())
            {
                form.Controls.Add(output);
                form.Show();

                // RunScript returns while the script is still running, so messages are pumped
                // until the finished line appears. The log then holds a header plus one row per
                // Poll_Log, 1 + 2 = 3 lines.
                presenter.RunScript(presenter.GetCode(), output);
                PumpUntil(() => Text(output).Contains("Script finished"));
                PumpUntil(() => LogLines(log) == 3);
                Assert.Equal("Starting script loop 0\nRunning Set Set Point\nRunning Poll and Log\nStarting script loop 1\nRunning Set Set Point\nRunning Poll and Log\nScript finished\n", Text(output));
                // A second run appends to the same log, adding two rows for 5 lines in all, and
                // prints a second "Script finished".
                presenter.RunScript(presenter.GetCode(), output);
                PumpUntil(() => Text(output).Split('\n').Count(line => line == "Script finished") == 2 && LogLines(log) == 5);

                string[] lines = File.ReadAllLines(log);
                Assert.Equal("Identifier,Pressure,Temperature,Volume,Mass,Set Point,Total,Gas,Date,Time", lines[0]);
                // Every data row starts with A@3 followed by the same pressure, temperature and
                // volume values.
                Assert.All(lines.Skip(1), line => Assert.StartsWith("A@3,14.75,25.00,5.00,", line));

                // With Loops 0 the script repeats until StopScript is called, and stopping writes
                // "Stopping script" last.
                script.Loops = 0;
                output.Clear();
                presenter.RunScript(presenter.GetCode(), output);
                PumpUntil(() => Text(output).Contains("Running Poll and Log"));
                presenter.StopScript(ref output);
                Assert.EndsWith("Stopping script\n", Text(output));

                output.Clear();
                presenter.RunScript(presenter.GetCode(), output);
                // Seeing "Starting script" twice shows the Loops 0 script began a second pass. The
                // rows it logged push the file past the 5 lines already there.
                PumpUntil(() => Text(output).Split('\n').Count(line => line == "Starting script") == 2);
                presenter.StopScript(ref output);
                Assert.StartsWith("Starting script\n", Text(output));
                Assert.True(File.ReadAllLines(log).Length > 5);
            }
            File.Delete(log);
        }

        [Fact]
        public void AScriptThatCannotStartSaysWhyAndClosesItsLog()
        {
            string log = Path.GetTempFileName();
            File.Delete(log);
            WorkItem scriptItem = Root().WorkItems.AddNew<WorkItem>();
            scriptItem.State["Script"] = new Script { LogName = log };
            ScriptViewPresenter presenter = scriptItem.Items.AddNew<ScriptViewPresenter>();

            RichTextBox output = new RichTextBox();
            // Code that fails to compile is reported in the output box, and no log file is
            // created.
            presenter.RunScript("Output.WriteLine('x'", output);
            Assert.StartsWith("Unable to run script: ", output.Text);
            Assert.False(File.Exists(log));

            // The output must be a RichTextBox, so this run fails after its log is opened.
            TextBox plain = new TextBox();
            presenter.RunScript("Output.WriteLine('x');", plain);
            Assert.StartsWith("Unable to run script: ", plain.Text);
            // The log got its header before the run failed, and the file can still be read here
            // afterwards.
            Assert.Equal(new[] { "Identifier,Pressure,Temperature,Volume,Mass,Set Point,Total,Gas,Date,Time" }, File.ReadAllLines(log));
            File.Delete(log);
        }

        /// <summary>
        /// Returns 0 while the log cannot be read, whether it does not exist yet or is held open by
        /// the running script.
        /// </summary>
        private static int LogLines(string log)
        {
            try
            {
                return File.ReadAllLines(log).Length;
            }
            catch (IOException)
            {
                return 0;
            }
        }

        /// <summary>
        /// RichTextBox text can carry carriage returns; removing them lets comparisons use \n
        /// alone.
        /// </summary>
        private static string Text(RichTextBox output) => output.Text.Replace("\r", "");

        /// <summary>
        /// Pumps Windows messages for up to 20 s until the condition holds. It then checks once
        /// more, so a timeout fails the test.
        /// </summary>
        private static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < end)
                Application.DoEvents();
            Assert.True(done());
        }
    }
}
