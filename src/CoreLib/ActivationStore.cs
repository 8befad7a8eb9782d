using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace CoreLib
{
    /// <summary>
    /// Keeps the licence activation (PluginTree) as a JSON file in the data folder; it holds no
    /// licence providers.
    /// </summary>
    public class ActivationStore : BitmapTable
    {
        public const string FILE_NAME = "activation.json";

        readonly string path;

        public ActivationStore(string dataFolder)
        {
            path = Path.Combine(dataFolder, FILE_NAME);
        }

        public void QuoteDirectory(PluginTree currentFilter)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(currentFilter, Formatting.Indented));
        }

        /// <summary>
        /// The stored activation, or null when none is stored.
        /// </summary>
        public PluginTree AllocateDirectory()
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<PluginTree>(File.ReadAllText(path)) : null;
        }

        /// <summary>
        /// Forgets the stored activation.
        /// </summary>
        public void PublishAssembly()
        {
            File.Delete(path);
        }

        public IEnumerable<DirectoryLoader> DisposeAddin
        {
            get { return new DirectoryLoader[0]; }
        }
    }
}
