/*
 * Describes one scheduled device method call. Time is in seconds, since Script multiplies it by
 * 1000 for its waits. The call names the target device identifier, the method name, the parameter
 * text and its ScriptableMethodAttribute. ScriptCommandList holds these commands and adds a lookup
 * by time.
 */
using System;
using System.Collections.Generic;
using GalnoNex.Infrastructure.Interface;

namespace GalnoNex.ScriptingModule
{
    [Serializable]
    public class ScriptCommand
    {
        private double _time;
        private string _targetDeviceIdentifier;
        private string _methodName;
        private string _parameterString;
        private ScriptableMethodAttribute _methodAttribute;

        public double Time
        { get { return _time; } set { _time=value; } }

        public string TargetDeviceIdentifier
        { get { return _targetDeviceIdentifier; } set { _targetDeviceIdentifier = value; } }

        public string MethodName
        { get { return _methodName; } set { _methodName = value; } }

        public string ParameterString
        { get { return _parameterString; } set { _parameterString = value; } }

        public ScriptableMethodAttribute MethodAttribute
        { get { return _methodAttribute; } set { _methodAttribute = value; } }
    }

    [Serializable]
    public class ScriptCommandList : List<ScriptCommand>
    {
        /// <summary>
        /// Linear scan with exact double equality, so 1.0 and 0.1*10 may not match; an empty list
        /// returns false.
        /// </summary>
        public bool ContainsTime(double time)
        { 
            foreach(ScriptCommand s in this) 
            {
                if (s.Time == time) 
                    return true; 
            }
            return false;
        }
    }

}
