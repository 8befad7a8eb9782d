/*
 * Keeps one IconSite in an assembly-wide static field, at its default value until assigned.
 */
using System.Runtime.CompilerServices;
using NGraphics;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Seldevel.Controller;

namespace CoreLib
{
    sealed class IconToken
    {
        internal static IconSite currentFilter;
    }
}
