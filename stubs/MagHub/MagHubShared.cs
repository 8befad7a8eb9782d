// Stands in for the MagHubShared library of the cloud hub (not served by any registry): the shared
// data types the engine names, and the MagHub namespace its settings files import.
using System;

namespace MagHubShared
{
    public enum MagHubConfigMode
    {
        None,
        Overlord,
        Underling
    }

    /// <summary>
    /// A hub configuration URL: an absolute URL whose first path segment names the mode, e.g.
    /// https://127.0.0.1:8443/underling/... Two values are equal when their text is.
    /// </summary>
    public class MagHubConfigUrl
    {
        public string Url { get; }
        public MagHubConfigMode Mode { get; }

        private MagHubConfigUrl(string url, MagHubConfigMode mode)
        {
            Url = url;
            Mode = mode;
        }

        public static bool TryParse(string text, out MagHubConfigUrl result)
        {
            result = null;
            if (!Uri.TryCreate(text, UriKind.Absolute, out var uri) || uri.Segments.Length < 2
                || !Enum.TryParse(uri.Segments[1].Trim('/'), true, out MagHubConfigMode mode) || mode == MagHubConfigMode.None)
            {
                return false;
            }
            result = new MagHubConfigUrl(text, mode);
            return true;
        }

        public static bool operator ==(MagHubConfigUrl a, MagHubConfigUrl b)
        {
            return a?.Url == b?.Url;
        }

        public static bool operator !=(MagHubConfigUrl a, MagHubConfigUrl b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is MagHubConfigUrl other && this == other;
        }

        public override int GetHashCode()
        {
            return Url.GetHashCode();
        }
    }

    public class SentinelInfo
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string UniqueID { get; set; }
        public bool IsOnline { get; set; }
        public string SecurityKey { get; set; }
    }

    public class StreamConnectionResult
    {
    }
}

namespace MagHubShared.SessionSyncState
{
    public class MagnetoSessionSyncState
    {
    }
}

namespace MagHub
{
}
