/*
 * Static array of functions that return strings, null until assigned; invoking a null element
 * throws.
 */
using MagHubClient;
using System;

namespace CoreLib
{
    sealed class ImageStack
    {
        internal static System.Func<string>[] currentFilter;
    }
}
