using System;
using System.IO;
using System.Linq;

namespace Utils
{
    public static class PathHelper
    {
        /// <summary>
        /// Makes a usable file path from a templated one: environment variables are expanded,
        /// characters a file name cannot hold become '_' (when cleanFileName), the default
        /// extension is added when the name has none, and a relative path is placed under the
        /// application data folder.
        /// </summary>
        public static string ResolvePath(string path, string defaultExtension, bool cleanFileName)
        {
            path = Environment.ExpandEnvironmentVariables(path ?? string.Empty);
            if (cleanFileName)
            {
                var bad = Path.GetInvalidFileNameChars();
                var name = new string(Path.GetFileName(path).Select(c => bad.Contains(c) ? '_' : c).ToArray());
                path = Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, name);
            }
            if (!string.IsNullOrEmpty(defaultExtension) && !Path.HasExtension(path))
                path = path + "." + defaultExtension;
            if (!Path.IsPathRooted(path))
                path = Path.Combine(CoreLib.PackageSerializer.ProductInfo.AppDataFolder, path);
            return path;
        }
    }
}
