/*
 * Allocates a PackageService array of the given length, each slot at its default; a negative
 * length throws.
 */
using System.Dynamic;
using MagHubShared.Messaging.Messages.MagnetoMessages;

namespace CoreLib
{
    internal sealed class OutlineSite
    {
        internal static PackageService[] QuoteDirectory(int currentFilter)
        {
            return new PackageService[currentFilter];
        }
    }
}
