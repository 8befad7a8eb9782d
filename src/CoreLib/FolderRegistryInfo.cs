using System;
using System.IO;

namespace CoreLib
{
    /// <summary>
    /// Reads page scripts and resources as plain files from a folder (by default the Screens
    /// folder that ships beside the main code) instead of from signed community bundles.
    /// </summary>
    public class FolderRegistryInfo : RegistryInfo
    {
        public string Folder;

        public FolderRegistryInfo() : this(Path.Combine(AppContext.BaseDirectory, "Screens"))
        {
        }

        public FolderRegistryInfo(string folder)
        {
            Folder = folder;
        }

        /// <summary>
        /// A folder holds no bundles.
        /// </summary>
        public override byte[] DisposeAddin(string residentName)
        {
            return null;
        }

        /// <summary>
        /// As in the base, a resource-event subscriber that sets Handled supplies the data. A
        /// missing file reads as empty, which the screen server takes as a failed render.
        /// </summary>
        public override byte[] ViewOutline(string url)
        {
            var args = new DockingPaneManager { Url = url };
            PublishAssembly(args);
            if (args.Handled)
            {
                return args.Data;
            }

            string path = Path.Combine(Folder, url);
            return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
        }
    }
}
