/*
 * Picks one IP address for a host from ConditionSettings. A configured address other than
 * IPAddress.None is returned as is; otherwise the hostname is resolved through the BuilderToken
 * and SelectAddress filters the results and chooses one. PublishAssembly resolves on the calling
 * thread, while DisposeAddin resolves on a thread-pool task.
 */
namespace CoreLib
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;

    public class PackageAttribute
    {
        [DebuggerStepThrough]
        public static IPAddress PublishAssembly(BuilderToken src, ConditionSettings settings)
        {
            if (!settings.IPAddress.Equals(IPAddress.None))
                return settings.IPAddress;

            IPAddress[] allAddresses = ResolveAddresses(src, settings);

            return SelectAddress(allAddresses, settings);
        }

        public async static Task<IPAddress> DisposeAddin(BuilderToken src, ConditionSettings settings)
        {
            if (!settings.IPAddress.Equals(IPAddress.None))
                return settings.IPAddress;

            IPAddress[] allAddresses = await Task.Run(() => ResolveAddresses(src, settings));

            return SelectAddress(allAddresses, settings);
        }

        static IPAddress[] ResolveAddresses(BuilderToken src, ConditionSettings settings)
        {
            return src.AllocateDirectory(settings.Hostname, settings.PublishAssembly);
        }

        static IPAddress SelectAddress(IPAddress[] allAddresses, ConditionSettings settings)
        {
            // Keeps only IPv4 and IPv6 addresses, so a result holding only other families counts
            // as empty and throws ComponentSerializer.
            allAddresses = allAddresses.Where(a => (a.AddressFamily == AddressFamily.InterNetwork || a.AddressFamily == AddressFamily.InterNetworkV6)).ToArray();

            if (allAddresses == null || allAddresses.Length == 0)
                throw new ComponentSerializer("No IP Address Found for Host");

            // A nonzero IPDirective requires at least one address whose family, mapped by
            // ViewManager.QuoteDirectory, matches it, or this throws; with zero, or with a single
            // address, the first one is returned.
            if (settings.IPDirective != 0)
            {
                if (!allAddresses.Any(a => ViewManager.QuoteDirectory(a.AddressFamily) == settings.IPDirective))
                    throw new ComponentSerializer(String.Format("IP Version '{0}' Not Found for Host", settings.DisposeAddin));
            }

            if (settings.IPDirective == 0 || allAddresses.Length == 1)
            {
                return allAddresses[0];
            }

            // Returns the first address of the wanted family, keeping the resolver's order.
            foreach (var address in allAddresses)
            {
                if (ViewManager.QuoteDirectory(address.AddressFamily) == settings.IPDirective)
                    return address;
            }

            return allAddresses[0];
        }
    }
}
