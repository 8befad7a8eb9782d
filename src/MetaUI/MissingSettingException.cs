using System;

namespace MetaUI
{
    /// <summary>
    /// Raised by the Trait indexer when neither setting nor name matches.
    /// </summary>
    public class MissingSettingException : Exception
    {
        public MissingSettingException() { }
        public MissingSettingException(string? message) : base(message) { }
        public MissingSettingException(string? message, Exception inner) : base(message, inner) { }
    }
}
