/*
 * Keeps one reflection PropertyInfo in a static field. GetValue and SetValue through it need a
 * target instance unless the property is static.
 */
using Seldevel.Persistence;
using Microsoft.Data.Sqlite;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.Security.Principal;
using System.Reflection;
using Seldevel.Model;

namespace CoreLib
{
    sealed class TextFileProvider
    {
        internal static PropertyInfo currentFilter;
    }
}
