using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// Event arguments for a settings change
    /// </summary>
    [ConstructClass(ConstructType.Class)]
    public class SettingsChangedEventArgs : ISettingsChangedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsChangedEventArgs"/> class.
        /// </summary>
        public SettingsChangedEventArgs()
        {
        }

        /// <summary>
        /// Gets or sets the collector id.
        /// </summary>
        public string CollectorID { get; set; }
        /// <summary>
        /// Gets or sets the configuration id.
        /// </summary>
        public string ConfigID { get; set; }
    }
}
