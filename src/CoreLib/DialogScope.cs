using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Jint;
using Jint.Native;
using Jint.Parser;
using Jint.Parser.Ast;
using Jint.Runtime;
using Jint.Runtime.Debugger;
using Seldevel.Utils;


namespace CoreLib
{
    /// <summary>
    ///     Hosting JintEngine JavaScript execution in .NET
    /// </summary>
    public partial class DialogScope
    {
        public static string? ActiveStatus;

        public Dictionary<string, object?> Values = new Dictionary<string, object?>();
        public Func<int, string?>? LineProvider;
        public List<string> Scripts = new List<string>();

        public ParserOptions ParseOptions = new ParserOptions();
        string engineName = "";

        bool debugEnabled = false;
        IEnumerable<Type>? allowedAssemblies;
        Action<Options>? onConfigure;
        Location? lastLocation;
        Engine? engine;
        string script = "";

        /// <summary>
        /// Throws unless the static ActiveStatus has been set first, because the engine exposes
        /// that value to scripts.
        /// </summary>
        public DialogScope(Action<Options>? configure = null, IEnumerable<Type>? allowedTypes = null, bool debug = false)
        {
            if (ActiveStatus == null)
            {
                throw new Exception("HostFxr operation failed");
            }

            DebugEnabled = debug;
            AllowedAssemblies = allowedTypes;
            OnConfigure = configure;

            LineProvider = GetScriptLine;

            CreateEngine();
        }

        public bool DebugEnabled
        {
            get
            {
                return debugEnabled;
            }

            set
            {
                debugEnabled = value;
            }
        }

        public IEnumerable<Type>? AllowedAssemblies
        {
            get
            {
                return allowedAssemblies;
            }

            set
            {
                allowedAssemblies = value;
            }
        }

        public Action<Options>? OnConfigure
        {
            get
            {
                return onConfigure;
            }

            set
            {
                onConfigure = value;
            }
        }

        public string EngineName
        {
            get
            {
                return engineName;
            }

            set
            {
                engineName = value;
            }
        }

        /// <summary>
        /// Values is kept so CreateEngine can apply it again after a rebuild; the current engine is
        /// also updated straight away.
        /// </summary>
        public DialogScope SetValue(string name, object? value)
        {
            if (Values.ContainsKey(name))
            {
                Values[name] = value;
            }
            else
            {
                Values.Add(name, value);
            }

            JintEngine.SetValue(name, value);

            return this;
        }

        /// <summary>
        /// Creating a new engine drops all script state; only the helpers and the Values entries
        /// are set again.
        /// </summary>
        public void CreateEngine()
        {
            JintEngine = new Engine(Configure);

            JintEngine.Step += OnStep;

            JintEngine.SetValue("breakIfAttached", new Action<object?>(BreakIfAttached));
            JintEngine.SetValue("console", new Action<string>(Console.WriteLine));
            JintEngine.SetValue("h", new ScriptEngine.JavascriptHelper());



            JintEngine.SetValue("activeStatus", ActiveStatus);

            JintEngine.SetValue("secondsToDisplay", new Func<double, string>(TimeSpanParser.SecondsToDisplay));

            JintEngine.SetValue("fromSeconds", new Func<string, TimeSpan>(TimeSpanParser.TimeSpanFromString));

            foreach (var kvp in Values)
            {
                JintEngine.SetValue(kvp.Key, kvp.Value);
            }

        }

        /// <summary>
        /// Records each statement so CurrentLine and error notes can report where execution was;
        /// Into keeps stepping through every statement.
        /// </summary>
        StepMode OnStep(object? sender, DebugInformation info)
        {
            lastLocation = info.CurrentStatement!.Location;
            return StepMode.Into;
        }

        public int CurrentLine
        {
            get
            {
                var l = lastLocation;
                return l?.Start.Line ?? -1;
            }
        }

        public Engine JintEngine
        {
            get
            {
                return engine!;
            }

            private set
            {
                engine = value;
            }
        }

        void BreakIfAttached(object? value)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }


        /// <summary>
        /// line is 1-based; 0, negative or past-the-end values give "". Lines come from the
        /// concatenated script after \r is removed.
        /// </summary>
        public string? GetScriptLine(int line)
        {
            string[] allScript = script.ToString().Replace("\r", "").Split(Environment.NewLine.ToCharArray());
            if (line > allScript.Length)
            {
                return "";
            }

            if (line > 0)
            {
                return allScript[line - 1];
            }

            return "";
        }

        /// <summary>
        /// Appends the message (inner message if present), the source, and line, column and script
        /// text to the exception's Data entry, so repeated calls add to it.
        /// </summary>
        bool AnnotateException(Exception exception, string source)
        {
            string errMes = exception.Message;
            if (exception.InnerException != null)
            {
                if (exception.InnerException != null)
                {
                    errMes = exception.InnerException.Message;
                }
            }

            errMes = SymbolList.QuoteDirectory(138) + errMes + SymbolList.QuoteDirectory(153) + source;
            Location? loc = JintEngine?.GetLastSyntaxNode()?.Location ?? lastLocation;
            if (loc != null)
            {
                errMes = errMes + (SymbolList.QuoteDirectory(172) + loc.Start.Line + SymbolList.QuoteDirectory(179) + loc.Start.Column + SymbolList.QuoteDirectory(182)) + LineProvider!(loc.Start.Line);
            }

            exception.Data[(object)(SymbolList.QuoteDirectory(187))] = string.Concat(exception.Data[(object)SymbolList.QuoteDirectory(187)]?.ToString(), errMes, Environment.NewLine);

            return true;
        }

        /// <summary>
        /// Only the first Run sets script, which GetScriptLine uses; later Run code is not part of
        /// the line lookup.
        /// </summary>
        public DialogScope Run(string code)
        {
            if (Scripts.Count == 0)
            {
                Scripts.Add(code);
                script = code;
            }

            return RegisterForm(code);
        }

        /// <summary>
        /// A new snippet rebuilds the engine and runs the whole joined script, so earlier scripts
        /// run again; a known snippet runs on its own.
        /// </summary>
        public DialogScope Include(string? code)
        {
            if (Scripts.Count > 0)
            {
                if (Scripts.IndexOf(code!) >= 0)
                {
                    // already here
                    return RegisterForm(code!);
                }

                Scripts.Add(code!);
                script = string.Concat(script, "\r\n\r\n", code!);
                CreateEngine();
                return RegisterForm(script);
            }

            script = code!;

            Scripts.Add(code!);
            return RegisterForm(code!);
        }

        public JsValue GetCompletionValue()
        {
            return JintEngine.GetCompletionValue();
        }

        /// <summary>
        /// The caller's configure runs first, then CLR access is allowed and debug mode is forced
        /// on, which Step needs to fire.
        /// </summary>
        void Configure(Options options)
        {
            OnConfigure?.Invoke(options);
            options.AllowClr();

            if (AllowedAssemblies != null)
            {
                options.AllowClr(AllowedAssemblies.Select(type => type.GetTypeInfo().Assembly).ToArray());
            }

            Options opt = options.DebugMode(true);
        }
    }
}
