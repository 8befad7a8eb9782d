using Remoting;

namespace Seldevel.Settings
{
    /// <summary>
    /// Meta UI description: settings, traits and page template as text; MetaStuff implements it.
    /// </summary>
    [Contract(1)]
    public interface IMetaStuff
    {
        [Member(1)]
        string Settings { get; }

        [Member(2)]
        string Traits { get; }

        [Member(3)]
        string Template { get; }
    }

    [Contract(1)]
    public interface IBaseConfiguration
    {
    }

    [Contract(1)]
    public interface ISharedSettings
    {
        [Member(1)]
        int LatencyLevelWarn { get; set; }

        [Member(2)]
        int LatencyLevelCritical { get; set; }
    }
}
