using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    /// <summary>
    /// Writes a session's newly aggregated data points: the session's stored points from start less
    /// the coalesce margin on are replaced by the added ones, and the removed ones are deleted by
    /// their IDs. Runs inside the caller's transaction.
    /// </summary>
    public class SetReaderData : IDisposable
    {
        private readonly SqliteCommand command;
        private readonly int sessionDbID;
        private readonly DateTime start;
        private readonly TimeSpan coalesceMargin;
        private readonly IEnumerable<SymbolResolver> addedChunks;
        private readonly IEnumerable<int> removedChunkIds;

        public SetReaderData(int sessionDbID, DateTime start, TimeSpan coalesceMargin, IEnumerable<SymbolResolver> addedChunks, IEnumerable<int> removedChunkIds, SqliteConnection conn)
        {
            this.sessionDbID = sessionDbID;
            this.start = start;
            this.coalesceMargin = coalesceMargin;
            this.addedChunks = addedChunks;
            this.removedChunkIds = removedChunkIds;
            command = conn.CreateCommand();
        }

        /// <summary>
        /// Returns the number of data points written.
        /// </summary>
        public int QuoteDirectory()
        {
            command.CommandText = "DELETE FROM AggregateSamples WHERE SessionID = @Session AND Timestamp >= @From;";
            command.Parameters.AddWithValue("@Session", sessionDbID);
            command.Parameters.AddWithValue("@From", (start - coalesceMargin).ToUniversalTime().Ticks);
            command.ExecuteNonQuery();
            command.Parameters.Clear();

            command.CommandText = "DELETE FROM AggregateSamples WHERE SessionID = @Session AND ID = @ID;";
            foreach (var id in removedChunkIds)
            {
                command.Parameters.AddWithValue("@Session", sessionDbID);
                command.Parameters.AddWithValue("@ID", id);
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }

            command.CommandText = @"INSERT INTO AggregateSamples (SessionID, HostID, Timestamp, LatencyAverage, LatencyMinimum, LatencyMaximum,
                SentCount, LostCount, Jitter, HasStartStop, HasNonParticipating)
                VALUES (@Session, @Host, @Time, @Avg, @Min, @Max, @Sent, @Lost, @Jitter, @StartStop, @NonParticipating);";
            int written = 0;
            foreach (var chunk in addedChunks)
            {
                command.Parameters.AddWithValue("@Session", sessionDbID);
                command.Parameters.AddWithValue("@Host", chunk.HostDbID);
                command.Parameters.AddWithValue("@Time", chunk.Timestamp.ToUniversalTime().Ticks);
                command.Parameters.AddWithValue("@Avg", chunk.LatencyAverage);
                command.Parameters.AddWithValue("@Min", chunk.LatencyMinimum);
                command.Parameters.AddWithValue("@Max", chunk.LatencyMaximum);
                command.Parameters.AddWithValue("@Sent", chunk.SentCount);
                command.Parameters.AddWithValue("@Lost", chunk.LostCount);
                command.Parameters.AddWithValue("@Jitter", chunk.Jitter);
                command.Parameters.AddWithValue("@StartStop", chunk.HasStartStop);
                command.Parameters.AddWithValue("@NonParticipating", chunk.HasNonParticipating);
                written += command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            return written;
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }
}
