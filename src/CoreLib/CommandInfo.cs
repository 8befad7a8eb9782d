using System;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// A timeline comment of a session.
    /// </summary>
    public class CommandInfo : IComment
    {
        public long CommentID { get; set; }
        public string Contents { get; set; }
        public DateTime Date { get; set; }
        public long UpdateNumber { get; set; }

        /// <summary>
        /// Deleted comments are left out of saved trace files (ConnectionProvider).
        /// </summary>
        public bool Deleted { get; set; }
    }
}
