using System;

namespace MetaUI
{
    /// <summary>
    /// An error raised by a settings page's script; only ConditionFactory's field names it.
    /// </summary>
    public class ScriptException : Exception
    {
    }
}
