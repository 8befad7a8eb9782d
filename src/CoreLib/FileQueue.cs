/*
 * Static array of PacketInformation records, null until assigned; MenuService keeps a single
 * PacketInformation.
 */
using Seldevel.PacketGenerator;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Data.SqlClient;
namespace CoreLib
{
    sealed class FileQueue
    {
        internal static PacketInformation[] currentFilter;
    }
}
