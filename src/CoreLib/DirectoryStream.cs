/*
 * Keeps one ControlEditor in an internal static field, at its default value until assigned.
 */
using System.Security.Cryptography;

namespace CoreLib
{
    sealed class DirectoryStream
    {
        internal static ControlEditor currentFilter;
    }
}
