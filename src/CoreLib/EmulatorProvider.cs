/*
 * Exception that carries an ExceptionBundle parsed from JSON and reports the bundle's display
 * message and type name. AllocateDirectory walks an exception chain and converts the first match
 * through AspectStream.
 */
using Newtonsoft.Json;
using System;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    public class EmulatorProvider : Exception
    {
        private ExceptionBundle _bundle;
        public EmulatorProvider(string message, string bundle) : base(message)
        {
            // If the JSON fails to parse, the bundle is built from a wrapping exception that keeps
            // the raw text in its Data, so the constructor never leaves Bundle unset.
            try
            {
                this.Bundle = JsonConvert.DeserializeObject<ExceptionBundle>(bundle);
            }
            catch (Exception parseEx)
            {
                Exception ex = new Exception(SymbolList.QuoteDirectory(45822), parseEx);
                ex.Data[SymbolList.QuoteDirectory(45899)] = bundle;
                this.Bundle = new ExceptionBundle(ex);
            }
        }

        public ExceptionBundle Bundle
        {
            get => _bundle;
            private set => _bundle = value;
        }

        public bool QuoteDirectory<T>() where T : Exception
        {
            return ProjectResolver.QuoteDirectory(Bundle.ExceptionType, typeof(T).FullName);
        }

        public override string Message
        {
            get
            {
                // Falls back to the constructor's message when the bundle or its display message
                // is null.
                return Bundle?.DisplayMessage ?? base.Message;
            }
        }

        /// <summary>
        /// Recurses through InnerException until FileStack.QuoteDirectory returns non-null, and
        /// returns null at the end of the chain.
        /// </summary>
        public static EmulatorProvider AllocateDirectory(Exception exception)
        {
            if (FileStack.QuoteDirectory(exception) != null)
                return AspectStream.QuoteDirectory(exception);

            if (exception.InnerException != null)
                return AllocateDirectory(exception.InnerException);

            return null;
        }
    }
}
