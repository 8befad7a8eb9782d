using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreLib
{
    /// <summary>
    /// The entities of one session: its samples by trace time, its routes and its comments.
    /// </summary>
    public class MenuItemService
    {
        public ImageFactory SampleSets { get; } = new ImageFactory();

        public DiskManager Routes { get; } = new DiskManager();

        public CommentCollection Comments { get; } = new CommentCollection();

        /// <summary>
        /// Time of the oldest sample held in memory; older ones are only in the database.
        /// </summary>
        public DateTime DatimeCurrent
        {
            get { lock (this) return SampleSets.Count > 0 ? SampleSets.InsertDisk[0] : DateTime.UtcNow; }
        }

        /// <summary>
        /// The comments of a session; IDs are handed out from 1 on.
        /// </summary>
        public class CommentCollection : List<CommandInfo>
        {
            public IEnumerable<CommandInfo> TestDeployment(Func<CommandInfo, bool> predicate)
            {
                lock (this) return this.Where(predicate).ToList();
            }

            public CommandInfo ClearAssistant(DateTime date, string contents)
            {
                lock (this)
                {
                    var comment = new CommandInfo { CommentID = Count == 0 ? 1 : this.Max(c => c.CommentID) + 1, Date = date, Contents = contents };
                    Add(comment);
                    return comment;
                }
            }
        }
    }
}
