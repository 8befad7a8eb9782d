using System;
using System.Linq;
using Jint;
using Jint.Runtime.Interop;

namespace Seldevel.Server
{
    /// <summary>
    /// A JavaScript engine (Jint) for user scripts: values are handed in with SetValue, the
    /// script's global functions are called with Invoke. Each type given to the constructor is
    /// reachable from scripts under its own name.
    /// </summary>
    public class ScriptEngine
    {
        private readonly Engine engine;

        public ScriptEngine(string script, Type[] scriptTypes)
        {
            engine = new Engine(options => options.AllowClr(scriptTypes.Select(t => t.Assembly).Distinct().ToArray()));
            foreach (Type type in scriptTypes)
                engine.SetValue(type.Name, TypeReference.CreateTypeReference(engine, type));
            if (script != null)
                Execute(script);
        }

        /// <summary>
        /// Runs script text in the engine; the functions it declares stay defined for Invoke.
        /// </summary>
        public void Execute(string script)
        {
            engine.Execute(script);
        }

        public void SetValue(string name, object value)
        {
            engine.SetValue(name, value);
        }

        /// <summary>
        /// Calls a global function of the script and returns its result as a .NET value (null for
        /// undefined). A name that is not a function throws.
        /// </summary>
        public object Invoke(string functionName, params object[] arguments)
        {
            return engine.Invoke(functionName, arguments).ToObject();
        }
    }
}
