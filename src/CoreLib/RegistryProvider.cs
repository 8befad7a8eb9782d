/*
 * Contract that queries SymbolResolver records by two ints and two DateTime values. DriveList has
 * a similar query keyed by a single int.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Seldevel.Model;
using MagHubClient;

namespace CoreLib
{
    public interface RegistryProvider
    {
        List<SymbolResolver> AllocateDirectory(int currentFilter, int logMap, DateTime idToken, DateTime lastTimer);
    }
}
