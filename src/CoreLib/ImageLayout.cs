/*
 * Holds one PartitionResolver in a static field, at its default value until assigned.
 */
using Microsoft.Data.Sqlite;
using System.Collections.Concurrent;

namespace CoreLib
{
    sealed class ImageLayout
    {
        internal static PartitionResolver currentFilter;
    }
}
