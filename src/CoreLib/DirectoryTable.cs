using Jint.Runtime.Debugger;
using Jint.Native;
using System.IO;
using Jint;
using CoreLib;
using System;
using System.Collections.Generic;
using System.Threading;

namespace CoreLib
{
    public class DirectoryTable
    {
        FileSystemWatcher m_watcher;
        string name;
        string directory;

        /// <summary>
        /// Lock-free add and remove: retry the CompareExchange until no other thread has swapped
        /// the delegate between the read and the write.
        /// </summary>
        public event Action<IconSite>? DirectoryChanged
        {
            add
            {
                Action<IconSite>? original = directoryChanged;
                Action<IconSite>? orgCopy;

                do
                {
                    orgCopy = original;
                    Action<IconSite>? combined = (Action<IconSite>?)Delegate.Combine(orgCopy, value);
                    original = Interlocked.CompareExchange(ref directoryChanged, combined, orgCopy);
                } while (!ReferenceEquals(original, orgCopy));
            }
            remove
            {
                Action<IconSite>? original = directoryChanged;
                Action<IconSite>? orgCopy;

                do
                {
                    orgCopy = original;
                    Action<IconSite>? combined = (Action<IconSite>?)Delegate.Remove(orgCopy, value);
                    original = Interlocked.CompareExchange(ref directoryChanged, combined, orgCopy);
                } while (!ReferenceEquals(original, orgCopy));
            }
        }

        Action<IconSite>? directoryChanged;

        /// <summary>
        /// The handlers are attached before the watcher starts raising events.
        /// </summary>
        public DirectoryTable(string name, string directory)
        {
            this.directory = directory;

            this.name = name;
            // Files that change, or are created, deleted or renamed, notify subscribers.
            m_watcher = new FileSystemWatcher(directory);
            m_watcher.Path = directory;
            m_watcher.IncludeSubdirectories = true;

            m_watcher.Changed += OnChanged;
            m_watcher.Created += OnChanged;
            m_watcher.Deleted += OnChanged;
            m_watcher.Renamed += OnChanged;
            m_watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Packs the whole directory on every call, so each change event costs a full rebuild of
        /// the content.
        /// </summary>
        public IconSite BuildSite()
        {
            byte[] content = DriveSettings.DisposeAddin(directory, true);

            return new IconSite(name, content, false);
        }

        /// <summary>
        /// Runs on a watcher thread, and one edit may raise several Changed events, each building a
        /// new site.
        /// </summary>
        void OnChanged(object sender, FileSystemEventArgs e)
        {
            directoryChanged?.Invoke(BuildSite());
        }

    }
}
