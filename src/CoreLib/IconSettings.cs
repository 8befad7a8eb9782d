/*
 * Wraps a named system Semaphore but degrades to a no-op when named semaphores are unavailable or
 * switched off. The static constructor decides this once, through isSupported. When they are not
 * used, waiting returns true without blocking, and Release and Dispose do nothing for a null
 * handle. Instances come from the public constructor, which creates the named semaphore, or from
 * AllocateDirectory, which opens an existing one.
 */
using System;
using System.Threading;

namespace CoreLib
{
    public class IconSettings : IDisposable
    {
        private static readonly bool isSupported;

        private readonly Semaphore semaphore;

        static IconSettings()
        {
            // Either environment flag from AssemblyHelper disables named semaphores outright,
            // without probing.
            if (AssemblyHelper.BuildCondition || AssemblyHelper.DisposeAddin)
            {
                isSupported = false;
                return;
            }

            try
            {
                Semaphore semaphore;
                // This is only a probe. Opening under a fixed name tests whether the platform
                // accepts named semaphores, and the opened handle is released at once. Any
                // exception lands in the catch below and marks the feature unsupported.
                if (Semaphore.TryOpenExisting(SymbolList.QuoteDirectory(57242), out semaphore))
                    semaphore.Dispose();

                isSupported = true;
            }
            catch
            {
                isSupported = false;
            }
        }

        private IconSettings(Semaphore semaphore)
        {
            this.semaphore = semaphore;
        }

        public IconSettings(int initialCount, int maximumCount, string name)
        {
            if (!IconSettings.isSupported)
                return;

            this.semaphore = new Semaphore(initialCount, maximumCount, name);
        }

        public bool QuoteDirectory(int millisecondsTimeout)
        {
            if (!IconSettings.isSupported)
                return true;

            return this.semaphore.WaitOne(millisecondsTimeout);
        }

        public static bool AllocateDirectory(string name, out IconSettings result)
        {
            if (IconSettings.isSupported)
            {
                Semaphore semaphore;
                if (Semaphore.TryOpenExisting(name, out semaphore))
                {
                    result = new IconSettings(semaphore);
                    return true;
                }
            }
            else
            {
                result = new IconSettings(XmlFileOptions.currentFilter);
                return true;
            }

            result = null;
            return false;
        }

        public void Dispose()
        {
            Semaphore current = this.semaphore;
            if (current == null)
                return;
            current.Dispose();
        }

        public void PublishAssembly()
        {
            Semaphore current = this.semaphore;
            if (current == null)
                return;
            current.Release();
        }
    }
}
