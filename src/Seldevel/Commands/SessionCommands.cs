using System;

namespace Seldevel.Commands
{
    /// <summary>
    /// Outcome of a session file operation; returned rather than thrown, Failed tells whether it
    /// went wrong.
    /// </summary>
    public class SerializationException : Exception
    {
        public SerializationException(string message, bool failed) : base(message)
        {
            Failed = failed;
        }

        public bool Failed { get; }

        public static SerializationException SerializeInvalidPP2Format()
        {
            return new SerializationException(nameof(SerializeInvalidPP2Format), true);
        }

        public static SerializationException SerializeOperationCancelled()
        {
            return new SerializationException(nameof(SerializeOperationCancelled), true);
        }
    }

    /// <summary>
    /// A progress step; ObserveX gives its status token for step n (for example
    /// "OperationExecuting1"), not text for people.
    /// </summary>
    public sealed class SessionProgress
    {
        public static readonly SessionProgress OperationExecuting = new SessionProgress(nameof(OperationExecuting));

        private readonly string name;

        private SessionProgress(string name)
        {
            this.name = name;
        }

        public string ObserveX(int step)
        {
            return name + step;
        }
    }
}
