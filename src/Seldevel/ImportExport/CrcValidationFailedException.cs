/*
 * Exception for a failed CRC check. The hasCrc flag is kept in HasCrc and picks one of two
 * messages; ToCrcExceptionMessage is public and static, so callers can get the same text without
 * throwing.
 */
using CoreLib;
using System;

namespace Seldevel.ImportExport
{
    public class CrcValidationFailedException : Exception
    {
        public CrcValidationFailedException(bool hasCrc) : base(ToCrcExceptionMessage(hasCrc))
        {
            HasCrc = hasCrc;
        }

        public bool HasCrc { get; private set; }

        public static string ToCrcExceptionMessage(bool hasCrc)
        {
            if (!hasCrc)
            {
                return SymbolList.QuoteDirectory(44627);
            }
            return SymbolList.QuoteDirectory(44734);
        }
    }
}
