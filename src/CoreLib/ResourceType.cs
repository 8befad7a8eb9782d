/*
 * Sample contract reached through ServerType.AggregateSampleRequests. For an int it returns a
 * DriveList or a ControlContext or runs an operation. One method takes an int, a DateTime, a
 * TimeSpan, SymbolResolver records and int IDs.
 */
using System;
using Seldevel.Model;
using System.Collections.Generic;
using MagHubClient;

namespace CoreLib
{
    public interface ResourceType
    {
        DriveList ViewOutline(int currentFilter);
        void DisposeAddin(int currentFilter, DateTime logMap, TimeSpan idToken, IEnumerable<SymbolResolver> lastTimer, IEnumerable<int> namesHeader);
        ControlContext PublishAssembly(int currentFilter);
        void QuoteDirectory(int currentFilter);
    }
}
