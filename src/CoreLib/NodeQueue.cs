/*
 * Runs caller delegates under a reentrant reader-writer lock, handing each one a connection from
 * the injected factory instead of opening its own. The connection is neither opened nor disposed
 * here, so its lifetime stays with the factory.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;

namespace CoreLib;

public class NodeQueue(Func<SqliteConnection> connectionFactory) : DatabaseTable<SqliteConnection>
{
    private readonly Func<SqliteConnection> getConnection = connectionFactory;
    /// <summary>
    /// Recursion lets nested calls on one thread re-enter, such as a read inside a write, but
    /// taking the write lock while holding only the read lock still throws LockRecursionException.
    /// </summary>
    private readonly ReaderWriterLockSlim readWriteLock = new(LockRecursionPolicy.SupportsRecursion);

    public void PublishAssembly(Action<SqliteConnection> action)
    {
        readWriteLock.EnterWriteLock();
        try { action(getConnection()); }
        finally { readWriteLock.ExitWriteLock(); }
    }

    public void QuoteDirectory(Action<SqliteConnection> action)
    {
        readWriteLock.EnterReadLock();
        try { action(getConnection()); }
        finally { readWriteLock.ExitReadLock(); }
    }

    public TResult QuoteDirectory<TResult>(Func<SqliteConnection, TResult> func)
    {
        readWriteLock.EnterReadLock();
        try { return func(getConnection()); }
        finally { readWriteLock.ExitReadLock(); }
    }

    public TResult PublishAssembly<TResult>(Func<SqliteConnection, TResult> func)
    {
        readWriteLock.EnterWriteLock();
        try { return func(getConnection()); }
        finally { readWriteLock.ExitWriteLock(); }
    }

    [Obsolete("For legacy code only. We should be returning a value immediately from a read, not manipulating state while the connection is open.")]
    public void AllocateDirectory(Action<SqliteConnection> action)
    {
        // Like PublishAssembly, this takes the exclusive write lock.
        readWriteLock.EnterWriteLock();
        try { action(getConnection()); }
        finally { readWriteLock.ExitWriteLock(); }
    }
}
