/*
 * Runs caller delegates against a SQLite database, opening a new connection from the stored
 * connection string on every call and disposing it when the delegate returns or throws. One
 * ReaderWriterLockSlim shared by all calls lets the QuoteDirectory overloads run concurrently
 * under the read lock, while AllocateDirectory and both PublishAssembly overloads are exclusive
 * under the write lock.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Reactive.Linq;
using System.Threading;

namespace CoreLib;

public class MethodSite(string connectionString) : DatabaseTable<SqliteConnection>
{
    /// <summary>
    /// Uses the default no-recursion policy, so a delegate that calls back into any method here on
    /// the same thread throws LockRecursionException.
    /// </summary>
    private readonly ReaderWriterLockSlim readWriteLock = new();

    public void QuoteDirectory(Action<SqliteConnection> action)
    {
        readWriteLock.EnterReadLock();
        try
        {
            using SqliteConnection sqliteConnection = new(connectionString);
            sqliteConnection.Open();
            action(sqliteConnection);
        }
        finally
        {
            readWriteLock.ExitReadLock();
        }
    }

    public TResult QuoteDirectory<TResult>(Func<SqliteConnection, TResult> func)
    {
        readWriteLock.EnterReadLock();
        try
        {
            using SqliteConnection sqliteConnection = new(connectionString);
            sqliteConnection.Open();
            // The using scope ends inside the try, so the connection is disposed before the
            // finally block releases the read lock.
            return func(sqliteConnection);
        }
        finally
        {
            readWriteLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Behaves the same as the Action overload of PublishAssembly, taking the write lock.
    /// </summary>
    public void AllocateDirectory(Action<SqliteConnection> action)
    {
        readWriteLock.EnterWriteLock();
        try
        {
            using SqliteConnection sqliteConnection = new(connectionString);
            sqliteConnection.Open();
            action(sqliteConnection);
        }
        finally
        {
            readWriteLock.ExitWriteLock();
        }
    }

    public void PublishAssembly(Action<SqliteConnection> action)
    {
        readWriteLock.EnterWriteLock();
        try
        {
            using SqliteConnection sqliteConnection = new(connectionString);
            sqliteConnection.Open();
            action(sqliteConnection);
        }
        finally
        {
            readWriteLock.ExitWriteLock();
        }
    }

    public TResult PublishAssembly<TResult>(Func<SqliteConnection, TResult> func)
    {
        readWriteLock.EnterWriteLock();
        try
        {
            using SqliteConnection sqliteConnection = new(connectionString);
            sqliteConnection.Open();
            return func(sqliteConnection);
        }
        finally
        {
            readWriteLock.ExitWriteLock();
        }
    }
}
