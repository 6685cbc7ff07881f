using System.Collections.Generic;

namespace GalnoNex.ScriptingModule
{
    /// <summary>
    /// Orders commands by Time, earliest first.
    /// </summary>
    public class ScriptCommandComparer : IComparer<ScriptCommand>
    {
        public int Compare(ScriptCommand x, ScriptCommand y)
        {
            return x.Time.CompareTo(y.Time);
        }
    }
}
