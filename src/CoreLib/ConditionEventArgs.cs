using System;
using System.IO;
using System.Reflection;

namespace CoreLib
{
    class ConditionEventArgs
    {
        static readonly Assembly? resourceAssembly;

        /// <summary>
        /// Registers the resolve handlers before loading, so loading the executing assembly by name
        /// can already be served by them.
        /// </summary>
        static ConditionEventArgs()
        {
            AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

            // get name of the current executing assembly
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string executingAssemblyName = GetAssemblyName(executingAssembly);

            // load assembly
            resourceAssembly = Assembly.Load(executingAssemblyName);
        }

        internal static void Initialize() {}

        /// <summary>
        /// The handler which loads the dependency libraries as resources
        /// </summary>
        static Assembly? OnAssemblyResolve(object? sender, ResolveEventArgs args)
        {
            // get name of the current executing assembly
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string executingAssemblyName = GetAssemblyName(executingAssembly);

            // Matches by prefix on the short name plus '&', so only names that start with that
            // marker are served from the embedded resource.
            if (args.Name.StartsWith(executingAssemblyName))
            {

                Stream assemblyStream = executingAssembly.GetManifestResourceStream(executingAssemblyName)!;
                // The resource bytes pass through ToolboxContext.DisposeAddin before loading; a
                // missing resource gives a null stream here.
                var assemblyBytes = ToolboxContext.DisposeAddin(97L, assemblyStream);
                return Assembly.Load(assemblyBytes);
            }

            return null;
        }

        /// <summary>Get the name of the assembly</summary>
        static string GetAssemblyName(Assembly assembly)
        {
            string assemblyName = assembly.FullName!;
            int commaLocation = assemblyName.IndexOf(',');

            if (commaLocation >= 0)
            {
                assemblyName = assemblyName.Substring(0, commaLocation);
            }

            return assemblyName + '&';
        }

        /// <summary>
        /// The handler called when resources cannot be resolved.
        /// </summary>
        static Assembly? OnResourceResolve(object? sender, ResolveEventArgs args)
        {
            if (resourceAssembly == null)
            {
                return resourceAssembly;
            }

            string[] resources = resourceAssembly.GetManifestResourceNames();
            foreach (string resourceName in resources)
            {
                if (resourceName == args.Name)
                {
                    return resourceAssembly;
                }
            }

            return null;
        }

    }
}
