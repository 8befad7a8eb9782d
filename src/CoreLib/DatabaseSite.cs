/*
 * Turns exceptions into strings for diagnostics. AllocateDirectory flattens an exception and its
 * inner exceptions into one sequence. The other extensions use that sequence to pick a
 * representative exception, dump simple property values and Data entries, and format stack frames
 * one string per frame. RegisterForm caches the formatted frames in the exception's Data, so later
 * calls reuse them. XmlFileSite pairs a byte array with a list of actions it runs while collecting
 * their failures, and ActivityInfo holds a file name and path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CoreLib
{
    public static class DatabaseSite
    {
        private const string StackWithFrameInfoKey = "STACK_WITH_FRAME_INFO";

        /// <summary>
        /// Types that PublishAssembly passes over when it picks an exception; each is matched
        /// against a candidate's runtime type through ViewLoader.QuoteDirectory.
        /// </summary>
        private static readonly Type[] ExcludedExceptionTypes =
        {
            Type.GetTypeFromHandle(PartitionStream.QuoteDirectory()),
            Type.GetTypeFromHandle(PluginList.QuoteDirectory())
        };

        /// <summary>
        /// Apart from primitive types, only properties of these types are read by
        /// ExtractPropertyInfo.
        /// </summary>
        private static Type[] SimpleValueTypes =
        {
            Type.GetTypeFromHandle(PluginAttribute.QuoteDirectory()),
            Type.GetTypeFromHandle(TemplateConverter.QuoteDirectory()),
            Type.GetTypeFromHandle(PluginSettings.QuoteDirectory()),
            Type.GetTypeFromHandle(OptionsResolver.QuoteDirectory()),
            Type.GetTypeFromHandle(FileTree.QuoteDirectory()),
            Type.GetTypeFromHandle(OptionsList.QuoteDirectory()),
            Type.GetTypeFromHandle(DomainStack.QuoteDirectory())
        };

        /// <summary>
        /// The three checks short-circuit left to right, and a null result from FileStack counts as
        /// false through the ?? fallback.
        /// </summary>
        public static bool QuoteDirectory(Exception ex)
        {
            return FormInfo.QuoteDirectory(ex) != null ||
                   MemorySet.QuoteDirectory(ex) != null ||
                   (FileStack.QuoteDirectory(ex)?.QuoteDirectory<Remoting.ServiceNotFoundException>() ?? false);
        }

        /// <summary>
        /// Lazily walks the InnerException chain, so A -&gt; B -&gt; null yields A then B, and a
        /// null ex yields nothing. An AggregateException with more than one inner yields itself,
        /// then recursively flattens each inner, and ends the walk. One with a single inner is
        /// followed like any other exception.
        /// </summary>
        public static IEnumerable<Exception> AllocateDirectory(this Exception ex)
        {
            while (ex != null)
            {
                var current = ex;
                if (current is AggregateException aggEx)
                {
                    if (aggEx.InnerExceptions.Count > 1)
                    {
                        yield return current;
                        foreach (var innerEx in aggEx.InnerExceptions)
                        {
                            foreach (var foundEx in innerEx.AllocateDirectory())
                            {
                                yield return foundEx;
                            }
                        }
                        // Ends the outer loop; otherwise the first inner exception would be
                        // visited again through the aggregate's InnerException.
                        yield break;
                    }
                }
                ex = ex.InnerException;
                yield return current;
            }
        }

        /// <summary>
        /// Returns the first flattened exception whose type matches no excluded type, or ex itself
        /// when every entry matches; a null ex gives null.
        /// </summary>
        public static Exception PublishAssembly(this Exception ex)
        {
            return ex.AllocateDirectory()
                    .FirstOrDefault(e => !ExcludedExceptionTypes.Any(t => ViewLoader.QuoteDirectory(t, e.GetType()))) ?? ex;
        }

        /// <summary>
        /// Returns one dictionary per exception, in AllocateDirectory order. A property is dropped
        /// when its name matches one of the public instance properties of the type behind
        /// GroupDesigner.QuoteDirectory, as tested by ProjectResolver.QuoteDirectory.
        /// </summary>
        public static List<Dictionary<string, string>> DisposeAddin(this Exception ex)
        {
            var baseProperties = Type.GetTypeFromHandle(GroupDesigner.QuoteDirectory())
                .GetTypeInfo()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public);

            return ex.AllocateDirectory().Select(e => ExtractPropertyInfo(e, baseProperties)).ToList();
        }

        /// <summary>
        /// Keeps readable public instance properties whose type is primitive or listed in
        /// SimpleValueTypes. A null value leaves no entry, and a getter that throws (an indexer
        /// read without arguments, for example) loses only that property.
        /// </summary>
        private static Dictionary<string, string> ExtractPropertyInfo(Exception ex, PropertyInfo[] baseProperties)
        {
            var properties = ex.GetType().GetTypeInfo()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanRead)
                .Where(p => !baseProperties.Any(b => ProjectResolver.QuoteDirectory(b.Name, p.Name)))
                .Where(p => p.PropertyType.GetTypeInfo().IsPrimitive || SimpleValueTypes.Contains(p.PropertyType));

            var result = new Dictionary<string, string>();
            foreach (var prop in properties)
            {
                try
                {
                    var value = prop.GetValue(ex);
                    if (value != null)
                    {
                        result[prop.Name] = value.ToString();
                    }
                }
                catch (Exception)
                {
                    // Skip properties that throw when read
                }
            }

            return result;
        }

        /// <summary>
        /// Returns one dictionary of Data entries per flattened exception, in the same order as
        /// DisposeAddin.
        /// </summary>
        public static List<Dictionary<string, string>> ViewOutline(this Exception ex)
        {
            return ex.AllocateDirectory().Select(ExtractDataValues).ToList();
        }

        /// <summary>
        /// An entry is copied only when its key string passes the ActivityStream check against the
        /// same text RegisterForm uses as its cache key, and the key's type passes the
        /// DialogInvoker check. A null value is skipped, and a failure on one key skips only that
        /// key.
        /// </summary>
        private static Dictionary<string, string> ExtractDataValues(Exception ex)
        {
            var dict = new Dictionary<string, string>();

            foreach (var key in ex.Data.Keys)
            {
                try
                {
                    var keyStr = key.ToString();
                    if (ActivityStream.QuoteDirectory(keyStr, SymbolList.QuoteDirectory(46136)) &&
                        DialogInvoker.QuoteDirectory(key.GetType(), Type.GetTypeFromHandle(ProjectManager.QuoteDirectory())))
                    {
                        var value = ex.Data[key];
                        if (value != null)
                        {
                            dict[keyStr] = value.ToString();
                        }
                    }
                }
                catch
                {
                    // Skip items that cause issues
                }
            }

            return dict;
        }

        /// <summary>
        /// Frames formatted before a GetFrames or loop failure are kept. When none were produced,
        /// the result is a single placeholder string, so callers never get an empty array.
        /// </summary>
        private static string[] BuildStackTrace(this StackTrace stackTrace)
        {
            var results = new List<string>();

            try
            {
                var frames = stackTrace.GetFrames();
                if (frames != null)
                {
                    foreach (var frame in frames)
                    {
                        results.Add(TestDeployment(frame));
                    }
                }
            }
            catch
            {
                // Ignore all exceptions in stack trace analysis
            }

            if (!results.Any())
            {
                return new[] { SymbolList.QuoteDirectory(45985) };
            }

            return results.ToArray();
        }

        /// <summary>
        /// Evaluates thirteen accessors in fixed order and joins them into one string. Field
        /// positions are the only way to tell the parts apart. A null method still yields thirteen
        /// parts, because each null-conditional part becomes the placeholder. Numbers use the
        /// invariant culture, so the text does not change with the thread's locale.
        /// </summary>
        public static string TestDeployment(this StackFrame frame)
        {
            try
            {
                var method = frame.GetMethod();
                var funcs = new Func<string>[]
                {
                    () => method?.ToString(),
                    () => method?.Module.FullyQualifiedName,
                    () => method?.ReflectedType?.FullName,
                    () => method?.DeclaringType?.FullName,
                    () => ReturnTypeFullName(method),
                    () => method?.Name,
                    () => GenericArgumentTypeNames(method),
                    () => ParameterTypeNames(method),
                    () => frame.GetFileName(),
                    () => frame.GetFileLineNumber().ToString(CultureInfo.InvariantCulture),
                    () => frame.GetILOffset().ToString(CultureInfo.InvariantCulture),
                    () => frame.GetNativeOffset().ToString(CultureInfo.InvariantCulture),
                    () => method?.MetadataToken.ToString(CultureInfo.InvariantCulture)
                };
                // SafeValues is lazy, so each accessor runs inside string.Join, within this try
                // block.
                var signatureParts = SafeValues(funcs);
                return string.Join(SymbolList.QuoteDirectory(37372), signatureParts);
            }
            catch (Exception ex)
            {
                // Reached only when something outside the per-part guards throws, such as
                // GetMethod itself.
                return string.Format(SymbolList.QuoteDirectory(46008), ex.Message);
            }
        }

        // Helper method to get return type from MethodInfo
        private static string ReturnTypeFullName(MethodBase method)
        {
            // A constructor, or a null method, is not a MethodInfo, so it reports the FullName of
            // the type behind OptionsFactory.QuoteDirectory instead of null.
            var methodInfo = method as MethodInfo;
            if (methodInfo == null)
            {
                return Type.GetTypeFromHandle(OptionsFactory.QuoteDirectory()).FullName;
            }
            return methodInfo.ReturnType?.FullName;
        }

        private static string GenericArgumentTypeNames(MethodBase method)
        {
            // A non-generic or null method produces an empty join, which SafeValues then turns
            // into the placeholder.
            var results = method?.GetGenericArgumentsSafe()?.Select(p => p.FullName) ?? new string[0];
            return string.Join(SymbolList.QuoteDirectory(179), results);
        }

        // Helper method to get parameter types
        private static string ParameterTypeNames(MethodBase method)
        {
            // A generic type parameter has a null FullName, and string.Join writes it as an empty
            // item.
            var results = method?.GetParameters()?.Select(p => p.ParameterType.FullName) ?? new string[0];
            return string.Join(SymbolList.QuoteDirectory(179), results);
        }

        /// <summary>
        /// Only reached with a non-null method, because callers invoke it through ?. when the
        /// method is null. Any failure from GetGenericArguments falls back to an empty array.
        /// </summary>
        private static Type[] GetGenericArgumentsSafe(this MethodBase method)
        {
            if (ActivatorDictionary.QuoteDirectory(method, AddinDesigner.currentFilter) || !method.IsGenericMethod)
                return new Type[0];
            try
            {
                return method.GetGenericArguments();
            }
            catch
            {
                return new Type[0];
            }
        }

        /// <summary>
        /// Replaces each '|' with a space, so no part can carry that character into the joined
        /// line. A part that throws, is null, or is whitespace-only becomes the placeholder from
        /// SymbolList.QuoteDirectory(109277).
        /// </summary>
        private static IEnumerable<string> SafeValues(params Func<string>[] funcs)
        {
            foreach (var func in funcs)
            {
                string value = null;
                try
                {
                    value = func()?.Replace('|', ' ');
                }
                catch
                {
                }
                yield return string.IsNullOrWhiteSpace(value) ? SymbolList.QuoteDirectory(109277) : value;
            }
        }

        /// <summary>
        /// Tries to read an array of StackTrace from a non-public instance field on trace. It falls
        /// back to trace alone when the field is missing, the read or cast throws, or the array is
        /// empty. Frames from all traces are concatenated in array order.
        /// </summary>
        public static string[] ClearAssistant(StackTrace trace)
        {
            StackTrace[] traces = null;
            try
            {
                var fieldInfo = Type.GetTypeFromHandle(ActionOptions.QuoteDirectory())
                    .GetField(SymbolList.QuoteDirectory(46105), BindingFlags.Instance | BindingFlags.NonPublic);
                traces = (StackTrace[])fieldInfo?.GetValue(trace);
            }
            catch
            {
            }
            if (traces == null || traces.Length == 0)
            {
                traces = new[] { trace };
            }

            return traces.SelectMany(p => p.BuildStackTrace()).ToArray();
        }

        /// <summary>
        /// The first call formats the frames with file and line information and stores them in
        /// ex.Data, so later calls return that same array. Whatever sits under that key must be a
        /// string array.
        /// </summary>
        public static string[] RegisterForm(this Exception ex)
        {
            if (ex.Data.Contains(SymbolList.QuoteDirectory(46136)))
            {
                return (string[])ex.Data[SymbolList.QuoteDirectory(46136)];
            }

            var frames = ClearAssistant(new StackTrace(ex, true));
            ex.Data[SymbolList.QuoteDirectory(46136)] = frames;
            return frames;
        }
    }

    /// <summary>
    /// Keeps the byte array reference as given, but copies the actions into its own list, so later
    /// changes to the caller's collection do not affect it.
    /// </summary>
    public class XmlFileSite
    {
        private readonly byte[] data;
        private readonly List<Action> logs = new List<Action>();

        public XmlFileSite(byte[] data, IEnumerable<Action> logs)
        {
            this.data = data;
            this.logs.AddRange(logs);
        }

        public byte[] ZipData => data;

        /// <summary>
        /// Every action runs even after one fails. No failures means a normal return, a single
        /// failure is rethrown as that exception, and several are wrapped in one AggregateException
        /// in run order.
        /// </summary>
        public void QuoteDirectory()
        {
            var exceptions = new List<Exception>();
            foreach (var action in logs)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }
            if (exceptions.Count == 1)
                throw exceptions.First();
            if (exceptions.Any())
                throw new AggregateException(exceptions);
        }
    }

    /// <summary>
    /// A plain mutable pair of file name and path, with no validation, so null or empty values are
    /// kept as given.
    /// </summary>
    public class ActivityInfo
    {
        private string fileName;

        private string filePath;

        public ActivityInfo(string fileName, string filePath)
        {
            FileName = fileName;
            FilePath = filePath;
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }
    }
}
