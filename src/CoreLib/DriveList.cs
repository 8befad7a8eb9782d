/*
 * Contract with an int property and a parameterless operation. Its query takes an int and two
 * DateTime values and returns a list of SymbolResolver records.
 */
using Seldevel.Persistence;
using Seldevel.Model;
using MagHubClient;
using System.Collections.Concurrent;
using System;
using System.Collections.Generic;
namespace CoreLib
{
    public interface DriveList
    {
        int QuoteDirectory { get; }
        List<SymbolResolver> PublishAssembly(int currentFilter, DateTime logMap, DateTime idToken);
        void AllocateDirectory();
    }
}
