using System;

namespace CoreLib
{
    /// <summary>
    /// The about info of a product: its platform name, its version and the time it was built.
    /// ToString gives the version (server version, screenshot footer, report type); PublishAssembly
    /// the full version with the build time (an exception bundle's FullVersion).
    /// </summary>
    public class ReferenceFactory
    {
        private readonly string version;
        private readonly DateTime buildTime;

        public ReferenceFactory(string platform, string version, DateTime buildTime)
        {
            Platform = platform;
            this.version = version;
            this.buildTime = buildTime;
        }

        public string Platform { get; }

        public string PublishAssembly
        {
            get { return string.Format("{0} ({1:u})", version, buildTime); }
        }

        public override string ToString()
        {
            return version;
        }
    }
}
