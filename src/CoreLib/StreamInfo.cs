/*
 * Static int array, null until assigned; NetworkOptions.cs imports this class's static members.
 */
using System.ComponentModel.Design;
using MagHubClient;

namespace CoreLib
{
    sealed class StreamInfo
    {
        internal static int[] currentFilter;
    }
}
