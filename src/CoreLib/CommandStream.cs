/*
 * Static slot for a pair of WindowEventArgs and ProjectHelper.DiskResolver, null until assigned.
 * The Tuple's items are read-only once it is built.
 */
using System;

namespace CoreLib
{
    sealed class CommandStream
    {
        internal static Tuple<WindowEventArgs, ProjectHelper.DiskResolver> currentFilter;
    }
}
