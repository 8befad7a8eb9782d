/*
 * Disposable server contract. It raises an Action<Exception> event and three session events, and
 * exposes alert, squad and sample stores through SolutionFactory, LineSet and ResourceType. It
 * also offers session snapshot, sync-state and string-keyed operations.
 */
using System;
using System.Net.Sockets;
using MagHubClient;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace CoreLib
{
    public interface ServerType : IDisposable
    {
        event Action<Exception> QuoteDirectory;
        ActionQueue SaveMethod(string currentFilter, bool logMap);
        /// <summary>
        /// The optional defaults ("", 0, 0 and CollectorMode.Local) are compiled into each call
        /// site, so changing them here affects a caller only after that caller is recompiled.
        /// </summary>
        ActionQueue DisconnectImage(string currentFilter, string logMap, string idToken = "", string lastTimer = "", long namesHeader = 0, long variableHandle = 0, CollectorMode previousWindow = CollectorMode.Local);
        ISessionSnapshot[] ChangeDomain();
        long ClearAssistant(string currentFilter);
        ISessionSyncState[] FindConfig(string currentFilter);
        ISessionSnapshot[] RegisterForm(string currentFilter);
        bool RebuildConfig();
        VectorProvider BuildCondition(string currentFilter);
        void BatchBuildRegistry(int currentFilter);
        string LoadVector(string currentFilter);
        SolutionFactory AlertConfigStorage { get; }
        LineSet SquadStorage { get; }
        ResourceType AggregateSampleRequests { get; }
        event BookmarkSite AllocateDirectory;
        event BookmarkSite PublishAssembly;
        /// <summary>
        /// DisposeAddin passes a list of session IDs, while AllocateDirectory and PublishAssembly
        /// carry one ID each.
        /// </summary>
        event SymbolStack DisposeAddin;
        string[] TestDeployment();
        void ViewOutline(VectorOptions currentFilter, DialogStream logMap, bool idToken);
    }
}
