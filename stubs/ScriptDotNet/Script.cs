// Stand-in for the Script.NET engine (ScriptDotNet), which can't be had: written from its
// callers, it keeps only the members they use and hands the script on to Jint.
using System;
using System.Linq;
using System.Reflection;
using Jint;
using Jint.Runtime.Interop;

namespace ScriptDotNet
{
    public class Script
    {
        private readonly Engine engine = new Engine();
        private Prepared<Acornima.Ast.Script> program;

        /// <summary>Parses the code now, so a syntax error throws here rather than at Execute.</summary>
        public static Script Compile(string code)
        {
            return new Script { program = Engine.PrepareScript(code) };
        }

        public void AddObject(string name, object value)
        {
            engine.SetValue(name, value);
        }

        public void AddType(string name, Type type)
        {
            engine.SetValue(name, TypeReference.CreateTypeReference(engine, type));
        }

        /// <summary>Each public static method of the type becomes a global function of its name.</summary>
        public void AddBuildInObject(Type type)
        {
            var reference = TypeReference.CreateTypeReference(engine, type);
            foreach (string name in type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                         .Where(m => !m.IsSpecialName).Select(m => m.Name).Distinct())
                engine.SetValue(name, reference.Get(name));
        }

        public void Execute()
        {
            engine.Execute(program);
        }
    }
}
