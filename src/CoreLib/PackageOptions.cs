/*
 * Direct-casts an object to ConnectionType; a mismatched type throws rather than giving null.
 */
namespace CoreLib
{
    #pragma warning disable S1125
    internal sealed class PackageOptions
    {
        internal static ConnectionType QuoteDirectory(object currentFilter)
        {
            return (ConnectionType)currentFilter;
        }
    }
}
