/*
 * ProcessType is a SQLite connection on which command creation, transaction start and close all
 * run under one shared lock. SymbolToken adds extension methods that choose a localized status
 * string for a session snapshot from its state and its target's hostname.
 */
using System.Data;
using Microsoft.Data.Sqlite;
using Seldevel.Persistence;

namespace CoreLib
{
    internal class ProcessType : SqliteConnection
    {
	private object syncRoot = new object();

	public ProcessType(string connectionString) : base(connectionString)
	{
	}

	public override SqliteCommand CreateCommand()
	{
	    lock (syncRoot)
	    {
		return base.CreateCommand();
	    }
	}

	public override SqliteTransaction BeginTransaction(IsolationLevel isolationLevel)
	{
	    lock (syncRoot)
	    {
		// If the connection already has a transaction, no second one is started, and
		// ControlHelper.currentFilter is returned instead.
		if (base.Transaction == null)
		{
		    return base.BeginTransaction(isolationLevel);
		}

		return ControlHelper.currentFilter;
	    }
	}

	public override void Close()
	{
	    lock (syncRoot)
	    {
		base.Close();
	    }
	}
    }

    public static class SymbolToken
    {
	/// <summary>
	/// True only when the session is paused or unknown and its target parses to a non-empty
	/// hostname.
	/// </summary>
	public static bool QuoteDirectory(this ISessionSnapshot session)
	{
	    session.AllocateDirectory(out bool hasHostname);
	    return hasHostname;
	}
	public static string AllocateDirectory(this ISessionSnapshot session)
	{
	    return session.AllocateDirectory(out bool _);
	}
	public static string AllocateDirectory(this ISessionSnapshot session, out bool hasHostname)
	{
	    // Only paused or unknown sessions look at the hostname parsed from OriginalTarget. Every
	    // other state gets the third message, with hasHostname false.
	    if (session.State == SessionState.Pause || session.State == SessionState.Unknown)
	    {
		if (string.IsNullOrEmpty(ConditionSettings.BuildCondition(session.OriginalTarget).Hostname))
		{
		    hasHostname = false;
		    return SymbolList.QuoteDirectory(34168);
		}

		hasHostname = true;
		return SymbolList.QuoteDirectory(34153);
	    }

	    hasHostname = false;
	    return SymbolList.QuoteDirectory(34207);
	}
    }
}
