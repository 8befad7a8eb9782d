using Microsoft.Data.Sqlite;

namespace CoreLib
{
    /// <summary>
    /// One session's handle on the aggregate-sample store: the session's database id and the store
    /// that reads and writes its aggregated data points.
    /// </summary>
    public class ControlContext
    {
        public ControlContext(int sessionDbID, MethodToken requests, SqliteConnection conn)
        {
            SessionDbID = sessionDbID;
            Requests = requests;
        }

        public int SessionDbID { get; }

        public MethodToken Requests { get; }
    }
}
