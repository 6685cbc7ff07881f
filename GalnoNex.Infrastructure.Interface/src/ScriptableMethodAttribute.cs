/*
 * Method attribute that holds a display name, a format string and parameter descriptions.
 * AllowMultiple lets one method carry several of these attributes.
 */
using System;

namespace GalnoNex.Infrastructure.Interface
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true  )]
    [Serializable()]
    public class ScriptableMethodAttribute : Attribute 
    {
        private string _displayName;
        public string DisplayName
        { 
            get {return _displayName; } 
            set {_displayName = value;} 
        }
        private string[] _parameterDesc;
        public string[] ParameterDesc
        {
            get { return _parameterDesc;  }
            set { _parameterDesc = value;  }
        }
        private string _format;
        public string Format
        {
            get { return _format; }
            set {_format = value;}
        }

        public ScriptableMethodAttribute(string DisplayName, string Format)
        {
            this._displayName=DisplayName;
            this._format=Format;
        }
        /// <summary>
        /// Leaves all three values null until they are set through named arguments.
        /// </summary>
        public ScriptableMethodAttribute() { }
    }
}
