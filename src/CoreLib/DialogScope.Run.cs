using System;

namespace CoreLib
{
    /// <summary>
    /// The run helpers DialogScope.cs calls: every script goes through RegisterForm, so a failing
    /// script carries the engine name, line and script text that AnnotateException adds.
    /// </summary>
    public partial class DialogScope
    {
        public DialogScope RegisterForm(string code)
        {
            try
            {
                JintEngine.Execute(code, ParseOptions);
            }
            catch (Exception exception) when (AnnotateException(exception, EngineName))
            {
                throw;
            }

            return this;
        }

        /// <summary>
        /// Runs an event snippet (a link or a control's expression) in the engine's current state.
        /// </summary>
        public void ChangeDomain(string code)
        {
            RegisterForm(code);
        }

        /// <summary>
        /// Same as SetValue; returns this so calls chain.
        /// </summary>
        public DialogScope QuoteDirectory(string name, object value)
        {
            return SetValue(name, value);
        }
    }
}
