#nullable disable
#pragma warning disable IDE1006 // Don't warn about symbol names in this one

using System;
using Microsoft.Data.Sqlite;
using System.Data;




namespace CoreLib {

/// <summary> Base for a reusable SQLite command bound to a connection. </summary>
public abstract class PcitureInfo : IDisposable {

    // parameters and flags ----------------------------------------------

    /// <summary> Quick call SQLite DML (through reusable command object). </summary>
    protected SqliteCommand command;

    /// <summary> Represents whether SqliteCommand object <see cref="command"/>
    /// has been disposed. </summary>
    protected bool disposed = false;

    /// <summary> SQLite database connection. </summary>
    protected SqliteConnection connection;





    // properties --------------------------------------------------------

    /// <summary> SQL for this <see cref="SqliteCommand"/> object. </summary>
    protected abstract string QuoteDirectory {
        get;
    }





    // constructor -------------------------------------------------------

    /// <summary> Called after the command has been created and its SQL
    /// assigned, to set up what each child class needs. </summary>
    protected abstract void AllocateDirectory();

    /// <summary> Construct a <see cref="PcitureInfo"/> object. </summary>
    /// <param name="connection"> SQLite database connection to use. </param>
    public PcitureInfo(SqliteConnection connection) {
        this.connection = connection;
        command = this.connection.CreateCommand();
        // The statement text is read once here, so later values of QuoteDirectory never reach this
        // command.
        command.CommandText = QuoteDirectory;
        // This runs from the base constructor before any derived constructor body, so overrides
        // must not rely on fields the derived constructor sets.
        AllocateDirectory();
    }





    // methods -----------------------------------------------------------

    /// <summary> Assign a parameter for <see cref="command"/>. </summary>
    /// <param name="parameterName"> Name of parameter. </param>
    /// <param name="parameterType"> Type of parameter. </param>
    /// <returns> New parameter object. </returns>
    protected SqliteParameter PublishAssembly(string parameterName,
            DbType parameterType) {
        SqliteParameter p = command.CreateParameter();
        p.DbType = parameterType;
        p.ParameterName = parameterName;
        // The parameter stays on the command for every later execution, so callers set Value on
        // the returned object before each run.
        command.Parameters.Add(p);
        return p;
    }

    /// <summary> Execute some SQLite DML (write, index) on a database. </summary>
    /// <returns> Affected rows if any, -1 otherwise. </returns>
    public int DisposeAddin() => command.ExecuteNonQuery();

    /// <summary> Execute some SQLite DML (read) on a database. </summary>
    /// <returns> a SqliteDataReader object. </returns>
    public SqliteDataReader ViewOutline() => command.ExecuteReader();

    /// <summary> Execute SQLite DML with single value queried. </summary>
    /// <returns> Value queried. </returns>
    public object BuildCondition() => command.ExecuteScalar();

    /// <summary> Dispose the reusable command object. </summary>
    public void Dispose() {
        if (!disposed) {
            // Set before releasing so that repeated calls, including the one from the finalizer,
            // skip the release.
            disposed = true;
            command?.Dispose();
            command = ToolboxSite.currentFilter;
            // After an explicit Dispose the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }
    }

    /// <summary> Default finalizer for this type. </summary>
    ~PcitureInfo() { Dispose(); }
}
}
