// Stand-in for the maker's infrastructure libraries (Cyvira.Infrastructure, .Exceptions and
// Cyvira.Winforms), which can't be had. Written from this project's callers: logging and the
// exception viewer write to Trace, and SafeInvoke runs a delegate on a control's thread.
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Cyvira.Infrastructure
{
    public static class DebugLogger
    {
        public static void Log(string message, Exception ex)
        {
            Trace.WriteLine(message + " " + ex);
        }
    }
}

namespace Cyvira.Infrastructure.Exceptions
{
    public class ExceptionLogger
    {
    }

    /// <summary>
    /// Shows no modal box: each exception is written to Trace.
    /// </summary>
    public class ExceptionViewer
    {
        public static ExceptionViewer GlobalExceptionViewer { get; } = new ExceptionViewer();

        public void Show(Exception ex)
        {
            Trace.WriteLine("Error: " + ex.Message);
        }
    }
}

namespace Cyvira.Winforms
{
    public static class ControlExtensions
    {
        public static void SafeInvoke(this Control control, Action action)
        {
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }
    }
}
